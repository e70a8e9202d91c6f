/*
 * Inserts a voucher built from the request's client, account, issue date, amount and state. It
 * returns a new object that copies those fields together with the Id assigned on save.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Domain;
using MediatR;
using Persistence;

namespace Application.CCTVouchers
{
    public class Create
    {
        public class Command : IRequest<Result<CCTVoucher>>
        {
            public CCTVoucher CCTVoucher { get; set; }
        }

        public class Handler : IRequestHandler<Command, Result<CCTVoucher>>
        {
            private readonly DataContext _context;

            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<CCTVoucher>> Handle(Command request, CancellationToken cancellationToken)
            {
                // Only these five fields are copied into a fresh entity, so any Id or other
                // property sent in the request is ignored.
                var voucher = new CCTVoucher
                {
                    IdCliente = request.CCTVoucher.IdCliente,
                    Cuenta = request.CCTVoucher.Cuenta,
                    FechaEmision = request.CCTVoucher.FechaEmision,
                    Monto = request.CCTVoucher.Monto,
                    Estado = request.CCTVoucher.Estado

                };

                _context.CCTVoucher.Add(voucher);
                // Success is returned whatever count SaveChangesAsync reports; only an exception
                // stops it. After the save, EF Core has written the generated key back into
                // voucher.Id.
                await _context.SaveChangesAsync();
               

                // The caller receives a separate object rather than the entity this context
                // tracks.
                return Result<CCTVoucher>.Success(new CCTVoucher{
                    Id = voucher.Id,
                    IdCliente = voucher.IdCliente,
                    Cuenta = voucher.Cuenta,
                    FechaEmision = voucher.FechaEmision,
                    Monto = voucher.Monto,
                    Estado = voucher.Estado
                });
            }
        }
    }
}
