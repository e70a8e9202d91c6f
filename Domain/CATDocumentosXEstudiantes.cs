/*
 * Stores one document URL for a user within one edition, linked through CATEdicionesId.
 */
using System;

namespace Domain
{
    public class CATDocumentosXEstudiantes
    {
        public int Id { get; set; }
        public string AppUserId { get; set; }
        public int CATEdicionesId { get; set; }
        public CATEdiciones CATEdiciones { get; set; }
        public string UrlDoc { get; set; }
    }
}
