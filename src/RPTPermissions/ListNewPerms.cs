/*
 * Lists the RPTPerms catalog of permission names, which NewPerm adds to and Edit renames. The
 * handler loads all catalog rows and maps each one to an RPTPermsDto, with its Id and with its
 * Nombre as Permiso, in the order the query returns them.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.RPTPermissions
{
    public class ListNewPerms
    {
        public class Query : IRequest<Result<List<RPTPermsDto>>>
        {
            
            
           
            
            
            
        }

         public class Handler : IRequestHandler<Query, Result<List<RPTPermsDto>>>
        {
        private readonly DataContext _context;


            public Handler(DataContext context )
            {
                _context = context;
                

            }
            
        public async Task<Result<List<RPTPermsDto>>> Handle(Query request, CancellationToken cancellationToken)
        {
           
        var list = await _context.RPTPerms.ToListAsync();
        var response = new List<RPTPermsDto>();

        // An empty catalog gives an empty list wrapped in a success Result, not a failure.
        for (int i = 0; i < list.Count; i++)
        {
            
            response.Add(new RPTPermsDto

            {
                Id = list[i].Id,
                Permiso = list[i].Nombre
                
            });
        }
        

            return Result<List<RPTPermsDto>>.Success(response);
        }
        }

    }
}
