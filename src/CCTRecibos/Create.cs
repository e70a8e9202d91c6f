/*
 * Charges a card payment against a client's account and records the resulting receipt. The handler
 * finds the account and rejects a zero balance. It checks card number, CCV and expiry, deducts the
 * amount, then sends a charge through the GeneradorCybersource wrapper. Only after approval does
 * it insert the receipt and save once to obtain the generated id. It then builds a QR code from
 * that id and saves again together with a movement record linked to the receipt.
 */
using Domain;
using MediatR;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using Persistence;
using Application.Core;
using Application.DTOs;
using Microsoft.Extensions.Options;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Application.Toolbox;
using Microsoft.EntityFrameworkCore;

namespace Application.CCTRecibos
{
    public class Create
    {
        public Create()
        {
        }

        /// <summary>
        /// Carries the payment data: account, client, amount, card fields, device fingerprint and
        /// receipt state.
        /// </summary>
        public class Command: IRequest<Result<CCTRecibo>>
        {
            public DtoCCTRecibos DtoCCTRecibos { get; set; }
        }

        public class Handler : IRequestHandler<Command, Result<CCTRecibo>>
        {
            private readonly DataContext _context;
            /// <summary>
            /// Supplies the gateway credentials and endpoint read in Handle.
            /// </summary>
            private readonly IOptions<AppConfiguration> appConfiguration;


            public Handler(DataContext context, IOptions<AppConfiguration> appConfiguration)
            {
                _context = context;
                this.appConfiguration = appConfiguration;
            }

