/*
 * Returns one user's public profile by user name as a MediatR query. The handler projects Users
 * into Profile through the AutoMapper configuration, so only mapped columns are read. It then
 * picks the single row whose mapped userName matches the request.
 */
using Application.Core;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.Profiles
{
    public class Profile {
        public string userName { get; set; }
        public string DisplayName { get; set; }
        public string Bio { get; set; }
        public string Image { get; set; }
        public ICollection<Foto> Fotos { get; set; }
        
    }
    public class ProfileDetails
    {
        public class Query : IRequest<Result<Profile>> {
            public string userName { get; set; }
        }

        public class Handler : IRequestHandler<Query, Result<Profile>>
        {
            private readonly DataContext _context;

            private readonly IMapper _mapper;
           
            public Handler(DataContext context, IMapper mapper)
            {
                _context = context;
                _mapper = mapper;
            }
            public async Task<Result<Profile>> Handle(Query request, CancellationToken cancellationToken)
            {
                // The filter runs on the projected userName; two users mapping to the same name
                // make SingleOrDefaultAsync throw.
                var user = await _context.Users
                    .ProjectTo<Profile>(_mapper.ConfigurationProvider)
                    .SingleOrDefaultAsync(x => x.userName == request.userName);
                // An unknown name returns null itself, not a Result, so callers must check for
                // null before reading a Result.
                if (user == null) return null;
                return Result<Profile>.Success(user);

            }
        }
    }
}
