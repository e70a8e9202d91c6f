/*
 * Records a payment against the account of an institutional agreement. Only agreements in state 4
 * take payments, and only when PagoExoneracion is 0. For such an agreement, a positive amount up
 * to the current balance posts a type-10 movement through SetOperaciones, lowers the account
 * balance and stores a CCTCUR receipt row. Once the balance reaches zero, the agreement moves to
 * state 5 and is marked paid. All changes go through one DataContext and are saved by a single
 * SaveChangesAsync. Every reply except a save failure carries a JSON message with a code and a
 * text.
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
using Domain;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;

namespace Application.CAT_Convenios
{
    public class ApplyPayment
    {
        public class Command : IRequest<Response<Unit>>
        {
            public ApplyPaymentDto StatusRequest { get; set; }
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
                // SingleOrDefaultAsync gives null when no agreement has the requested Id; that
                // case ends in the 404-coded failure at the bottom.
                var Convenio = await _context.CATConvenios.Where(w => w.Id == request.StatusRequest.Convenio).SingleOrDefaultAsync();
                if (Convenio != null)
                {
                    // State 4 is the only state that accepts payments. State 5 means the balance
                    // is already zero, and every other state is still under approval or editing.
                    switch (Convenio.EstadoConvenio)
                    {
                        case 4:
                            var Edicion = await _context.CATEdiciones.Include("CATCursos").Where(w => w.Id == Convenio.CATEdicionesId).SingleOrDefaultAsync();
                            var operaciones = new SetOperaciones(_context, _userAccessor);
                            // A nonzero PagoExoneracion makes the request fail, because only
                            // institutional payments are recorded here.
                            if (Convenio.PagoExoneracion == 0)
                            {
                                // The account is found by matching its Cuenta to the agreement's
                                // CodigoInstitucional, the same value ChangeStatus stores as
                                // Cuenta when it opens the account.
                                var Account = await _context.CCTCuenta.Where(w => w.Cuenta == Convenio.CodigoInstitucional).FirstOrDefaultAsync();
                                // The amount must be above zero and no more than the balance. With
                                // a balance of 500, a payment of 500 settles it, 200 leaves 300,
                                // and 0 or 501 fail.
                                if (request.StatusRequest.Monto > 0 && request.StatusRequest.Monto <= Account.SaldoActual)
                                {
                                // Posts a type-10 movement for the paid amount, tagged with a new
                                // GUID string and the request's N63A value.
                                operaciones.CreateMovement(Convenio.MELRATRAEntidadIdEntidad, Convenio.CodigoInstitucional, 10, request.StatusRequest.Monto, Guid.NewGuid().ToString(), request.StatusRequest.N63A, 1);
                                    Account.SaldoActual -= request.StatusRequest.Monto;
                                    Account.FechaUltimoMovimiento = DateTime.Now;

                                    // The receipt keeps the CUR number, amount, description and
                                    // generated flag from the request, and links to the agreement
                                    // by loading it again by the requested Id.
                                    CCTCUR cta = new CCTCUR
                                    {
                                        NumberCUR = request.StatusRequest.NumberCUR,
                                        AmountCUR = request.StatusRequest.Monto,
                                        DescriptionCUR = request.StatusRequest.DescriptionCUR,
                                        GeneratedCUR = request.StatusRequest.GeneratedCUR,
                                        CATConvenios = _context.CATConvenios.Where(w => w.Id == request.StatusRequest.Convenio).SingleOrDefault(),

                                        CreatedAt = System.DateTime.Now,
                                        UpdatedAt = System.DateTime.Now,
                                    };
                                    await _context.CCTCURS.AddAsync(cta);
                                    // Only an exact zero closes the agreement. Any remainder keeps
                                    // state 4, so later payments are still accepted.
                                    if (Account.SaldoActual == 0)
                                    {
                                        Convenio.EstadoConvenio = 5;
                                        Convenio.Pagado = true;
                                    }
                                }
                                else
                                {
                                    return Response<Unit>.Fail(Unit.Value,JsonSerializer.Serialize(new { code=500, message="El monto ingresado es menor o mayor a la cantidad que se adeuda." }));
                                }
                            }
                            else
                            {
                                return Response<Unit>.Fail(Unit.Value, JsonSerializer.Serialize(new { code = 500, message = "No se puede registrar pagos de usuarios, solo pagos institucionales." }));
                            }
                            try
                            {
                                await _context.SaveChangesAsync();
                            }
                            catch(Exception ex)
                            {
                                // A save failure returns the exception text as it is, not the JSON
                                // code-and-message form used elsewhere.
                                return Response<Unit>.Fail(Unit.Value, ex.Message);
                            }
                            return Response<Unit>.Ok(Unit.Value, JsonSerializer.Serialize(new { code = 200, message = "Se ha registrado el pago al convenio." }));
                        case 5:
                            return Response<Unit>.Fail(Unit.Value, JsonSerializer.Serialize(new { code = 403, message = "El convenio tiene saldo 0"}));
                        default:
                            return Response<Unit>.Fail(Unit.Value, JsonSerializer.Serialize(new { code = 403, message = "El convenio se encuentra en estado de aprobación y cambios" }));
                    }
                }
                else
                {
                    return Response<Unit>.Fail(Unit.Value, JsonSerializer.Serialize(new { code = 404, message = "No existe el convenio solicitado." }));
                }
            }
        }
    }
}
