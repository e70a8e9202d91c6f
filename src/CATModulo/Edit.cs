/*
 * Updates only Tema and Modulo of a module; the module is found by the command's Id, not by
 * anything in the DTO.
 */
using Application.Core;
using Application.DTOs;
using AutoMapper;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System;
using System.Threading;
using System.Threading.Tasks;
namespace Application.CATModulo
{
    public class Edit
    {
        public class Command : IRequest<Result<Unit>>
        {
            public CATModulosDto CATModulos { get; set; }
            public int Id { get; set; }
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
                var modulo = await _context.CATModulos.FindAsync(request.Id); 

                if(modulo == null){
                    // A missing module returns null instead of a Result.
                    return null; 
                }

                modulo.Tema = request.CATModulos.Tema; 
                modulo.Modulo = request.CATModulos.Modulo; 

                // EF Core writes no row when the sent values equal the stored ones, so resending
                // unchanged values returns the failure "Error al actualizar el Modulo".
                var result = await _context.SaveChangesAsync() > 0; 

                if(!result) return Result<Unit>.Failure("Error al actualizar el Modulo"); 

                return Result<Unit>.Success(Unit.Value);
            }
        }    
    }
}
