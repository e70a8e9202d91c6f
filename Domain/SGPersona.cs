/*
 * Personal, professional and labor profile of a user. Personal data, birth date included, is held
 * as strings, and the Lab and Pro prefixes group the labor and professional fields.
 */
using System;

namespace Domain
{
    public class SGPersona
    {
        /// <summary>
        /// Primary key set in DataContext instead of Id. Boleta refers to it through its string
        /// SGPersonaId.
        /// </summary>
        public string AppUserId { get; set; }
        public string DPI { get; set; }
        public string Nombres { get; set; }
        public string Apellidos { get; set; }
        public string FechaNacimiento { get; set; }
        public string Genero { get; set; }
        public string IdentidadCultural { get; set; }
        public string ComunidadLinguistica { get; set; }
        public string NIT { get; set; }
        public string Nacionalidad { get; set; }
        public string NumeroPasaporte { get; set; }
        public string ReDepartamento { get; set; }
        public string ReMunicipio { get; set; }
        public string Celular { get; set; }
        public string ProGradoAcademico { get; set; }
        public string ProProfesionUOficio { get; set; }
        public string ProColegioProfesional { get; set; }
        public string ProNumeroColegiado { get; set; }
        public string LabActividadEconomica { get; set; }
        public string LabEntidad { get; set; }
        public string LabDependencia { get; set; }
        public string LabPuestoFuncional { get; set; }
        public string LabRenglon { get; set; }
        public string LabEmpresa { get; set; }
        public string LabTelefono { get; set; }
        public bool isMigratedUser { get; set; }
        /// <summary>
        /// Required int with no navigation in this class.
        /// </summary>
        public int CATDelegacionId { get; set; }
        /// <summary>
        /// Nullable, so a person can have no year or month set. EF Core pairs each of these ids
        /// with the navigation after it by name.
        /// </summary>
        public int? CATAnioId { get; set; }
        public CATAnio CATAnio { get; set; }
        public int? CATMesId { get; set; }
        public CATMes CATMes { get; set; }
    }
}
