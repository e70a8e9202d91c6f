/*
 * Builds an enrolment report through MediatR. The Handler joins each enrolment with its person and
 * with that person's current-account row whose account code matches the enrolment's edition; the
 * composite key pairs IdCliente with Cuenta on both sides, so both anonymous key types need
 * identical member names. All joined rows are loaded. If the query text is not blank, only rows
 * where some field contains that text after accent and case folding are kept. The kept rows are
 * copied into new result objects and returned in a successful Result, with console traces written
 * through bitacora while bitacoraActiva is true.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Domain;
using FluentValidation;
using MediatR;
using Persistence;
using Microsoft.EntityFrameworkCore;
using Application.Toolbox;
using System.Collections.Generic;

namespace Application.CuentaCorriente.Inscriptions
{
    public class InscriptionReport
    {
        /// <summary>
        /// Carries the search form; Handle reads only its iconsulta text, which it treats as one
        /// free-text term.
        /// </summary>
        public class Query : IRequest<Result<List<InscripcionResultado>>>
        {
            public BusquedaInscripcion _Form { get; set; }
        }

        public class Handler : IRequestHandler<Query, Result<List<InscripcionResultado>>>
        {
            private readonly DataContext _context;

            /// <summary>
            /// Turns on console tracing for every Handler; it is private and only ever set here, so
            /// tracing is always on in the shown code.
            /// </summary>
            private bool bitacoraActiva = true;

            public Handler(DataContext context)
            {
                _context = context;
            }

            /// <summary>
            /// Prefixes two line breaks so each trace step stands apart in console output; prints
            /// nothing when bitacoraActiva is false.
            /// </summary>
            private void bitacora(string mensaje)
            {
                if (bitacoraActiva)
                {
                    Console.WriteLine("\n\n " + mensaje);
                }

            }

            /// <summary>
            /// Lowercases, trims and strips acute accents and diaeresis so "José" and "jose"
            /// compare equal. Ñ is only lowercased, never folded to n, so "ñ" and "n" stay
            /// distinct. A missing text compares as empty.
            /// </summary>
            private string Limpiatilde(string texto)
            {
                return (texto ?? "")
                    .Trim()
                    .ToLower()
                    .Replace("á", "a")
                    .Replace("é", "e")
                    .Replace("í", "i")
                    .Replace("ó", "o")
                    .Replace("ú", "u")
                    .Replace("ü", "u")
                    .Replace("Á", "a")
                    .Replace("É", "e")
                    .Replace("Í", "i")
                    .Replace("Ó", "o")
                    .Replace("Ú", "u")
                    .Replace("Ü", "u");
            }

            /// <summary>
            /// Precondition: request._Form and its iconsulta must be non-null, because both are
            /// dereferenced in the trace and in the blank check before any guard. When nothing
            /// matches, the result is still Success with an empty list.
            /// </summary>
            public async Task<Result<List<InscripcionResultado>>> Handle(Query request, CancellationToken cancellationToken)
            {
                bitacora("Entramos al metodo Handle:"
                    + request._Form.iconsulta
                );

                var _helper = new ToolBoxHelper();

                var dataFinal = new List<InscripcionResultado>();

                List<InscripcionResultado> consulta = new List<InscripcionResultado>();

                var activarFiltro = false;

                // Whitespace-only text counts as no search: "   " trims to empty, so the filter
                // stays off and every joined row is returned.
                if (!request._Form.iconsulta.Trim().Equals(""))
                {
                    activarFiltro = true;
                }
             

                // Both joins are inner joins: an enrolment with no SGPersona row, or with no
                // CCTCuenta row of its person for its edition's account code, is dropped.
                consulta = await _context.CATInscripciones
                   .Join(_context.SGPersona,
                   Ins => Ins.AppUserId,
                   user => user.AppUserId,
                   (Ins, user) => new { Ins, user })


                   .Join(_context.CCTCuenta,
                   ope => new { IdCliente = ope.Ins.AppUserId, Cuenta = ope.Ins.CATEdiciones.CodigoCuenta },
                   cuenta => new { cuenta.IdCliente, cuenta.Cuenta },
                   (ope, cuenta) => new InscripcionResultado
                   {
                       cuenta = cuenta.Cuenta,
                       Ediciones = ope.Ins.CATEdicionesId,
                       CodigoInstitucional = ope.Ins.CodigoInstitucional,
                       Institucion = ope.Ins.Institucion,
                       Nombre = ope.user.Nombres,
                       Apellidos = ope.user.Apellidos,
                       DPI = ope.user.DPI,
                       NIT = ope.user.NIT,
                       Departamento = ope.user.ReDepartamento,
                       InsActiva = ope.Ins.Activo,
                       FechaNacimiento = ope.user.FechaNacimiento,
                       Genero = ope.user.Genero,
                       IdentidadCultural = ope.user.IdentidadCultural,
                       ComunidadLinguistica = ope.user.ComunidadLinguistica,
                       Nacionalidad = ope.user.Nacionalidad,
                       NumeroPasaporte = ope.user.NumeroPasaporte,
                       ReDepartamento = ope.user.ReDepartamento,
                       ReMunicipio = ope.user.ReMunicipio,
                       Celular = ope.user.Celular,
                       ProGradoAcademico = ope.user.ProGradoAcademico,
                       ProProfesionUOficio = ope.user.ProProfesionUOficio,
                       ProColegioProfesional = ope.user.ProColegioProfesional,
                       ProNumeroColegiado = ope.user.ProNumeroColegiado,
                       LabActividadEconomica = ope.user.LabActividadEconomica,
                       LabEntidad = ope.user.LabEntidad,
                       LabDependencia = ope.user.LabDependencia,
                       LabPuestoFuncional = ope.user.LabPuestoFuncional,
                       LabRenglon = ope.user.LabRenglon,
                       LabEmpresa = ope.user.LabEmpresa

                   }
                   ).ToListAsync();

                // The whole join is now in memory. No ordering is applied, so row order is
                // whatever the database returns.
                bitacora("Ejecutamos consulta");


               if (activarFiltro)
                {
                    // Each field is folded and tested with an ordinal substring Contains, and a
                    // row is kept if any field matches. ReMunicipio is not searched. The
                    // department is checked through Departamento, which the projection fills from
                    // the same ReDepartamento column.
                    bitacora("Filtro por cadena");

                    // The term gets the same folding as the fields, so "JOSÉ " trims and
                    // lowercases to "josé" and then folds to "jose". That matches a Nombre of
                    // "José Luis", which folds to "jose luis". A short term matches inside longer
                    // values, so "12" keeps any row with 12 anywhere in, say, its edition id text
                    // or phone number.
                    var textoConsultado = Limpiatilde(request._Form.iconsulta);

                    // The filter runs in memory after the whole join has been loaded, so every
                    // enrolment row is fetched before any narrowing.
                    consulta = consulta.Where(x =>
                       Limpiatilde(x.cuenta).Contains(textoConsultado) ||
                       Limpiatilde(x.Ediciones.ToString()).Contains(textoConsultado) ||
                       Limpiatilde(x.CodigoInstitucional).Contains(textoConsultado) ||
                       Limpiatilde(x.Institucion).Contains(textoConsultado) ||
                       Limpiatilde(x.Nombre).ToString().Contains(textoConsultado) ||
                       Limpiatilde(x.Apellidos).Contains(textoConsultado) ||
                       Limpiatilde(x.DPI).Contains(textoConsultado) ||
                       Limpiatilde(x.NIT).Contains(textoConsultado) ||
                       Limpiatilde(x.Departamento).Contains(Limpiatilde(textoConsultado)) ||
                       Limpiatilde(x.InsActiva.ToString()).Contains(textoConsultado) ||
                       Limpiatilde(x.FechaNacimiento).Contains(textoConsultado) ||
                       Limpiatilde(x.Genero).Contains(textoConsultado) ||
                       Limpiatilde(x.IdentidadCultural).Contains(textoConsultado) ||
                       Limpiatilde(x.ComunidadLinguistica).Contains(textoConsultado) ||
                       Limpiatilde(x.Nacionalidad).Contains(textoConsultado) ||
                       Limpiatilde(x.NumeroPasaporte).Contains(textoConsultado) ||
                       Limpiatilde(x.Celular).Contains(textoConsultado) ||
                       Limpiatilde(x.ProGradoAcademico).Contains(textoConsultado) ||
                       Limpiatilde(x.ProProfesionUOficio).Contains(textoConsultado) ||
                       Limpiatilde(x.ProColegioProfesional).Contains(textoConsultado) ||
                       Limpiatilde(x.ProNumeroColegiado).Contains(textoConsultado) ||
                       Limpiatilde(x.LabActividadEconomica).Contains(textoConsultado) ||
                       Limpiatilde(x.LabEntidad).Contains(textoConsultado) ||
                       Limpiatilde(x.LabDependencia).Contains(textoConsultado) ||
                       Limpiatilde(x.LabPuestoFuncional).Contains(textoConsultado) ||
                       Limpiatilde(x.LabRenglon).Contains(textoConsultado) ||
                       Limpiatilde(x.LabEmpresa).Contains(textoConsultado)
                       
                       ).ToList();

                }

                // Counts the filtered list when the filter ran; otherwise it counts all joined
                // rows.
                bitacora("numero de registro " + consulta.Count().ToString());

                // Copies each row field by field, so dataFinal holds the same rows in the same
                // order as consulta. A field added to InscripcionResultado must be set both here
                // and in the join projection, or it reaches the caller unset.
                foreach (var dat in consulta)
                {

                    // Writes one trace line per row, so console output grows with the report size.
                    bitacora("procesando Registro " + dat.Nombre);

                    dataFinal.Add(new InscripcionResultado
                    {
                        cuenta = dat.cuenta,
                        Ediciones = dat.Ediciones ,
                        CodigoInstitucional = dat.CodigoInstitucional,
                        Institucion = dat.Institucion,
                        Nombre = dat.Nombre,
                        Apellidos = dat.Apellidos,
                        DPI = dat.DPI,
                        NIT = dat.NIT,
                        Departamento = dat.Departamento,
                        InsActiva = dat.InsActiva,
                        FechaNacimiento = dat.FechaNacimiento,
                        Genero = dat.Genero,
                        IdentidadCultural = dat.IdentidadCultural,
                        ComunidadLinguistica = dat.ComunidadLinguistica,
                        Nacionalidad = dat.Nacionalidad,
                        NumeroPasaporte = dat.NumeroPasaporte,
                        ReDepartamento = dat.ReDepartamento,
                        ReMunicipio = dat.ReMunicipio,
                        Celular = dat.Celular,
                        ProGradoAcademico = dat.ProGradoAcademico,
                        ProProfesionUOficio = dat.ProProfesionUOficio,
                        ProColegioProfesional = dat.ProColegioProfesional,
                        ProNumeroColegiado = dat.ProNumeroColegiado,
                        LabActividadEconomica = dat.LabActividadEconomica,
                        LabEntidad = dat.LabEntidad,
                        LabDependencia = dat.LabDependencia,
                        LabPuestoFuncional = dat.LabPuestoFuncional,
                        LabRenglon = dat.LabRenglon,
                        LabEmpresa = dat.LabEmpresa
                    });

                }


                bitacora("listo para devolver datos. ");
             

                // No path in Handle builds a failure Result; database errors and null-input errors
                // surface as exceptions to the caller instead.
                return Result<List<InscripcionResultado>>.Success(dataFinal);

            }



            
        }



    }
}
