/*
 * Lists the transaction types allowed for the account type linked to a course. Handler finds a
 * CATCursos row by a two-character code prefix or by numeric Id and derives an integer account
 * type from its code. It then joins CCTTiposTransXTipoCta with CCTTiposDeTransaccion and returns
 * each matching transaction code and description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using Application.Toolbox;


namespace Application.CCTTiposTransXTipoCtas
{
    public class Response
    {
        /// <summary>
        /// Holds CodigoTipoTransaccion, not a row identifier.
        /// </summary>
        public int Id { get; set; }
        public string Descripcion { get; set; }
    }

    public class GetTransactionByTypeAccount
    {
        public class Query : IRequest<Result<List<Response>>>
        {
            /// <summary>
            /// Depending on Tipo, this is either a two-character course-code prefix or a course Id
            /// in text form.
            /// </summary>
            public string Account { get; set; }
            public string Tipo { get; set; }
        }

        public class Handler : IRequestHandler<Query, Result<List<Response>>>
        {
            private readonly DataContext _context;

            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<List<Response>>> Handle(Query request, CancellationToken cancellationToken)
            {
               var toolBoxHelper = new ToolBoxHelper();
               int account = 0;

               var curso = new CATCursos();
               // The comparison is exact and case-sensitive, so any Tipo other than "codigo" takes
               // the Id branch.
               if (request.Tipo == "codigo")
               {
                     // Several courses can share a prefix, and FirstOrDefault without ordering
                     // takes whichever row the database returns first.
                     curso = _context.CATCursos.Where(x => x.CodigoCurso.Substring(0, 2) == request.Account).FirstOrDefault();
               }
               else
               {
                     curso = _context.CATCursos.Where(x => x.Id == Convert.ToInt32(request.Account)).FirstOrDefault();
               }
               if (curso == null) return Result<List<Response>>.Failure("Curso no encontrado");

               // Codes that contain a hyphen are resolved by ToolBoxHelper.getAccountByCode. Other
               // codes use their first two characters as the number, so "05ABC" gives account 5.
               // int.Parse throws if those characters are not digits.
               if (curso.CodigoCurso.Contains('-'))
               {
                   account = toolBoxHelper.getAccountByCode(curso.CodigoCurso);
               }
               else
               {
                   account = int.Parse(curso.CodigoCurso.Substring(0, 2));
               }
           
               
                var listTransactions = new List<Response>();
                // The inner join keeps only transaction types that exist in both tables for this
                // account, so no match gives an empty list inside Success.
                var query = from transaccionesxcuenta in _context.CCTTiposTransXTipoCta
                            join transacciones in _context.CCTTiposDeTransaccion
                            on transaccionesxcuenta.CodigoTipoTransaccion equals transacciones.CodigoTipoTransaccion
                            where transaccionesxcuenta.CodigoTipoCuenta == account
                                
                            select new Response{
                                Id = transacciones.CodigoTipoTransaccion,
                                Descripcion = transacciones.Descripcion 
                            };
                var  movTemporal = await query.ToListAsync();

                // The loop builds identical Response objects, so the returned list has the same
                // order and content as movTemporal.
                foreach (var cta in movTemporal)
                {
                    listTransactions.Add(
                                new Response
                                {
                                    Id = cta.Id,
                                    Descripcion =  cta.Descripcion
                                }
                            );
                }
                return Result<List<Response>>.Success(listTransactions);
            }
        }
    }
}
