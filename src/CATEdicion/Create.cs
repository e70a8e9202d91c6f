/*
 * Creates a course edition from a DTO. Handle first checks that the current user and the course
 * exist. It then requires the edition number to follow the highest number stored for that course
 * in the current year, and builds the entity with a derived account code. Inside a database
 * transaction it calls the Moodle service, saves the edition, and adds the teacher link and, for
 * two course levels, interview and propaedeutic dates; it then saves again and commits. Any
 * exception becomes a failure Result.
 */
using Application.Core;
using Application.ExternalServices;
using Application.Interfaces;
using Application.Toolbox;
using Domain;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CATEdicion
{
    public class Create
    {
        public class Command : IRequest<Result<Unit>>
        {
            public Application.DTOs.CATEdicionesDto CATEdiciones {get; set;}
        }

        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            private readonly Moodle _moodle;
            /// <summary>
            /// Built here rather than injected; it is used only to turn the edition number into
            /// text for the course name.
            /// </summary>
            private readonly ToolBoxHelper _helper; 
            public Handler(DataContext context, 
            IUserAccessor userAccessor, 
            Moodle moodle)
            {
                _context = context;
                _userAccessor = userAccessor;
                _moodle = moodle;
                _helper = new ToolBoxHelper(); 
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {   

                // The user is found by the name the accessor reports and only gates the request;
                // it is not used afterwards.
                var user = await _context.Users.FirstOrDefaultAsync(x => x.UserName == _userAccessor.GetUsername(), cancellationToken);
                if(user == null) return Result<Unit>.Failure("Usuario no encontrado");

                var fechaActual = DateTime.Now;
                var curso = await _context.CATCursos.FirstOrDefaultAsync(x => x.Id == request.CATEdiciones.CATCursosId, cancellationToken);
                if(curso == null) return Result<Unit>.Failure("Curso no encontrado");
                
                //Verificar que la edicion este siguiendo la secuencia sin saltos
                var edicionesGuardadas = await _context.CATEdiciones.Where(x => x.CATCursosId == request.CATEdiciones.CATCursosId && x.Year == fechaActual.Year).ToListAsync(cancellationToken);
                // This is the highest stored edition number for the course in the current year, or
                // 0 when there is none: stored editions 1, 2 and 3 give 3, so the request must
                // carry 4.
                var edicioN = edicionesGuardadas.Any() ? edicionesGuardadas.Max(p => p.NumeroEdicion) : 0;

                // The check applies only when the DTO's Year is the current year: with a stored
                // maximum of 3, edition 5 fails for the current year but passes unchecked for any
                // other year.
                if ((edicioN + 1 != request.CATEdiciones.NumeroEdicion) && request.CATEdiciones.Year == fechaActual.Year)
                {
                     return Result<Unit>.Failure("El número de la edición no cumple con la secuencia de ediciones guardadas");
                }

                // The DTO's CodigoCuenta is ignored and rebuilt: edition 4 gives "CODE-04-YY",
                // where YY is the year text from its third character on; editions from 10 up are
                // not padded, so edition 12 gives "CODE-12-YY".
                var nuevaEdicion = new CATEdiciones
                {
                    Id = request.CATEdiciones.Id,
                    NumeroEdicion = request.CATEdiciones.NumeroEdicion,
                    CodigoCuenta = curso.CodigoCurso + "-" + (request.CATEdiciones.NumeroEdicion < 10? ("0" + request.CATEdiciones.NumeroEdicion.ToString()) : request.CATEdiciones.NumeroEdicion.ToString()) + "-" + request.CATEdiciones.Year.ToString().Substring(2),
                    FechaDeInicioInscripcion = request.CATEdiciones.FechaDeInicioInscripcion,
                    FechaDeFinalizacionInscripcion = request.CATEdiciones.FechaDeFinalizacionInscripcion,
                    FechaDeInicioDuracion = request.CATEdiciones.FechaDeInicioDuracion,
                    FechaDeFinalizacionDuracion = request.CATEdiciones.FechaDeFinalizacionDuracion,
                    LimiteCupo = request.CATEdiciones.LimiteCupo,
                    CupoActual = request.CATEdiciones.CupoActual,
                    EdicionEspecial = request.CATEdiciones.EdicionEspecial,
                    PreInscripcion = request.CATEdiciones.PreInscripcion,
                    AprobadoPor = request.CATEdiciones.AprobadoPor,
                    CATCursosId = request.CATEdiciones.CATCursosId,
                    Year = request.CATEdiciones.Year,
                    is_active = request.CATEdiciones.is_active
                };

                // Only tracked here; nothing reaches the database until the save inside the try
                // block, and nothing stays there unless the transaction is committed.
                _context.CATEdiciones.Add(nuevaEdicion);

                // The name sent to Moodle is the course name, then the helper's ToRoman text for
                // the edition number, then " EDICION".
                var courseName = curso.Nombre + " " + _helper.ToRoman(request.CATEdiciones.NumeroEdicion)
                                + " EDICION";
                
                // The transaction spans both saves; the using declaration disposes it when the
                // method ends, and an uncommitted transaction is rolled back on disposal.
                using var transaccion = await _context.Database.BeginTransactionAsync(cancellationToken);
                try
                {
                   // This runs before the first save, so if it throws, the catch returns a failure
                   // before anything from this request is written.
                   await _moodle.createCourses( courseName, 3);
                    // The first save writes the edition so that the teacher link and process dates
                    // below can reference nuevaEdicion.Id.
                    await _context.SaveChangesAsync(cancellationToken);
                    

                    var catedratico = new Domain.CATCatedraticos()
                    {
                        CATEdicionesId = nuevaEdicion.Id,
                        SGPersonaId = request.CATEdiciones.Catedratico
                    };

                    _context.CATCatedraticos.Add(catedratico);


                    // Only levels 17 and 18 get the interview and propaedeutic date rows, which
                    // are taken from the DTO's matching fields.
                    if (Convert.ToInt32(curso.Nivel) == 17 || Convert.ToInt32(curso.Nivel) == 18)
                    {
                        // ADD X FECHA PROCESOS
                        var fpEntrevista = new CATFechaProceso()
                        {
                            FechaInicio = request.CATEdiciones.FechaInicioEntrevista,
                            FechaFinal = request.CATEdiciones.FechaFinalEntrevista,
                            Tipo = "Entrevista",
                            CATEdicionesId = nuevaEdicion.Id
                        };

                        _context.CATFechaProceso.Add(fpEntrevista);

                        var fpPropedeutico = new CATFechaProceso()
                        {
                            FechaInicio = request.CATEdiciones.FechaInicioPropedeutico,
                            FechaFinal = request.CATEdiciones.FechaFinalPropedeutico,
                            Tipo =  "Propedeutico",
                            CATEdicionesId = nuevaEdicion.Id
                        };
                        _context.CATFechaProceso.Add(fpPropedeutico);
                    }

                    // A second save stores the teacher and dates; if it fails, the transaction is
                    // not committed, so the edition row from the first save is dropped too.
                    await _context.SaveChangesAsync(cancellationToken);
                    // The commit happens only after both saves succeed.
                    await transaccion.CommitAsync(cancellationToken);
                }
                catch (Exception ex)
                {
                   // Exceptions from the Moodle call, the level conversion or either save land
                   // here, and returning before the commit leaves the transaction to roll back.
                   return Result<Unit>.Failure("Error: " + ex.Message); 
                }

                return Result<Unit>.Success(Unit.Value);
            }

        }

        

        
    }
    
}
