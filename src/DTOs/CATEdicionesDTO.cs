/*
 * Three flat shapes: an edition's schedule, quota and course content, a link from an edition to a
 * person id, and a pair of topic and module texts. Only the two interview dates and two flags have
 * initialisers, and everything else starts at its type default.
 */
using System;

namespace Application.DTOs
{
    public class CATEdicionesDto
    {
        public int Id { get; set; }
        public int NumeroEdicion { get; set; }
        public string CodigoCuenta { get; set; }
        public DateTime FechaDeInicioInscripcion { get; set; }
        public DateTime FechaDeFinalizacionInscripcion { get; set; }
        public DateTime FechaDeInicioDuracion { get; set; }
        public DateTime FechaDeFinalizacionDuracion { get; set; }
        public DateTime FechaInicioPropedeutico { get; set; }
        public DateTime FechaFinalPropedeutico { get; set; }
        /// <summary>
        /// Both interview dates default to the local clock at construction time, while the other
        /// date fields stay at DateTime.MinValue when no value is sent.
        /// </summary>
        public DateTime FechaInicioEntrevista { get; set; } = DateTime.Now;
        public DateTime FechaFinalEntrevista { get; set; } = DateTime.Now;
        public int LimiteCupo { get; set; }
        public int CupoActual { get; set; }
        /// <summary>
        /// Both flags are set to false explicitly, which is also the bool default.
        /// </summary>
        public bool EdicionEspecial { get; set; } = false;
        public bool PreInscripcion { get; set; } = false;
        public string AprobadoPor { get; set; }
        public int CATCursosId { get; set; }
        public int Year { get; set; }
        public bool is_active { get; set; }
        public string Catedratico { get; set; }
        public string Competencias { get; set; }
        public string Perfil { get; set; }
        public string Metodologia { get; set; }
        public string Contenido { get; set; }
        public int Certificacion { get; set; }
    }

    public class CATCatedraticosDto
    {
        public int id { get; set; }
        public int CATEdicionesId { get; set; }
        public string SGPersonaId { get; set; }
    }

    public class CATModulosDto
    {
        public string Tema { get; set; }
        public string Modulo { get; set; }
    }
}
