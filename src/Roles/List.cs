/*
 * Lists every Identity role as a simple Id and Name pair.
 */
using Application.Core;
using Application.Interfaces;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Persistence;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;

namespace Application.Roles
{
    public class List
    {
        /// <summary>
        /// Exposes only Id and Name. The normalized name and concurrency stamp of IdentityRole are
        /// left out of the result.
        /// </summary>
        public class Roles
        {
            public string Id { get; set; }
            public string Name { get; set; }
        }
        public class Query : IRequest<Result<List<Roles>>> { }
        public class Handler : IRequestHandler<Query, Result<List<Roles>>>
        {
            private readonly DataContext _context;
            public Handler( DataContext context) 
            {
                _context = context;
            }
            public async Task<Result<List<Roles>>> Handle(Query request, CancellationToken cancellationToken)
            {
                List<IdentityRole> roles;

                // No filter or ordering is applied, so the roles come back in whatever order the
                // database returns them.
                roles = await _context.Roles.ToListAsync();
                List <Roles> response = new List<Roles>();
                foreach (IdentityRole item in roles)
                {
                    response.Add(new Roles() { Id = item.Id, Name = item.Name });
                }

                return Result<List<Roles>>.Success(response);
            }
        }
    }
}
