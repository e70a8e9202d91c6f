/*
 * Deletes one payment plan that matches both its Id and its edition Id. The save reports success
 * when it writes at least one row.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Persistence;
namespace Application.CCTPlanCuota
{
     public class Delete
    {
        public class Command : IRequest<Result<Unit>>
        {
            public int CATCursoId { get; set; }
            public int CATEdicionId { get; set; }
        }
        
        public class Handler : IRequestHandler<Command, Result<Unit>>
        {

            private readonly  DataContext _context;
            public Handler(DataContext context){
                _context = context;
            }
            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // The plan is found by its Id, sent as CATCursoId, within the edition.
                var cur =  await _context.CCTPlanCuotas.FirstOrDefaultAsync(x => x.Id == request.CATCursoId && x.CATEdicionesId == request.CATEdicionId);

                // When no plan matches, the handler returns null instead of a Result, so callers
                // receive a null response rather than a failure.
                if (cur == null) 
                {
                   return null;
                }
                // Remove only marks the entity as deleted; the row goes away when SaveChangesAsync
                // runs.
                _context.Remove(cur);
                var result =  await _context.SaveChangesAsync() > 0;
                
                // A save that affects no rows yields a failure Result carrying this message.
                if (!result) return Result<Unit>.Failure("Fallo al eliminar el Plan de Cuotas");
                return Result<Unit>.Success(Unit.Value);

               

            }
            

        }
    }
}
