/*
 * Returns one receipt by Id_Recibo, projected through the AutoMapper configuration onto CCTRecibo
 * itself.
 */
using Domain;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Persistence;
using AutoMapper;
using Application.Core;
using Microsoft.EntityFrameworkCore;
using AutoMapper.QueryableExtensions;

namespace Application.CCTRecibos
{
    public class Details
    {
        public Details()
        {
        }
        public class Query : IRequest<Result<CCTRecibo>>
        {
            public int Id_Recibo { get; set; }


        }
        public class Handler : IRequestHandler<Query, Result<CCTRecibo>>
        {
            private readonly DataContext _content;
            private readonly IMapper _mapper;
            public Handler(DataContext content, IMapper mapper)
            {
                _mapper = mapper;
                _content = content;
            }

            public async Task<Result<CCTRecibo>> Handle(Query request, CancellationToken cancellationToken)
            {
                // ProjectTo builds the query from the mapping, so only mapped members are filled.
                // When no receipt matches, Success is still returned, with a null value.
                return Result<CCTRecibo>.Success(await _content.CCTRecibo.ProjectTo<CCTRecibo>(_mapper.ConfigurationProvider).FirstOrDefaultAsync(x => x.Id_Recibo == request.Id_Recibo));
            }
        }

    }
}
