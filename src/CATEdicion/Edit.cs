/*
 * Updates an existing course edition in place from a DTO. Handle copies the DTO's fields onto the
 * tracked entity and replaces the teacher link when a teacher is sent. It then rewrites the start
 * and end dates of the edition's interview and propaedeutic process rows. The steps use several
 * separate saves with no transaction, and any exception becomes a failure Result carrying its
 * message.
 */
using Application.Core;
using Application.DTOs;
using AutoMapper;
using Domain;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace Application.CATEdicion
{
    public class Edit
    {
        public class Command : IRequest<Result<Unit>>
        {
            public Application.DTOs.CATEdicionesDto CATEdiciones { get; set; }
        }

        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;
            private readonly IMapper _mapper;

            public Handler(DataContext context, IMapper mapper)
            {
                _mapper = mapper;
                _context = context;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                try
                {
                    var edicion = await _context.CATEdiciones.FindAsync(request.CATEdiciones.Id); 

                    if(edicion == null){
                        // A missing edition returns null instead of a Result.
                        return null; 
                    }

                    // Fields are copied as sent: unlike creation, CodigoCuenta is not rebuilt and
                    // NumeroEdicion is not checked against the sequence.
                    edicion.AprobadoPor = request.CATEdiciones.AprobadoPor;
                    edicion.CATCursosId = request.CATEdiciones.CATCursosId;
                    edicion.CodigoCuenta = request.CATEdiciones.CodigoCuenta;
                    edicion.CupoActual = request.CATEdiciones.CupoActual;
                    edicion.EdicionEspecial = request.CATEdiciones.EdicionEspecial;
                    edicion.FechaDeFinalizacionDuracion = request.CATEdiciones.FechaDeFinalizacionDuracion;
                    edicion.FechaDeFinalizacionInscripcion = request.CATEdiciones.FechaDeFinalizacionInscripcion;
                    edicion.FechaDeInicioDuracion = request.CATEdiciones.FechaDeInicioDuracion;
                    edicion.FechaDeInicioInscripcion = request.CATEdiciones.FechaDeInicioInscripcion;
                    edicion.is_active = request.CATEdiciones.is_active;
                    edicion.LimiteCupo = request.CATEdiciones.LimiteCupo;
                    edicion.NumeroEdicion = request.CATEdiciones.NumeroEdicion;
                    edicion.PreInscripcion = request.CATEdiciones.PreInscripcion;
                    edicion.Year = request.CATEdiciones.Year; 

                    if(!string.IsNullOrEmpty(request.CATEdiciones.Catedratico)){
                        // The edition's current teacher link, whichever teacher it names, is
                        // replaced by the link to the sent teacher.
                        var relacionactual = await _context.CATCatedraticos.Where(a=>a.CATEdicionesId == request.CATEdiciones.Id).FirstOrDefaultAsync(); 

                         if(relacionactual!=null){
                            _context.Remove(relacionactual); 
                            // This save also writes the field changes made above, because the
                            // entity is tracked by the same context.
                            await _context.SaveChangesAsync(); 
                        }

                        var guardarCatedratico = new Domain.CATCatedraticos(){
                            SGPersonaId = request.CATEdiciones.Catedratico,
                            CATEdicionesId = request.CATEdiciones.Id
                        }; 
                        
                        _context.Add(guardarCatedratico); 
                        await _context.SaveChangesAsync(); 
                    }

                    // Only rows of type Entrevista or Propedeutico change; an edition with no such
                    // rows keeps none, and the DTO's process dates are then ignored.
                    var fechaProcesos = await _context.CATFechaProceso.Where(w=>w.CATEdicionesId == edicion.Id).ToListAsync(); 

                    fechaProcesos.ForEach(x=>{
                        if(x.Tipo == "Entrevista"){
                            x.FechaFinal = request.CATEdiciones.FechaFinalEntrevista; 
                            x.FechaInicio = request.CATEdiciones.FechaInicioEntrevista; 
                        }

                        if(x.Tipo == "Propedeutico"){
                            x.FechaFinal = request.CATEdiciones.FechaFinalPropedeutico; 
                            x.FechaInicio = request.CATEdiciones.FechaInicioPropedeutico; 
                        }
                    });

                    // The save result is not checked, so an edit with nothing to write still
                    // reports success.
                    await _context.SaveChangesAsync();

                    return Result<Unit>.Success(Unit.Value);
                }catch(Exception ex)
                {
                    // Saves made before the exception stay stored because no transaction wraps
                    // them; for example, a removed teacher link stays removed if the insert of the
                    // new one fails.
                    return Result<Unit>.Failure( ex.Message);
                };
            }
        }    
    }
}
