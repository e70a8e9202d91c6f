/*
 * Holds one inscription's data as plain properties: account, edition number, institution code and
 * name, and personal identity and residence details. It also holds an active-inscription flag,
 * professional fields and work fields. It has no behaviour of its own. Every member is a string
 * except the integer Ediciones and the boolean InsActiva, so no date, number or code format is
 * enforced here.
 */
using Application.Core;
using AutoMapper;
using Domain;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CuentaCorriente.Inscriptions
{
    public class InscripcionResultado
    {
        public string cuenta { get; set; }     
        public int Ediciones { get; set; }   
        public string CodigoInstitucional { get; set; }
        public string Institucion { get; set; } 
        //personales
        public string Nombre { get; set; }
        /// <summary>
        /// Apellidos is a single string apart from Nombre, so several surnames share one value.
        /// </summary>
        public string Apellidos { get; set; }
        public string DPI { get; set; }
        public string NIT { get; set; }
        public string Departamento { get; set; }
        
        //valida
        public bool InsActiva { get; set; }
        /// <summary>
        /// FechaNacimiento is text, not a date type, so its format is whatever the producer writes.
        /// </summary>
        public string FechaNacimiento { get; set; }
        public string Genero { get; set; }
        public string IdentidadCultural { get; set; }
        public string ComunidadLinguistica { get; set; }
        public string Nacionalidad { get; set; }
        public string NumeroPasaporte { get; set; }
        public string ReDepartamento { get; set; }
        public string ReMunicipio { get; set; }
        public string Celular { get; set; }  
        //profesionales
        public string ProGradoAcademico { get; set; }
        /// <summary>
        /// The fields from here to LabEmpresa are optional text, since nothing in this class
        /// requires or checks them.
        /// </summary>
        public string ProProfesionUOficio { get; set; }
        public string ProColegioProfesional { get; set; }
        public string ProNumeroColegiado { get; set; }
        //laborales
        public string LabActividadEconomica { get; set; }
        public string LabEntidad { get; set; }
        public string LabDependencia { get; set; }
        public string LabPuestoFuncional { get; set; }
        public string LabRenglon { get; set; }
        public string LabEmpresa { get; set; }
    }
}
