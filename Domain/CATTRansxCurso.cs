/*
 * Maps a bank code to a transaction type id.
 */
using System;

namespace Domain
{
    public class CATTRansxCurso
    {
        public int Id { get; set; }
        public string CodigoBancario { get; set; }
        public int CCTTiposDeTransaccionId { get; set; }
    }
}
