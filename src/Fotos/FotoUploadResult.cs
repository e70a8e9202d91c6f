/*
 * The id and name returned by storage, which Add copies into Foto.Id and Foto.Url.
 */
using System;

namespace Application.Fotos
{
    public class FotoUploadResult
    {
        public Guid Id {get;set;}
        public string ImageName {get;set;}
    }
}
