using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Microsoft.EntityFrameworkCore;

namespace Application.CAT_Convenios
{
    public partial class ListLostInvoices
    {
        public partial class Handler
        {
            /// <summary>
            /// The receipts whose PDF was never generated (UrlRecibo is null, see CatchReceipts),
            /// with the payer's name, CUI and NIT, and the name and code of the course whose
            /// edition owns the receipt's account. A receipt with no person record is left out.
            /// </summary>
            public async Task<Result<List<LostInvoices>>> Handle(Query request, CancellationToken cancellationToken)
            {
                var invoices = await (from r in _context.CCTRecibo
                                      join p in _context.SGPersona on r.IdCliente equals p.AppUserId
                                      join e in _context.CATEdiciones on r.Cuenta equals e.CodigoCuenta into ediciones
                                      from e in ediciones.DefaultIfEmpty()
                                      where r.UrlRecibo == null
                                      orderby r.Id_Recibo
                                      select new LostInvoices
                                      {
                                          Nombre = p.Nombres + " " + p.Apellidos,
                                          CUI = p.DPI,
                                          NIT = p.NIT,
                                          Cuenta = r.Cuenta,
                                          Arancel = r.Monto,
                                          Descripcion = e.CATCursos.Nombre,
                                          Codigo = e.CATCursos.CodigoCurso,
                                          IdRecibo = r.Id_Recibo
                                      }).ToListAsync(cancellationToken);
                return Result<List<LostInvoices>>.Success(invoices);
            }
        }
    }
}
