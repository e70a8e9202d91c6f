/*
 * Returns the SGPersona linked to a given AppUserId, or a blank SGPersona carrying only that id
 * when none exists. The result is therefore always Success with a non-null value.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.Interfaces;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.SGPersonas
{
    public class Details
    {
        public class Query:IRequest<Result<SGPersona>>
        {
            public string UserID {get;set;}
        }
        public class Handler : IRequestHandler<Query,Result<SGPersona>>
        {
            private readonly DataContext _content;
            private readonly IMapper _mapper;
            private readonly IUserAccessor _userAccessor;
            public Handler(DataContext content,IMapper mapper,IUserAccessor userAccessor)
            {
                _mapper = mapper;
                _userAccessor = userAccessor;
                _content = content;
            }

            public async Task<Result<SGPersona>> Handle(Query request, CancellationToken cancellationToken)
            {
                var user = await _content.Users.FirstOrDefaultAsync(x => x.UserName == _userAccessor.GetUsername());  
                System.Console.WriteLine("\n\n\n\n\n\n\n\n",request.UserID);
                // ProjectTo applies the AutoMapper mapping inside the query. The match is on
                // AppUserId, the column that Create fills from the current account's Id.
                var result = await _content.SGPersona
                .ProjectTo<SGPersona>(_mapper.ConfigurationProvider)
                .FirstOrDefaultAsync(x=>x.AppUserId==request.UserID);

                if(result==null){
                    // The placeholder is not added to the context, so nothing is saved. Its other
                    // properties hold their default values, and callers can read AppUserId from it
                    // even when no data exists yet.
                    result = new SGPersona();
                    result.AppUserId = request.UserID;
                }

                return Result<SGPersona>.Success(result);
            }
        }
    }
}
