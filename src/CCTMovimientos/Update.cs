/*
 * Sets a CCTMovimiento's status as a MediatR command and stamps it as annulled by the session
 * user. Handle finds the movement by Id, fails if it is absent, writes the status, date and user,
 * and reports success only when SaveChangesAsync writes at least one row.
 */
using Application.Core;
using Application.Interfaces;
using Domain;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CCTMovimientos
{
    public class Update
    {
        public Update()
        {

        }

        public class Command : IRequest<Response<Unit>>
        {
            public int Id { get; set; }

            /// <summary>
            /// Copied as given into EstatusMovimiento; no set of allowed values is checked here.
            /// </summary>
            public string Estatus { get; set; }
        }


        public class Handler : IRequestHandler<Command, Response<Unit>>
        {
            private readonly DataContext _context;

            private readonly IUserAccessor _userAccessor;
            public Handler(DataContext context, IUserAccessor userAccessor)
            {
                _context = context;
                _userAccessor = userAccessor;
            }

            public async Task<Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                var user = await _context.Users.FirstOrDefaultAsync(x => x.UserName == _userAccessor.GetUsername());
                var fecha = DateTime.Now;
                var movimiento = await _context.CCTMovimiento.FirstOrDefaultAsync(x => x.Id == request.Id);

                if (movimiento == null)
                {
                    return Response<Unit>.Fail(Unit.Value, "Movimiento no encontrado");
                }                

                // The annulment date and user are written whatever status is requested, so every
                // update through this command also marks the movement annulled.
                movimiento.EstatusMovimiento = request.Estatus;
                movimiento.FechaAnulado = fecha;
                movimiento.UsuarioAnulo = user.Id;

                var resultado = await _context.SaveChangesAsync() > 0;

                // Both outcomes carry Unit.Value, so callers tell them apart by the response
                // status and message.
                if (resultado)
                {
                    return Response<Unit>.Ok(Unit.Value, "Movimiento actualizado correctamente");
                }

                return Response<Unit>.Fail(Unit.Value, "Error al actualizar informacion");
            }
        }

    }
}