            public async Task<Result<CCTRecibo>> Handle(Command request, CancellationToken cancellationToken)
            {

                
                
                
                ToolBoxHelper helper = new ToolBoxHelper();
                //VALIDAMOS TARJETAS

                //Start = 3 por los números, End = 4 pues las tarjetas Amex tienen CCV de 4 números
                Regex rx = new Regex($@"^[0-9]{{3,4}}$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                // A payment is only accepted for an account whose code and client both match the
                // request.
                var cuenta = await _context.CCTCuenta.Where(x => x.Cuenta == request.DtoCCTRecibos.Cuenta).Where(x => x.IdCliente == request.DtoCCTRecibos.IdCliente).FirstOrDefaultAsync();
                if (cuenta == null) return Result<CCTRecibo>.Failure("Información de cuenta no encontrada");

                // Only an exact 0 is stopped here; other balances go on to the card checks.
                if (cuenta.SaldoActual == 0) return Result<CCTRecibo>.Failure("La cuenta tiene un saldo actual de 0 por lo cual no se puede generar el recibo");



                // Spaces are stripped before the Luhn checksum, so a number typed in groups of
                // four still validates.
                if (!helper.checkLuhn(request.DtoCCTRecibos.NumeroTargeta.Replace(" ", ""))) return Result<CCTRecibo>.Failure("Número de tarjeta inválido");
                if (!rx.IsMatch(request.DtoCCTRecibos.CCV)) return Result<CCTRecibo>.Failure("CCV inválido");
                // Expiry is judged from month and year by the helper, and any failure is reported
                // as an expired card.
                if (!helper.IsValidDateCC(request.DtoCCTRecibos.MesCC, request.DtoCCTRecibos.AñoCC)) return Result<CCTRecibo>.Failure("La tarjeta se encuentra expirada");

                // The balance is reduced before the charge. With default change tracking, this
                // change is stored only by the first SaveChangesAsync below, and every failure
                // path returns before that. Example: balance 100 and amount 150 gives -50 and is
                // rejected; amount 100 gives 0 and passes.
                cuenta.SaldoActual -= request.DtoCCTRecibos.Monto;
                cuenta.FechaUltimoMovimiento = System.DateTime.Now;

                //Si es menor a 0, damos respuesta de error
                if (cuenta.SaldoActual < 0) return Result<CCTRecibo>.Failure("El monto de pago supera el saldo actual de la cuenta, el pago ha sido rechazado");
                

                // Both lookups use the client id as primary key. Persona supplies the DPI for the
                // QR address, and user supplies the billing email.
                SGPersona persona = _context.SGPersona.Find(request.DtoCCTRecibos.IdCliente);
                var user = _context.User.Find(request.DtoCCTRecibos.IdCliente);


                // The amount is sent as a string with two decimals in the current culture's
                // format, e.g. 1234.5 gives "1,234.50" under en-US. Credentials come from
                // AppConfiguration, and a fresh GUID is the reference code for this charge.
                var generador = new GeneradorCybersource.Generador();
                generador.configuracion.Currency = "GTQ";
                generador.configuracion.Amount = request.DtoCCTRecibos.Monto.ToString("N2");
                generador.configuracion.Password = appConfiguration.Value.ApiSecretPG;
                generador.configuracion.PaySubscriptionCreateService = "true";
                generador.configuracion.RecurringSubscriptionInfo = "on-demand";
                generador.configuracion.ReferenceCode = System.Guid.NewGuid().ToString();
                generador.configuracion.Username = appConfiguration.Value.TokenPG;
                generador.configuracion.Version = appConfiguration.Value.ApiPublicPG;

                // Billing names come from the request and the email from the user record; the
                // remaining address fields are fixed values.
                generador.billTo.FirstName = request.DtoCCTRecibos.NombreTarjeta;
                generador.billTo.LastName = request.DtoCCTRecibos.ApellidoTarjeta;
                generador.billTo.Email = user.Email;
                generador.billTo.City = "Mountain View";
                generador.billTo.Country = "US";
                generador.billTo.State = "CA";
                generador.billTo.PostalCode = "94043";
                generador.billTo.Street = "1295 Charleston Road";

                // A single line item priced at the full amount.
                generador.item.Id = 0;
                generador.item.Quantity = 1;
                generador.item.Price = request.DtoCCTRecibos.Monto;

                generador.card.AccountNumber = request.DtoCCTRecibos.NumeroTargeta;
                generador.card.CCVNumber = System.Convert.ToInt32(request.DtoCCTRecibos.CCV);
                generador.card.ExpirationMonth = request.DtoCCTRecibos.MesCC;
                generador.card.ExpirationYear = request.DtoCCTRecibos.AñoCC;
                // The card type is derived from the card number by the gateway helper.
                generador.card.CardType = GeneradorCybersource.Generador.getCardType(request.DtoCCTRecibos.NumeroTargeta);

                generador.configuracion.FingerPrint = request.DtoCCTRecibos.DeviceFingerPrintID;

                // GeneraCargo builds the request envelope, which is posted as XML to the
                // configured endpoint; the call returns the reply deserialized as an Envelope.
                var wrapper = generador.GeneraCargo();
                var responseTc = GeneradorCybersource.Generador.SendAsXML<GeneradorCybersource.Envelope>(appConfiguration.Value.CyberSourceAPI, wrapper, "");

                // Null-conditional access makes a missing reply at any level count as not
                // approved, the same as an explicit refusal; the authorization code, possibly
                // null, is appended to the message.
                if (responseTc?.Body?.ReplyMessage?.CcAuthReply?.Aprobada != true)
                {
                    return Result<CCTRecibo>.Failure("Ocurrio un error al hacer el cargo en su tarjeta. Error: " + responseTc?.Body?.ReplyMessage?.CcAuthReply?.AuthorizationCode);
                }

                // Add returns an EntityEntry whose Entity holds Id_Recibo once saved; FechaEmision
                // comes from the helper, not the request.
                var nuevoRecibo = _context.CCTRecibo.Add(
                        new CCTRecibo
                        {
                            IdCliente = request.DtoCCTRecibos.IdCliente,
                            Cuenta = request.DtoCCTRecibos.Cuenta,
                            FechaEmision = helper.todayDate(),
                            Monto = request.DtoCCTRecibos.Monto,
                            Estado = request.DtoCCTRecibos.Estado,
                            CodigoQR = request.DtoCCTRecibos.CodigoQR

                        }
                    );

                // This first save inserts the receipt and stores the reduced balance. It must come
                // before the QR step because the address needs Id_Recibo.
                var response = await _context.SaveChangesAsync();

                if (response <= 0) return Result<CCTRecibo>.Failure("Error al crear datos del tipo de cuenta");


                var IdRecibo = nuevoRecibo.Entity.Id_Recibo;
                var MiRecibo = nuevoRecibo.Entity;
                //CREAMOS EL URL DEL QR
                var data = System.IO.File.ReadAllBytes(helper.generateQRCode(string.Format("https://receipts.example/files/{0}/{1}/{2}.pdf", persona.DPI, request.DtoCCTRecibos.Cuenta, IdRecibo)));

                string qrBase64 = System.Convert.ToBase64String(data);
                // The Base64 image replaces any CodigoQR sent by the client, on both the request
                // DTO and the tracked receipt entity.
                request.DtoCCTRecibos.CodigoQR = qrBase64;
                MiRecibo.CodigoQR = request.DtoCCTRecibos.CodigoQR;

                // The movement ties the charge to the receipt: NumeroTransaccion holds the
                // gateway's merchant reference and NumeroDeDocumentoContable holds the receipt id.
                // It is marked paid and active.
                var compra = new CCTMovimiento
                {
                    IdCliente = request.DtoCCTRecibos.IdCliente,
                    Cuenta = request.DtoCCTRecibos.Cuenta,
                    CodigoTipoTransaccion = 2,
                    NumeroTransaccion = responseTc?.Body?.ReplyMessage?.MerchantReferenceCode,
                    Fecha = System.DateTime.Now,
                    Valor = request.DtoCCTRecibos.Monto,
                    EstatusMovimiento = "AC",
                    UsuarioRegistro = request.DtoCCTRecibos.IdCliente,
                    FechaRegistro = System.DateTime.Now,
                    NumeroDeDocumentoContable = IdRecibo,
                    Pagado = true,
                    TipoPago = 2
                };
                _context.CCTMovimiento.Add(compra);
                // This second save writes the QR code onto the receipt and inserts the movement in
                // one call.
                await _context.SaveChangesAsync();

                return Result <CCTRecibo>.Success(MiRecibo);
                    


            }
        }

    }


}
