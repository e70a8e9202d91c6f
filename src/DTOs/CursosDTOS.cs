/*
 * Course-related shapes: an input form with uploaded image and banner files, and a listing row
 * with URL strings and optional payment data. An edition view extends CATEdicionesDto with course
 * labels and an enrolment count, and there are delegation, professor-course, edition-summary and
 * student records. None of them holds logic, and only CourseProfessorDto.Ediciones is initialised.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;

namespace Application.DTOs
{
    public class CursosDto
    {
        public int Id { get; set; }
        public string CodigoCurso { get; set; }
        public string Nombre { get; set; }
        public string Objetivos { get; set; }
        public string Modalidad { get; set; }
        public string Contacto { get; set; }
        /// <summary>
        /// These are raw uploaded files, while LstCoursesDto carries images only as ImageUrl
        /// strings.
        /// </summary>
        public IFormFile image { get; set; }
        public IFormFile banner { get; set; }
        public string IFrame { get; set; }
        public string Competencias { get; set; }
        public string Perfil { get; set; }
        public string Metodologia { get; set; }
        public string Contenido { get; set; }
        public int Certificacion { get; set; }
        public string Nivel { get; set; }
        public string Phone { get; set; }
    }

    public class LstCoursesDto
    {
        public int Id { get; set; }
        public string CodigoCurso { get; set; }
        public string Nombre { get; set; }
        public string Modalidad { get; set; }
        public string Contacto { get; set; }
        public string ImageUrl { get; set; }
        public string Nivel { get; set; }
        public int Delegacion { get; set; }
        public string Phone { get; set; }
        public bool is_active { get; set; }
        public string ImageCertificateUrl { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The payment-related fields are nullable, so a course without payment data can leave them
        /// unset instead of zero or false.
        /// </summary>
        public DateTime? FechaPago { get; set; }
        public decimal? Honorarios { get; set; }
        public string TipoPago { get; set; }
        public int CATCursosId { get; set; }
        public int? CatEmpresasServicioAdministradorId { get; set; }
        public DateTime? fechaLimitePago { get; set; }
        public decimal? CostoIVA { get; set; }
        public bool? Vendible { get; set; }
        /// <summary>
        /// Holds a single edition, not a list, and is null unless assigned.
        /// </summary>
        public LstCourseEditions Editions { get; set; }
    }

    /// <summary>
    /// Inherits every CATEdicionesDto member, including its interview-date and flag initialisers,
    /// and adds course labels and enrolment data, so one object describes both the edition and its
    /// course.
    /// </summary>
    public class LstCourseEditions: CATEdicionesDto
    {
        public int QtyEnrollments { get; set; }
        public bool InCourse { get; set; }
        /// <summary>
        /// CodigoCurso, Modalidad, Contacto, ImageUrl, Nivel and Phone repeat member names from
        /// LstCoursesDto.
        /// </summary>
        public string CodigoCurso { get; set; }
        public string NombreCurso { get; set; }
        public string Modalidad { get; set; }
        public string Contacto { get; set; }
        public string ImageUrl { get; set; }
        public string Nivel { get; set; }
        public string Phone { get; set; }
    }

    /// <summary>
    /// UpdatedAt is not nullable here, so it holds DateTime.MinValue until set.
    /// </summary>
    public class DelegacionDto
    {
        public int Id { get; set; }
        public string Delegacion { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class CourseProfessorDto
    {
        public int Id { get; set; }
        public string Imagen { get; set; }
        public string Nombre { get; set; }
        public string TipoCurso { get; set; }
        public string Professor { get; set; }
        public string Delegation { get; set; }
        public int EditionId { get; set; }
        public string CodigoCurso { get; set; }
        public string Modalidad { get; set; }
        public bool Current { get; set; }
        public string Nivel { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string bannerUrl { get; set; }
        public string imageUrl { get; set; }
        public DateTime EnrollCloses { get; set; }
        /// <summary>
        /// Empty by default, so editions can be appended right away.
        /// </summary>
        public List<EdicionesCurso> Ediciones { get; set; } = new List<EdicionesCurso>();
    }

    /// <summary>
    /// A short edition summary that serves as the element type of CourseProfessorDto.Ediciones.
    /// </summary>
    public class EdicionesCurso
    {
        public int Id { get; set; }
        public int Numero { get; set; }
        public bool Current { get; set; }
        public DateTime StartDate { get; set; }
    }

    /// <summary>
    /// Student identity fields paired with a single EdicionId.
    /// </summary>
    public class NotasEstudiante
    {
        public string Nombres { get; set; }
        public string Apellidos { get; set; }
        public string AppUserId { get; set; }
        public string DPI { get; set; }
        public int EdicionId { get; set; }
    }
}
