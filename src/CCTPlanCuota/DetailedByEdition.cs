/*
 * Returns the fee for one edition. The handler takes a plan of that edition whose transaction type
 * code is 1 and wraps its Monto in a one-element list. It fails when no such plan exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.SetQuery;
using AutoMapper;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTPlanCuota
{
    public class DetailedByEdition
    {
        public class Query :IRequest<Result<List<DetaildDues>>>
        {
            public int CATEdicionId { get; set; }
        }
        public class Handler : IRequestHandler<Query, Result<List<DetaildDues>>>
        {

            private readonly DataContext _content;
            private readonly IMapper _mapper;

            public Handler(DataContext content, IMapper mapper)
            {
                _mapper = mapper;
                _content = content;

            }
            public async Task<Result<List<DetaildDues>>> Handle(Query request, CancellationToken cancellationToken)
            {
                List<DetaildDues> response = new List<DetaildDues>();
                
                // Both Where filters apply together; with no OrderBy, FirstOrDefaultAsync takes
                // whichever matching row comes first if several plans in the edition share code 1.
                var CCTPlans = await _content.CCTPlanCuotas
                .Where(x => x.CATEdicionesId == request.CATEdicionId)
                .Where(x=> x.CodigoTipoTransaccion == 1)
                .FirstOrDefaultAsync();
                // Unlike Delete and Edit, a missing row yields a failure Result, not null.
                if(CCTPlans == null) return Result<List<DetaildDues>>.Failure($"No se encontro informacion asociada a la consulta");                
                // Example: an edition with a code-1 plan of Monto 500 and a code-2 plan of Monto
                // 200 returns one element with Arancel 500.
                response.Add( new DetaildDues{
                    Arancel = CCTPlans.Monto
                });

                 return Result<List<DetaildDues>>.Success(response);

                
            }

        }
        /// <summary>
        /// Separate from the DetaildDues classes in Details and DetailDuesList; it carries only the
        /// amount.
        /// </summary>
        public class DetaildDues
        {
            public decimal Arancel {get;set;}

        }
    }
}
