/*
 * Lists the CCTPlanCuotas rows of one course edition in the shape the front end uses. The handler
 * loads the rows for the given edition id along with their edition and course. It then builds one
 * response item per row, resolving each transaction code to a name through SetQuerys. An edition
 * with no rows yields success with an empty list.
 */
using MediatR;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Persistence;
using Application.Core;
using Microsoft.EntityFrameworkCore;
using Application.SetQuery;

namespace Application.CCTPlanCuota
{
    public class ListByCourse
    {
        public class Query : IRequest<Result<List<ResCCTPlanCuota>>>
        {
            public int CATEdicionId { get; set; }
        }
        public class Handler : IRequestHandler<Query, Result<List<ResCCTPlanCuota>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
                
            }

            public async Task<Result<List<ResCCTPlanCuota>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // The Include loads each row's edition and that edition's course, because the loop
                // below reads CATEdiciones.CATCursos.Nombre for every item.
                List<Domain.CCTPlanCuotas> lista = await _context.CCTPlanCuotas.Where(x => x.CATEdicionesId == request.CATEdicionId)
                .Include(x => x.CATEdiciones.CATCursos).ToListAsync();

                //se lista lo que el front necesita
                List<ResCCTPlanCuota> listaRetorno = new();
                // SetQuerys receives this handler's context, so the transaction-name lookups below
                // run against the same DataContext.
                SetQuerys set = new(_context);

                for (int i = 0; i < lista.Count; i++)
                {
                    // The items keep the order in which the rows were loaded. When the lookup for
                    // a row's transaction code returns null, TipoTransaccion is set to the fixed
                    // text "Transaccion no encontrada"; otherwise it holds the looked-up name.
                    listaRetorno.Add(new ResCCTPlanCuota()
                    {
                        Id = lista[i].Id,
                        Monto = lista[i].Monto,
                        TipoTransaccion = set.getTransactionName(lista[i].CodigoTipoTransaccion)==null?"Transaccion no encontrada":set.getTransactionName(lista[i].CodigoTipoTransaccion),
                        FechaCobroProgramado = lista[i].FechaCobroProgramado,
                        AplicaEnInscripcion = lista[i].AplicaenInscripcion,
                        ProcesoCargosAplicado = lista[i].ProcesoCargosAplicado,
                        FechaRegistro = lista[i].FechaRegistro,
                        Curso = lista[i].CATEdiciones.CATCursos.Nombre
                    });
                }

                return Result<List<ResCCTPlanCuota>>.Success(listaRetorno);
            }
        }
    }
}
