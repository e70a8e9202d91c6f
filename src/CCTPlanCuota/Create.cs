/*
 * Creates one payment-plan row from a DTO. The handler looks up the current user, writes the
 * registration time and that user's Id onto the incoming DTO, then copies selected DTO fields into
 * a new entity. It adds the entity to the context and saves it, returning success or a failure
 * Result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Application.Interfaces;
using AutoMapper;
using Domain;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTPlanCuota
{
    public class Create
    {
         public class Command : IRequest<Result<Unit>>
        {
            public CCTPlanCuotasDto CCTPlanCuotas { get; set; }
            
        }
        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;
         
             private readonly IUserAccessor _userAccessor;
            public Handler(DataContext context,IUserAccessor userAccessor)
            {
                _context = context;
                _userAccessor = userAccessor;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // The user is matched by the name the accessor returns, and that user's Id becomes
                // UsarioRegistra below.
                var user = await _context.Users.FirstOrDefaultAsync(x => x.UserName == _userAccessor.GetUsername());
                // DateTime.Now is local server time. The DTO itself is changed so that the entity
                // initializer below can read the stamped values from it.
                request.CCTPlanCuotas.FechaRegistro= DateTime.Now;
                request.CCTPlanCuotas.UsarioRegistra = user.Id;

                // Only the listed fields are copied into the new entity; the DTO's Id is not among
                // them.
                var CCTPlanCuota = new   Domain.CCTPlanCuotas
                {                
                    Monto = request.CCTPlanCuotas.Monto,
                    CodigoTipoTransaccion = request.CCTPlanCuotas.CodigoTipoTransaccion,
                    FechaCobroProgramado = request.CCTPlanCuotas.FechaCobroProgramado,
                    AplicaenInscripcion = request.CCTPlanCuotas.AplicaenInscripcion,
                    ProcesoCargosAplicado = request.CCTPlanCuotas.ProcesoCargosAplicado,
                    FechaRegistro = request.CCTPlanCuotas.FechaRegistro,
                    UsarioRegistra = request.CCTPlanCuotas.UsarioRegistra,
                    CATEdicionesId = request.CCTPlanCuotas.CATEdicionesId
                    
                };
                _context.CCTPlanCuotas.Add(CCTPlanCuota);
            
                // SaveChangesAsync returns the number of rows written, and zero is treated as
                // failure.
                var result = await _context.SaveChangesAsync() > 0;
                if(!result) return Result<Unit>.Failure("Error al crear PLan de Cuotas");
                return Result<Unit>.Success(Unit.Value);
            }
        }
    }
}
