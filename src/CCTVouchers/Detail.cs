/*
 * Looks up one voucher by Id. It returns an untracked copy of its main fields, or a Failure with a
 * Spanish not-found message.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.CCTVouchers;
using Application.Core;
using AutoMapper;
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTVouchers
{
    public class Detail
    {
        public class Query : IRequest<Result<CCTVoucher>>
        {
            public int Id { get; set; }
        }

        public class Handler : IRequestHandler<Query, Result<CCTVoucher>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<CCTVoucher>> Handle(Query request, CancellationToken cancellationToken)
            {
                // Where plus FirstOrDefaultAsync always queries the database, whereas FindAsync
                // would first check entities this context already tracks.
                var voucher = await _context.CCTVoucher
                    .Where(x => x.Id == request.Id)
                    .FirstOrDefaultAsync();

                if (voucher == null)
                    return Result<CCTVoucher>.Failure("Recibo no encontrado");

                // The new CCTVoucher carries only the six listed fields; any other property of the
                // stored row is not copied into the result.
                return Result<CCTVoucher>.Success(
                    new CCTVoucher
                    {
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
