/*
 * Fetches a single exoneration by its Idcontrol value, shaped through the AutoMapper
 * configuration.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTExoneracion
{
    public class Details
    {
        public Details()
        {
        }

        public class Query : IRequest<Result<CCTExoneraciones>>
        {

            public int Idcontrol { get; set; }
        }


        public class Handler : IRequestHandler<Query, Result<CCTExoneraciones>>
        {
            private readonly DataContext _content;
            private readonly IMapper _mapper;


            public Handler(DataContext content, IMapper mapper)
            {
                _mapper = mapper;
                _content = content;
            }
            public async Task<Result<CCTExoneraciones>> Handle(Query request, CancellationToken cancellationToken)
            {
                // ProjectTo turns the mapping into the query's selection, and FirstOrDefaultAsync
                // returns the first row whose Idcontrol matches, or null.
                var response = await _content.CCTExoneraciones
                    .ProjectTo<CCTExoneraciones>(_mapper.ConfigurationProvider)
                    .FirstOrDefaultAsync(x => x.Idcontrol == request.Idcontrol);

                // A null response is still returned as Success, so an unknown id yields an empty
                // value rather than a failure.
                return Result<CCTExoneraciones>.Success(response);

            }








            }



        }
    }
