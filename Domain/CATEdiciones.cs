/*
 * One run of a course, with an enrollment window, a duration window, capacity, flags and its
 * parent course through CATCursosId. LimiteCupo and CupoActual are independent ints. Nothing in
 * this class keeps CupoActual at or below LimiteCupo, or keeps each start date before its end
 * date.
 */
using System;

namespace Domain
{
    public class CATEdiciones
    {
        public int Id { get; set; }
        public int NumeroEdicion { get; set; }
        public string CodigoCuenta { get; set; }
        public DateTime FechaDeInicioInscripcion { get; set; }
        public DateTime FechaDeFinalizacionInscripcion { get; set; }
        public DateTime FechaDeInicioDuracion { get; set; }
        public DateTime FechaDeFinalizacionDuracion { get; set; }
        public int LimiteCupo { get; set; }
        public int CupoActual { get; set; }
        public bool EdicionEspecial { get; set; }
        public bool PreInscripcion { get; set; }
        public string AprobadoPor { get; set; }
        public int CATCursosId { get; set; }
        public CATCursos CATCursos { get; set; }
        public int Year { get; set; }
        public bool is_active { get; set; }
        public string Catedratico { get; set; }
        public string NombreEdicion { get; set; }
    }
}
