/*
 * Pages through the enrollment registration report produced by the database function
 * fnEnrollmentReport for a given year. ResponseEnrollmentReport is the row shape: one record
 * combines the person's identity, residence, professional and work data with the course edition,
 * its dates, quota and state. The handler builds the SQL from the year, pages the result with the
 * page number and size from the command, and wraps the page in a PaginationDto.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Domain.Procedure;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.Reports
{
    /// <summary>
    /// SqlQuery maps result columns onto these properties by name, so the function's column names
    /// must match them. Most dates arrive already formatted as strings. FechaRegistroCreacion is
    /// the only DateTime.
    /// </summary>
    public class ResponseEnrollmentReport
    {
        public int Id { get; set; }
        public string AppUserId { get; set; }
        public string DPI { get; set; }
        public string Nombres { get; set; }
        public string Apellidos { get; set; }
        public string NombreCompleto { get; set; }
        public string FechaNacimiento { get; set; }
        public  string Genero { get; set; }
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
        public  string ProColegioProfesional { get; set; }
        public  string ProNumeroColegiado { get; set; }
        public string LabActividadEconomica { get; set; }
        public string LabEntidad { get; set; }
        public string LabDependencia { get; set; }
        public string LabPuestoFuncional { get; set; }
        public string LabRenglon { get; set; }
        public string LabEmpresa { get; set; }
        public string LabTelefono { get; set; }
        public int NumeroEdicion { get; set; }
        public string CodigoCuenta { get; set; }
        public string FechaDeInicioInscripcion { get; set; }
        public string FechaDeFinalizacionInscripcion { get; set; }
        public string FechaDeInicioDuracion { get; set; }
        public string FechaDeFinalizacionDuracion { get; set; }
        public int  CupoActual { get; set; }
        public string EdicionEspecial { get; set; }
        public string  PreInscripcion { get; set; }
        public string AprobadoPor { get; set; }

        public string Estado { get; set; }
        public string CodigoCurso { get; set; }
        public string Nombre { get; set; }
        public string Objetivos { get; set; }
        public string Nivel { get; set; }
        public string Modalidad { get; set; }
        public string Contacto { get; set; }
        public DateTime FechaRegistroCreacion { get; set; }
        


        
    }

    public class EnrollmentReport
    {
        /// <summary>
        /// Page and Size are handed unchanged to both the paging call and the PaginationDto, so the
        /// two always describe the same page.
        /// </summary>
        public class Command : IRequest<Result<PaginationDto<ResponseEnrollmentReport>>>
        {
            public string Search { get; set; }
            /// <summary>
            /// Nullable, so a missing year is sent to the function as SQL NULL rather than as 0.
            /// </summary>
            public int? Year { get; set; }
            public int Page { get; set; }
            public int Size { get; set; }
        }
        public class Handler : IRequestHandler<Command, Result<PaginationDto<ResponseEnrollmentReport>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }

          
           
            public async Task<Result<PaginationDto<ResponseEnrollmentReport>>> Handle(Command request, CancellationToken cancellationToken)
            {
                // The interpolated string is a FormattableString, so EF Core sends Year as a
                // parameter, not as literal SQL text. Paging is applied to the query built on the
                // function's result.
                var pagedList = await _context.Database.SqlQuery<ResponseEnrollmentReport>
                    ($"select * from fnEnrollmentReport({request.Year})")
                    .ToPagedListAsync(request.Page, request.Size);
            
                var pagination = new PaginationDto<ResponseEnrollmentReport>(pagedList, request.Page, request.Size);

                return Result<PaginationDto<ResponseEnrollmentReport>>.Success(pagination);
            }
        }
    }


}
