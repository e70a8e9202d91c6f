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

            /// <summary>
            /// Fails with "Recibo no encontrado" when no receipt has this Id.
            /// </summary>
            public async Task<Result<CCTVoucher>> Handle(Query request, CancellationToken cancellationToken)
            {
                var Person = await _context.CCTVoucher
                    .Where(x => x.Id == request.Id)
                    .FirstOrDefaultAsync();

                if (Person == null)
                    return Result<CCTVoucher>.Failure("Recibo no encontrado");

                // Returns a fresh copy holding only these fields, not the tracked entity.
                return Result<CCTVoucher>.Success(
                    new CCTVoucher
                    {
                        Id = Person.Id,
                        IdCliente = Person.IdCliente,
                        Cuenta = Person.Cuenta,
                        FechaEmision = Person.FechaEmision,
                        Monto = Person.Monto,
                        Estado = Person.Estado
                    });
            }
        }
    }
}
