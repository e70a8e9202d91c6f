/*
 * Handles a MediatR query that finds the MELRATRAEntidad linked to a user: the EntityByRole row
 * for the user id gives the entity key, which is then looked up by IdEntidad.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Persistence;
using Application.Core;
using System.Threading;
using Microsoft.Extensions.Options;
using Domain;
using MediatR;
using System.Net.Http;
using Microsoft.EntityFrameworkCore;

namespace Application
{
    public class GetEntity
    {
        public GetEntity(){}
        public class Query : IRequest<Result<MELRATRAEntidad>>
        {
            public string Usuario {get; set;}
        }

        public class Handler : IRequestHandler<Query, Result<MELRATRAEntidad>>{
            private readonly DataContext _context;
            public Handler(DataContext context){
                _context = context;
            }

            public async Task<Result<MELRATRAEntidad>> Handle(Query request, CancellationToken cancellationToken){
                // SingleOrDefaultAsync throws if the user has more than one EntityByRole row.
                var entByUser = await _context.EntityByRole.Where(w=> w.UserId == request.Usuario).SingleOrDefaultAsync();
                if(entByUser != null){
                    // A link whose entity is absent still gives Success, carrying null; only a
                    // user with no link gets Failure.
                    return Result<MELRATRAEntidad>.Success(await _context.MELRATRAEntidad.Where(w=>w.IdEntidad == entByUser.MELRATRAEntidad).SingleOrDefaultAsync());
                }else{
                    return Result<MELRATRAEntidad>.Failure("No existen datos para el usuario y entidad dados.");
                }
            }

        }
    }
}
