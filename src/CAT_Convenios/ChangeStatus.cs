/*
 * Approves an agreement in state 1, 2 or 3 by opening its CCTCuenta account and posting the
 * opening movements. The handler loads the agreement and its edition's course, then builds an
 * account keyed by CodigoInstitucional whose type comes from the course code. It posts a type-9
 * movement for the full amount, then a type-10 movement whose size depends on the state and on
 * PagoExoneracion. The resulting balance decides whether the agreement moves to state 4, where
 * ApplyPayment takes payments, or closes in state 5. Other states are rejected, and everything is
 * saved in one SaveChangesAsync.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Application.Interfaces;
using Application.Operaciones;
using Application.Toolbox;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CAT_Convenios
{
    public class ChangeStatus
    {
        public class Command : IRequest<Response<Unit>>
        {
            public ChangeStatusDTO StatusRequest { get; set; }
        }

        public class Handler : IRequestHandler<Command, Response<Unit>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            private IWebHostEnvironment _env;

            public Handler(DataContext context, IUserAccessor userAccessor, IWebHostEnvironment env)
            {
                _context = context;
                _userAccessor = userAccessor;
                _env = env;
            }

            public async Task<Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                // When no agreement matches, the handler falls through to the 404-coded failure at
                // the end.
                var Convenio = await _context.CATConvenios.Where(w => w.Id == request.StatusRequest.IdConvenio).SingleOrDefaultAsync();
                if (Convenio != null)
                {
                    // The course is included because its code sets the account type below.
                    var Edicion = await _context.CATEdiciones.Include("CATCursos").Where(w => w.Id == Convenio.CATEdicionesId).SingleOrDefaultAsync();
                    decimal rebatirDcto;
                    switch (Convenio.EstadoConvenio)
                    {
                        case 1:
                        case 2:
                        case 3:
                            // Descuento is read as a percentage: Monto 1000 with Descuento 25
                            // gives 250.
                            rebatirDcto = Convenio.Monto * (Convenio.Descuento / 100);
                            // The account opens with both balances equal to Monto.
                            // CodigoTipoCuenta parses the first two characters of the course code,
                            // so a code starting "03" gives 3, and the code must start with two
                            // digits.
                            var newCuenta = new CCTCuenta
                            {
                                IdCliente = Convenio.MELRATRAEntidadIdEntidad,
                                Cuenta = Convenio.CodigoInstitucional,
                                CodigoTipoCuenta = int.Parse(Edicion.CATCursos.CodigoCurso.Substring(0, 2)),
                                FechaApertura = DateTime.Now.Date,
                                SaldoInicial = Convenio.Monto,
                                SaldoActual = Convenio.Monto,
                                FechaUltimoMovimiento = DateTime.Now.Date,
                                Descripcion = "CONVENIO INSTITUCIONAL",
                                LimiteDeCredito = 0.00m,
                                diasPlazo = 0
                            };
                            // The description is the agreement Id followed directly by the current
                            // year, with no separator: Id 7 gives "7" and then the four year
                            // digits.
                            var description_ = Convert.ToString(Convenio.Id) + Convert.ToString(DateTime.Now.Year);
                            var operaciones = new SetOperaciones(_context, _userAccessor);
                            // State 1 is the 100%-discount case set by Create and Edit, so the
                            // full amount is both charged and credited, leaving nothing owed.
                            if (Convenio.EstadoConvenio == 1) {
                                operaciones.CreateMovement(Convenio.MELRATRAEntidadIdEntidad, newCuenta.Cuenta, 9, Convenio.Monto, description_);
                                operaciones.CreateMovement(Convenio.MELRATRAEntidadIdEntidad, newCuenta.Cuenta, 10, Convenio.Monto, description_);
                                newCuenta.SaldoActual = 0;
                            }
                            else if (Convenio.PagoExoneracion == 0)
                            {
                                // With PagoExoneracion 0, only the discount is credited. For Monto
                                // 1000 at 25%, 750 stays owed and the agreement goes to state 4.
                                operaciones.CreateMovement(Convenio.MELRATRAEntidadIdEntidad, newCuenta.Cuenta, 9, Convenio.Monto, description_);
                                    operaciones.CreateMovement(Convenio.MELRATRAEntidadIdEntidad, newCuenta.Cuenta, 10, rebatirDcto, description_);
                                    newCuenta.SaldoActual = newCuenta.SaldoInicial - rebatirDcto;
                                        
                            }
                            else
                            {
                                // Any other PagoExoneracion credits the full amount, so the
                                // balance is zero and the agreement closes.
                                operaciones.CreateMovement(Convenio.MELRATRAEntidadIdEntidad, newCuenta.Cuenta, 9, Convenio.Monto, description_);
                                operaciones.CreateMovement(Convenio.MELRATRAEntidadIdEntidad, newCuenta.Cuenta, 10, Convenio.Monto, description_);
                                newCuenta.SaldoActual = 0;
                            }
                            // State 4 opens the agreement to payments in ApplyPayment and blocks
                            // any further editing; a zero balance closes it paid, in state 5.
                            Convenio.EstadoConvenio = newCuenta.SaldoActual == 0 ? 5 : 4;
                            // Pagado is only ever switched on here, so a value that is already
                            // true stays true.
                            Convenio.Pagado = Convenio.Pagado || newCuenta.SaldoActual == 0;
                            // The account row is added after the movements are queued, and all of
                            // them are saved together below.
                            await _context.CCTCuenta.AddAsync(newCuenta);
                            break;
                        default:
                            // Any state outside 1–3 fails, including 0, which Create sets for
                            // agreements whose TipoConvenio is not 1.
                            return Response<Unit>.Fail(Unit.Value, JsonSerializer.Serialize(new { code=500, message="El convenio ha sido finalizado y no se puede cambiar" }));
                    }
                    await _context.SaveChangesAsync();
                    return Response<Unit>.Ok(Unit.Value, JsonSerializer.Serialize(new { code=200, message="Se ha realizado el cambio de estado."}));
                }
                else
                {
                    return Response<Unit>.Fail(Unit.Value, JsonSerializer.Serialize(new { code = 404, message = "No existe el convenio solicitado." }));
                }
            }
        }
    }
}
