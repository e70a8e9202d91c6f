using Application.Core;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CCTCuentas
{
    public partial class ReportBalance
    {
        public partial class Handler
        {
            /// <summary>
            /// Each account's current balance, grouped by account type: a "C" type counts as
            /// credit, any other as debit. ValorBusqueda, when given, keeps the accounts whose DPI,
            /// name, account or description contains it.
            /// </summary>
            public async Task<Result<List<ResponseBalance>>> Handle(Query request, CancellationToken cancellationToken)
            {
                // Inner join drops accounts whose type code has no CCTTiposDeCuenta row; the left
                // join keeps accounts without an SGPersona, with null DPI.
                var cuentas = await (from cuenta in _context.CCTCuenta
                                     join tipo in _context.CCTTiposDeCuenta on cuenta.CodigoTipoCuenta equals tipo.CodigoTipoCuenta
                                     join persona in _context.SGPersona on cuenta.IdCliente equals persona.AppUserId into personas
                                     from persona in personas.DefaultIfEmpty()
                                     orderby tipo.CodigoTipoCuenta, cuenta.Cuenta
                                     select new
                                     {
                                         TipoDeCuenta = tipo.Descripcion,
                                         tipo.CreditoDebito,
                                         DPI = persona.DPI,
                                         Nombre = persona.Nombres + " " + persona.Apellidos,
                                         cuenta.Cuenta,
                                         cuenta.Descripcion,
                                         cuenta.SaldoActual
                                     }).ToListAsync(cancellationToken);

                // All accounts are loaded first, and the search then filters in memory.
                if (!string.IsNullOrWhiteSpace(request.ValorBusqueda))
                {
                    // Case-insensitive and trimmed: "  juan " matches "JUAN PEREZ"; a null field
                    // never matches.
                    var valor = request.ValorBusqueda.Trim().ToLower();
                    cuentas = cuentas.Where(x => new[] { x.DPI, x.Nombre, x.Cuenta, x.Descripcion }
                        .Any(campo => campo != null && campo.ToLower().Contains(valor))).ToList();
                }

                // Groups by type description, so two types sharing a Descripcion merge; groups
                // keep the order of first appearance, which is type code order.
                var balancesByType = cuentas.GroupBy(x => x.TipoDeCuenta).Select(grupo =>
                {
                    var detalle = grupo.Select(x => new BalanceDetalle
                    {
                        DPI = x.DPI,
                        Nombre = x.Nombre?.Trim(),
                        Debito = x.CreditoDebito == "C" ? 0 : x.SaldoActual,
                        Credito = x.CreditoDebito == "C" ? x.SaldoActual : 0,
                        Descripcion = x.Descripcion
                    }).ToList();
                    return new BalanceByType
                    {
                        TipoDeCuenta = grupo.Key,
                        TotalDebito = detalle.Sum(x => x.Debito),
                        TotalCredito = detalle.Sum(x => x.Credito),
                        balanceDetalle = detalle
                    };
                }).ToList();

                // One timestamp, so Fecha and Hora agree; this is local server time.
                var now = DateTime.Now;
                // Always one element; with no accounts the totals are 0 and BalancesByType is
                // empty.
                return Result<List<ResponseBalance>>.Success(new List<ResponseBalance>
                {
                    new ResponseBalance
                    {
                        Fecha = now.ToString("dd/MM/yyyy"),
                        Hora = now.ToString("HH:mm:ss"),
                        NumeroDeRegistros = cuentas.Count,
                        SaldoTotalDebito = balancesByType.Sum(x => x.TotalDebito),
                        SaldoTotalCredito = balancesByType.Sum(x => x.TotalCredito),
                        BalancesByType = balancesByType
                    }
                });
            }
        }
    }
}
