/*
 * Records a movement against a client account and changes the account balance in the same save.
 * The handler resolves the logged-in user and loads the account by Cuenta and IdCliente. It turns
 * the movement's transaction type into a numeric sign from Operacion and adds sign times Valor to
 * SaldoActual. It then stamps audit fields on the movement, adds it, and commits both changes with
 * one SaveChangesAsync call.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.Interfaces;
using Domain;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CCTMovimientos
{
    public class Create
    {
        public Create()
        { }
        public class Command : IRequest<Response<Unit>>
        {
            public CCTMovimiento CCTMovimiento { get; set; }

        }

        public class CommandValidator : AbstractValidator<Command>
        {
            public CommandValidator()
            {
                RuleFor(x => x.CCTMovimiento).SetValidator(new CCTMovimientoValidator());
            }
        }

        public class Handler : IRequestHandler<Command, Response<Unit>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;

            public Handler(DataContext context, IUserAccessor userAccessor)
            {
                _userAccessor = userAccessor;
                _context = context;
            }

            public async Task<Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // The user is matched by the user name from IUserAccessor; with no match the
                // request fails before any account is read or changed.
                var user = await _context.Users.FirstOrDefaultAsync(x => x.UserName == _userAccessor.GetUsername(), cancellationToken: cancellationToken);
                if (user == null)
                    return Response<Unit>.Fail(Unit.Value, "Debe de tener una sesion activa para realizar esta accion");

                //Verifica la cuenta
                int AccountTransactionType = 0;
                // One timestamp is reused for the account's last-movement date and the movement's
                // registration date, so both carry the same value.
                DateTime today = DateTime.Now;
                var AccountData = _context.CCTCuenta.Where(x => x.Cuenta == request.CCTMovimiento.Cuenta && x.IdCliente == request.CCTMovimiento.IdCliente).FirstOrDefault();
                if (AccountData != null)
                {
                    //Actualiza la cuenta
                    try
                    {
                        // If no transaction type matches, FirstOrDefault yields null and reading
                        // Operacion throws, which sends control to the raw SQL fallback below.
                        AccountTransactionType = Convert.ToInt32(_context.CCTTiposDeTransaccion.FirstOrDefault(x => x.CodigoTipoTransaccion == request.CCTMovimiento.CodigoTipoTransaccion).Operacion);
                    }
                    catch
                    {
                        var query = "select Operacion from CCTTiposDeTransaccion where CodigoTipoTransaccion = {0}";
                        // The fallback reads Operacion as a string; when no row matches,
                        // FirstOrDefault gives null and Convert.ToInt32 turns it into 0, so the
                        // balance is left unchanged.
                        AccountTransactionType = Convert.ToInt32(_context.Database.SqlQueryRaw<string>(query, request.CCTMovimiento.CodigoTipoTransaccion).AsEnumerable().FirstOrDefault());
                    }
                    // The sign sets the direction: with Operacion -1 and Valor 100 the balance
                    // drops by 100, and with 1 it rises by 100.
                    AccountData.SaldoActual += (AccountTransactionType * request.CCTMovimiento.Valor);
                    AccountData.FechaUltimoMovimiento = today;
                }
                else
                {
                    return Response<Unit>.Fail(Unit.Value, "Cuenta no encontrada");
                }

                request.CCTMovimiento.UsuarioRegistro = user.Id;
                request.CCTMovimiento.FechaRegistro = today;
                request.CCTMovimiento.FechaAnulado = null;
                // An empty UsuarioAnulo is stored as null; any other value is kept as sent.
                request.CCTMovimiento.UsuarioAnulo = request.CCTMovimiento.UsuarioAnulo == "" ? null : request.CCTMovimiento.UsuarioAnulo;
                request.CCTMovimiento.Pagado = true;

                _context.CCTMovimiento.Add(request.CCTMovimiento);

                try
                {
                    // A save that reports no written rows fails with a message; any exception
                    // during the save is caught below and turned into a generic failure.
                    return await _context.SaveChangesAsync(cancellationToken) <= 0 ? Response<Unit>.Fail(Unit.Value, "Error al crear datos del movimiento") : Response<Unit>.Ok(Unit.Value, "Se agregó el movimiento a la cuenta designada.");
                }
                catch (Exception)
                {
                    return Response<Unit>.Fail(Unit.Value, "Ocurrio un error al enviar los datos del movimiento a la base de datos.");
                }
            }
        }
    }
}
