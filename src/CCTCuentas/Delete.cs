/*
 * Removes one account identified by client id and account code, and reports success once the
 * deletion is saved.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using MediatR;
using Persistence;

namespace Application.CCTCuentas
{
    public class Delete
    {
        public Delete()
        {
        }

        public class Command : IRequest<Result<Unit>>
        {           
            public string IdCliente { get; set; } 
            public string Cuenta { get; set; }

        }


        public class Handler : IRequestHandler<Command, Result<Unit>>
        {
            private readonly DataContext _context;

            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // The key values are passed by position, so their order must match the order of
                // the entity's composite primary key.
                var CCTCuenta = await _context.CCTCuenta.FindAsync(request.IdCliente,request.Cuenta);

                // A missing account returns null rather than a failure Result, which keeps the
                // not-found case apart from a failed save.
                if (CCTCuenta == null) return null;

                _context.Remove(CCTCuenta);

                var result = await _context.SaveChangesAsync() > 0;

                if (!result) return Result<Unit>.Failure("Fallo al eliminar los datos de la cuenta");

                return Result<Unit>.Success(Unit.Value);

            }





        }


    }
}
