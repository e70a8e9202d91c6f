using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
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
                // FindAsync takes the key values in the order of the entity's key definition, so
                // the course id comes first and the edition id second.
                var cur =  await _context.CCTPlanCuotas.FindAsync(request.CATCursoId,request.CATEdicionId);

                if (cur == null) 
                {
                   // A missing plan gives a null result, not a Failure.
                   return null;
                }
                _context.Remove(cur);
                var result =  await _context.SaveChangesAsync() > 0;
                
                if (!result) return Result<Unit>.Failure("Fallo al eliminar el Plan de Cuotas");
                return Result<Unit>.Success(Unit.Value);

               

            }
            

        }
    }
}
