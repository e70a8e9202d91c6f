/*
 * Builds a movement summary grouped by account type and by transaction description, with optional
 * filters for a date or date range, an account type and a movement type. The handler loads every
 * movement joined to its transaction type and every account row, and fieldValidator maps the
 * filled-in form fields to a case number. That case decides which filters the switch applies to
 * both lists. Movements are matched to accounts by the first two characters of the account code
 * and by transaction type, then totalled per description. Those totals are then attached to each
 * account description. One ResponseData carries the result and the covered date span, or a Failure
 * comes back when no account matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.Toolbox;
using AutoMapper;
using Domain;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System.Data.Common;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text.Json;
using System.Web;
using Application.SetQuery;

namespace Application.CCTMovimientos
{
    /// <summary>
    /// Flat output row for a single movement; the handler fills only the date, description, value,
    /// transaction type and operation code.
    /// </summary>
    public class Movimientos : ICloneable<Movimientos>
    {
        public int Id { get; set; }
        public string Fecha { get; set; }
        public string DPI { get; set; }
        public string Nombre { get; set; }
        public string CodigoOperacion { get; set; }
        public string Descripcion { get; set; }
        public string Cuenta { get; set; }
        public int CodigoTipoTransaccion { get; set; }
        public string NumeroTransaccion { get; set; }
        public decimal Valor { get; set; }
        public string EstatusMovimiento { get; set; }
        public string UsuarioRegistro { get; set; }
        public DateTime FechaRegistro { get; set; }
        public string UsuarioAnulo { get; set; }
        public DateTime? FechaAnulado { get; set; }
        public int NumeroDeDocumentoContable { get; set; }

        /// <summary>
        /// Field-by-field copy; the string and nullable members keep their values, so editing a
        /// field on the copy leaves the source unchanged.
        /// </summary>
        public Movimientos Clone()
        {
            return new Movimientos {
                Id = this.Id,
                Fecha = this.Fecha,
                DPI = this.DPI,
                Nombre = this.Nombre,
                CodigoOperacion = this.CodigoOperacion,
                Descripcion = this.Descripcion,
                Cuenta = this.Cuenta,
                CodigoTipoTransaccion = this.CodigoTipoTransaccion,
                NumeroTransaccion = this.NumeroTransaccion,
                Valor = this.Valor,
                EstatusMovimiento = this.EstatusMovimiento,
                UsuarioRegistro = this.UsuarioRegistro,
                FechaRegistro = this.FechaRegistro,
                UsuarioAnulo = this.UsuarioAnulo,
                FechaAnulado = this.FechaAnulado,
                NumeroDeDocumentoContable = this.NumeroDeDocumentoContable
            };
        }
    }

    /// <summary>
    /// Totals for a single transaction description, together with the movements that fall under it.
    /// </summary>
    public class DatosCuenta : ICloneable<DatosCuenta>
    {
        public string Tipo { get; set; }
        public decimal Total { get; set; }
        public decimal TotalCargos { get; set; }
        public decimal TotalAbonos { get; set; }
        public List<Movimientos> Movimientos { get; set; }
        /// <summary>
        /// Copies Tipo, Total and the same Movimientos list reference; TotalCargos and TotalAbonos
        /// are left at zero on the copy.
        /// </summary>
        public DatosCuenta Clone()
        {
            return new DatosCuenta {
                Tipo = this.Tipo,
                Total = this.Total,
                Movimientos = this.Movimientos
            };
        }
    }

    /// <summary>
    /// Top-level response: the date span that was covered plus one Res per matched account
    /// description.
    /// </summary>
    public class ResponseData
    {
        public string FechaInicial { get; set; }
        public string FechaFinal { get; set; }
        public List<Res> Cuentas { get; set; }

    }

    /// <summary>
    /// Summary for one account description; Transacciones holds every DatosCuenta whose Tipo
    /// contains that description.
    /// </summary>
    public class Res
    {
        public string Tipo { get; set; }
        public decimal Total { get; set; }
        public decimal TotalCargos { get; set; }
        public decimal TotalAbonos { get; set; }
        public List<DatosCuenta> Transacciones { get; set; }
    }

    public class ListByDateRange
    {
        public class Query : IRequest<Result<List<ResponseData>>>
        {
            public QueryListByDateRange _Form { get; set; }
        }
        public class Handler : IRequestHandler<Query, Result<List<ResponseData>>>
        {
            private readonly DataContext _context;
            public Handler(DataContext context)
            {
                _context = context;
            }

            /// <summary>
            /// Maps the combination of filled-in filters to a case number, with "" meaning absent.
            /// A null field is not equal to "", so it counts as filled in. The checks run in order
            /// and the first match wins, so the order decides the outcome when conditions overlap.
            /// </summary>
            public int fieldValidator(QueryListByDateRange Frm)
            {
                if ((Frm.FechaInicial != "") && (Frm.FechaFinal == "") && (Frm.TipoCuenta == "") && (Frm.TipoMovimiento == ""))
                    return 1;
                // FechaInicial is not checked here, so a form with both dates and no other filter
                // lands in case 2. With only FechaFinal set, filterDate keeps its default value,
                // and the range runs from the earliest possible date up to FechaFinal.
                if ((Frm.FechaFinal != "") && (Frm.TipoCuenta == "") && (Frm.TipoMovimiento == ""))
                    return 2;
                if ((Frm.FechaInicial == "") && (Frm.FechaFinal == "") && (Frm.TipoCuenta != "") && (Frm.TipoMovimiento == ""))
                    return 3;
                if ((Frm.FechaInicial == "") && (Frm.FechaFinal == "") && (Frm.TipoCuenta == "") && (Frm.TipoMovimiento != ""))
                    return 4;

                if ((Frm.FechaInicial != "") && (Frm.FechaFinal == "") && (Frm.TipoCuenta != "") && (Frm.TipoMovimiento == ""))
                    return 5;
                if ((Frm.FechaInicial != "") && (Frm.FechaFinal == "") && (Frm.TipoCuenta == "") && (Frm.TipoMovimiento != ""))
                    return 6;

                if ((Frm.FechaInicial != "") && (Frm.FechaFinal == "") && (Frm.TipoCuenta != "") && (Frm.TipoMovimiento != ""))
                    return 7;

                // Like case 2, cases 8, 9 and 10 accept FechaInicial either filled in or empty;
                // only FechaFinal plus the two type fields decide among them.
                if ((Frm.FechaFinal != "") && (Frm.TipoCuenta != "") && (Frm.TipoMovimiento == ""))
                    return 8;
                if ((Frm.FechaFinal != "") && (Frm.TipoCuenta == "") && (Frm.TipoMovimiento != ""))
                    return 9;

                if ((Frm.FechaFinal != "") && (Frm.TipoCuenta != "") && (Frm.TipoMovimiento != ""))
                    return 10;
                // Case 11 cannot overlap case 10, because it requires FechaFinal to be empty.
                if ((Frm.FechaInicial == "") && (Frm.FechaFinal == "") && (Frm.TipoCuenta != "") && (Frm.TipoMovimiento != ""))
                    return 11;
                // An all-empty form ends up here and the switch leaves both lists unfiltered. Case
                // 0 is also returned for FechaFinal alone together with... no, for any combination
                // the checks above do not cover.
                return 0;
            }

            public async Task<Result<List<ResponseData>>> Handle(Query request, CancellationToken cancellationToken)
            {
                int tmpTypeAccount = 0, code_account;
                decimal tmpTotal;
                // datos ends up with at most one entry. The join that follows loads every movement
                // for every client, with its transaction description and its operation sign, so
                // all filtering after it happens in memory.
                var datos = new List<ResponseData>();

                //Hallar Tipos de Movimientos
                var descMovimientos = await _context.CCTMovimiento
                .Join(_context.CCTTiposDeTransaccion,
                    movimientos => movimientos.CodigoTipoTransaccion,
                    transaccion => transaccion.CodigoTipoTransaccion,
                    (movimientos, transaccion) => new { movimientos, transaccion })
                .Select(h => new
                {
                    Id = h.movimientos.Id,
                    Fecha = h.movimientos.Fecha,
                    DPI = h.movimientos.DPI,
                    Nombre = h.movimientos.Nombre,
                    CodigoOperacion = h.movimientos.CodigoOperacion,
                    Descripcion = h.transaccion.Descripcion,
                    Cuenta = h.movimientos.Cuenta,
                    Hora = h.movimientos.Hora,
                    CodigoTipoTransaccion = h.movimientos.CodigoTipoTransaccion,
                    NumeroTransaccion = h.movimientos.NumeroTransaccion,
                    Valor = h.movimientos.Valor,
                    EstatusMovimiento = h.movimientos.EstatusMovimiento,
                    UsuarioRegistro = h.movimientos.UsuarioRegistro,
                    FechaRegistro = h.movimientos.FechaRegistro,
                    UsuarioAnulo = h.movimientos.UsuarioAnulo,
                    FechaAnulado = h.movimientos.FechaAnulado,
                    NumeroDeDocumentoContable = h.movimientos.NumeroDeDocumentoContable,
                    Operacion = h.transaccion.Operacion,
                })
                .ToListAsync();

                // Template with Id 0 that is cloned once per account description further down, so
                // each account starts with an empty Descripcion.
                Movimientos aux = new Movimientos {
                    Id = 0
                };

                // All account rows, ordered by account type; the filters below narrow this list
                // and the movement list separately.
                var descCuentas = await _context.CCTCuentas.OrderBy(x => x.TipoDeCuenta).ToListAsync();

                if (request._Form != null) {

                    // Both dates are parsed only when they are filled in; a date that is left
                    // empty stays at the default DateTime, and that default acts as the lower
                    // bound in the range cases.
                    int validator = fieldValidator(request._Form);
                    DateTime filterDate = new DateTime();
                    DateTime filterDate1 = new DateTime();

                    // The exact pattern day/month/year is required, so input that does not follow
                    // it makes ParseExact throw before any filter runs.
                    if (request._Form.FechaInicial != "") {
                        filterDate = DateTime.ParseExact(request._Form.FechaInicial, "dd/MM/yyyy",null);
                    }
                    if (request._Form.FechaFinal != "") {
                        filterDate1 = DateTime.ParseExact(request._Form.FechaFinal, "dd/MM/yyyy",null);
                    }                
                    switch (validator)
                    {
                        case 1: //Si existe FechaInicial Y NO existe FechaFinal, NO existe TipoCuenta, NO existe TipoMovimiento
                            // Equality is tested against the parsed date at midnight, so only rows
                            // whose Fecha holds exactly that value are kept.
                            descMovimientos = descMovimientos.Where(x => x.Fecha == filterDate).ToList();
                            descCuentas = descCuentas.Where(x => x.Fecha == filterDate).ToList();
                            break;
                        case 2: //Si existe o NO FechaInicial Y SI existe FechaFinal, NO existe TipoCuenta, NO existe TipoMovimiento
                            // Both bounds are inclusive; for 01/03/2024 to 31/03/2024, a Fecha of
                            // 31/03/2024 at midnight is kept.
                            descMovimientos = descMovimientos.Where(x => x.Fecha >= filterDate && x.Fecha <= filterDate1).ToList();
                            descCuentas = descCuentas.Where(x => x.Fecha >= filterDate && x.Fecha <= filterDate1).ToList();
                            break;
                        case 3: //Si NO existe FechaInicial Y NO existe FechaFinal, SI existe TipoCuenta, NO existe TipoMovimiento
                            // The account type is looked up by its description; when nothing
                            // matches, the code falls back to 0 and the Descripcion comparison
                            // below matches only accounts with a null Descripcion.
                            List<Domain.CCTTiposDeCuenta> type_account = await _context.CCTTiposDeCuenta.Where(x => x.Descripcion == request._Form.TipoCuenta).Distinct().ToListAsync();
                            tmpTypeAccount = type_account.FirstOrDefault()?.CodigoTipoCuenta ?? 0;
                            descCuentas = descCuentas.Where(x => x.Descripcion == type_account.FirstOrDefault()?.Descripcion).ToList();
                            break;
                        case 4: //Si NO existe FechaInicial Y NO existe FechaFinal, NO existe TipoCuenta, SI existe TipoMovimiento
                            // Limits the transaction types to codes that some account row actually
                            // uses, so a movement type that no account carries finds no match.
                            List<int> ids = await _context.CCTCuentas.Select(x => x.TipoTransaccion).Distinct().ToListAsync();
                            List<Domain.CCTTiposDeTransaccion> type_number = await _context.CCTTiposDeTransaccion.Where(x => x.Descripcion == request._Form.TipoMovimiento && ids.Contains(x.CodigoTipoTransaccion)).ToListAsync();
                            descMovimientos = descMovimientos.Where(x => x.Descripcion == request._Form.TipoMovimiento).ToList();
                            // When type_number is empty, the comparison is between an int and a
                            // null int?, which is always false; no account row then remains and
                            // the handler ends in Failure.
                            descCuentas = descCuentas.Where(x => x.TipoTransaccion == type_number.FirstOrDefault()?.CodigoTipoTransaccion).ToList();
                            break;
                        case 5: //Si existe FechaInicial Y NO existe FechaFinal, SI existe TipoCuenta, NO existe TipoMovimiento
                            List<Domain.CCTTiposDeCuenta> type_account1 = await _context.CCTTiposDeCuenta.Where(x => x.Descripcion == request._Form.TipoCuenta).Distinct().ToListAsync();
                            tmpTypeAccount = type_account1.FirstOrDefault()?.CodigoTipoCuenta ?? 0;
                            descMovimientos = descMovimientos.Where(x => x.Fecha == filterDate).ToList();
                            descCuentas = descCuentas.Where(x => x.Fecha == filterDate ).ToList();
                            descCuentas = descCuentas.Where(x => x.Descripcion == type_account1.FirstOrDefault()?.Descripcion).ToList();
                            break;
                        case 6: //Si existe FechaInicial Y NO existe FechaFinal, NO existe TipoCuenta, SI existe TipoMovimiento
                            List<int> ids1 = await _context.CCTCuentas.Select(x => x.TipoTransaccion).Distinct().ToListAsync();
                            List<Domain.CCTTiposDeTransaccion> type_number1 = await _context.CCTTiposDeTransaccion.Where(x => x.Descripcion == request._Form.TipoMovimiento && ids1.Contains(x.CodigoTipoTransaccion)).ToListAsync();
                            // Movements are filtered on the transaction description as written in
                            // the form, while accounts are filtered on the matching type code;
                            // both must agree for anything to pair up later.
                            descMovimientos = descMovimientos.Where(x => x.Fecha == filterDate && x.Descripcion == request._Form.TipoMovimiento).ToList();
                            descCuentas = descCuentas.Where(x => x.Fecha == filterDate && x.TipoTransaccion == type_number1.FirstOrDefault()?.CodigoTipoTransaccion).ToList();
                            break;
                        case 7: //Si existe FechaInicial Y NO existe FechaFinal, SI existe TipoCuenta, SI existe TipoMovimiento
                            List<Domain.CCTTiposDeCuenta> type_account2 = await _context.CCTTiposDeCuenta.Where(x => x.Descripcion == request._Form.TipoCuenta).Distinct().ToListAsync();
                            tmpTypeAccount = type_account2.FirstOrDefault()?.CodigoTipoCuenta ?? 0;
                            List<int> ids2 = await _context.CCTCuentas.Select(x => x.TipoTransaccion).Distinct().ToListAsync();
                            List<Domain.CCTTiposDeTransaccion> type_number2 = await _context.CCTTiposDeTransaccion.Where(x => x.Descripcion == request._Form.TipoMovimiento && ids2.Contains(x.CodigoTipoTransaccion)).ToListAsync();
                            descMovimientos = descMovimientos.Where(x => x.Fecha == filterDate && x.Descripcion == request._Form.TipoMovimiento).ToList();
                            // Here accounts must match on date, transaction type and account
                            // description all together.
                            descCuentas = descCuentas.Where(x => x.Fecha == filterDate && x.TipoTransaccion == type_number2.FirstOrDefault()?.CodigoTipoTransaccion && x.Descripcion == type_account2.FirstOrDefault()?.Descripcion ).ToList();
                            break;
                        case 8: //Si existe o NO FechaInicial Y SI existe FechaFinal, SI existe TipoCuenta, NO existe TipoMovimiento
                            List<Domain.CCTTiposDeCuenta> type_account3 = await _context.CCTTiposDeCuenta.Where(x => x.Descripcion == request._Form.TipoCuenta).Distinct().ToListAsync();
                            tmpTypeAccount = type_account3.FirstOrDefault()?.CodigoTipoCuenta ?? 0;
                            // Cases 8 to 10 reuse the inclusive range of case 2, so an empty
                            // FechaInicial again means no lower bound.
                            descMovimientos = descMovimientos.Where(x => x.Fecha >= filterDate && x.Fecha <= filterDate1).ToList();
                            descCuentas = descCuentas.Where(x => x.Fecha >= filterDate && x.Fecha <= filterDate1).ToList();
                            descCuentas = descCuentas.Where(x => x.Descripcion == type_account3.FirstOrDefault()?.Descripcion).ToList();
                            break;
                        case 9: //Si existe o NO FechaInicial Y SI existe FechaFinal, NO existe TipoCuenta, SI existe TipoMovimiento
                            List<int> ids3 = await _context.CCTCuentas.Select(x => x.TipoTransaccion).Distinct().ToListAsync();
                            List<Domain.CCTTiposDeTransaccion> type_number3 = await _context.CCTTiposDeTransaccion.Where(x => x.Descripcion == request._Form.TipoMovimiento && ids3.Contains(x.CodigoTipoTransaccion)).ToListAsync();
                            descMovimientos = descMovimientos.Where(x => x.Fecha >= filterDate && x.Fecha <= filterDate1 && x.Descripcion == request._Form.TipoMovimiento).ToList();
                            descCuentas = descCuentas.Where(x => x.Fecha >= filterDate && x.Fecha <= filterDate1 && x.TipoTransaccion == type_number3.FirstOrDefault()?.CodigoTipoTransaccion).ToList();
                            break;
                        case 10: //Si existe o NO FechaInicial Y SI existe FechaFinal, SI existe TipoCuenta, SI existe TipoMovimiento
                            List<Domain.CCTTiposDeCuenta> type_account4 = await _context.CCTTiposDeCuenta.Where(x => x.Descripcion == request._Form.TipoCuenta).Distinct().ToListAsync();
                            tmpTypeAccount = type_account4.FirstOrDefault()?.CodigoTipoCuenta ?? 0;
                            List<int> ids4 = await _context.CCTCuentas.Select(x => x.TipoTransaccion).Distinct().ToListAsync();
                            List<Domain.CCTTiposDeTransaccion> type_number4 = await _context.CCTTiposDeTransaccion.Where(x => x.Descripcion == request._Form.TipoMovimiento
                                                                               && ids4.Contains(x.CodigoTipoTransaccion)).ToListAsync();
                            descMovimientos = descMovimientos.Where(x => x.Fecha >= filterDate && x.Fecha <= filterDate1 && x.Descripcion == request._Form.TipoMovimiento).ToList();
                            descCuentas = descCuentas.Where(x => x.Fecha >= filterDate && x.Fecha <= filterDate1 && x.TipoTransaccion == type_number4.FirstOrDefault()?.CodigoTipoTransaccion
                                                                 && x.Descripcion == type_account4.FirstOrDefault()?.Descripcion).ToList();
                            break;
                        case 11: //Si NO existe FechaInicial Y NO existe FechaFinal, SI existe TipoCuenta, SI existe TipoMovimiento.
                            List<Domain.CCTTiposDeCuenta> type_account5 = await _context.CCTTiposDeCuenta.Where(x => x.Descripcion == request._Form.TipoCuenta).Distinct().ToListAsync();
                            tmpTypeAccount = type_account5.FirstOrDefault()?.CodigoTipoCuenta ?? 0;
                            List<int> ids5 = await _context.CCTCuentas.Select(x => x.TipoTransaccion).Distinct().ToListAsync();
                            List<Domain.CCTTiposDeTransaccion> type_number5 = await _context.CCTTiposDeTransaccion.Where(x => x.Descripcion == request._Form.TipoMovimiento
                                                                               && ids5.Contains(x.CodigoTipoTransaccion)).ToListAsync();
                            descMovimientos = descMovimientos.Where(x => x.Descripcion == request._Form.TipoMovimiento).ToList();
                            descCuentas = descCuentas.Where(x => x.TipoTransaccion == type_number5.FirstOrDefault()?.CodigoTipoTransaccion
                                                                 && x.Descripcion == type_account5.FirstOrDefault()?.Descripcion).ToList();
                            break;
                        default:
                            break;
                    }
                }
                List<Movimientos> tmpMov = new List<Movimientos>();
                List<DatosCuenta> TransaccionCuenta = new List<DatosCuenta>();
                ToolBoxHelper Tool = new ToolBoxHelper();
                // Accounts are reduced to distinct pairs of code prefix and transaction type.
                // Because both parts of a pair come from the movement itself, a movement matches
                // at most one pair and is added to tmpMov no more than once. A code shorter than
                // two characters makes Substring throw.
                foreach (var AccountCuenta in descCuentas.DistinctBy(x => (x.CodigoCuenta.Substring(0,2), x.TipoTransaccion))) {
                    foreach (var item in descMovimientos) {
                        if ( item.Cuenta.Substring(0,2) == AccountCuenta.CodigoCuenta.Substring(0,2) && AccountCuenta.TipoTransaccion == item.CodigoTipoTransaccion)
                        {
                            // The date is stored as day/month/year text and the description is run
                            // through TitleCase; later code compares against these formatted
                            // values, for example the literal "Saldo Anterior".
                            tmpMov.Add(
                                new Movimientos {
                                    Fecha = string.Format("{0:dd/MM/yyyy}", item.Fecha),
                                    Descripcion = Tool.TitleCase(item.Descripcion),
                                    Valor = item.Valor,
                                    CodigoTipoTransaccion = item.CodigoTipoTransaccion,
                                    CodigoOperacion = item.CodigoOperacion
                                }
                            );
                            tmpTotal = item.Valor;
                        }
                    }
                }

                // DistinctBy keeps the first movement seen for each description, so v1 supplies
                // the transaction type and the operation code that stand for the whole group.
                foreach( var v1 in tmpMov.DistinctBy(x => x.Descripcion)) {
                    List<decimal> totalValue = new List<decimal>();
                    List<string> Descripcion = new List<string>();
                    decimal tmpTotal1 = 0;
                    tmpTotal = 0;
                    // One pass over tmpMov serves two purposes: summing the values in v1's
                    // description group, and remembering the value of the last type 1 movement
                    // anywhere in tmpMov, whatever its description.
                    foreach (var v2 in tmpMov) {
                        if (String.Equals(v1.Descripcion, v2.Descripcion) == true) {
                            totalValue.Add(v2.Valor);
                            Descripcion.Add(v2.Descripcion);
                            tmpTotal = tmpTotal + v2.Valor;
                        }
                        if (v2.CodigoTipoTransaccion == 1) {
                            tmpTotal1 = v2.Valor;
                        }
                    }
                    
                    // Total is the group sum times the sign of v1's transaction type, plus the
                    // last type 1 value unless the group is "Saldo Anterior". For example, values
                    // 100 and 50 with Operacion "-1" and a type 1 value of 500 give -150 + 500 =
                    // 350. Because every tmpMov entry came from descMovimientos, First always
                    // finds a row. When v1's operation code is "C", only movements coded "C" are
                    // listed.
                    TransaccionCuenta.Add( 
                        new DatosCuenta {
                            Tipo = v1.Descripcion,
                            Total = totalValue.Sum()* Convert.ToInt16(descMovimientos.First(x => x.CodigoTipoTransaccion == v1.CodigoTipoTransaccion).Operacion) + (String.Equals(v1.Descripcion,"Saldo Anterior") ? 0: tmpTotal1),
                            TotalCargos = totalValue.Sum(),
                            Movimientos = v1.CodigoOperacion == "C" ? (tmpMov.Where(x => x.Descripcion == v1.Descripcion).Where(x => x.CodigoOperacion == "C")).ToList() : (tmpMov.Where(x => x.Descripcion == v1.Descripcion).ToList())
                        }
                    );
                }


                List<Res> cuentas = new List<Res>();


                // Each account description produces at most one Res, because the inner loop stops
                // at its first match.
                foreach (var a in descCuentas.DistinctBy(x => x.Descripcion))
                {
                    // A fresh clone per account keeps a description matched for an earlier account
                    // from carrying over into this one.
                    Movimientos c = aux.Clone();
                    foreach (var b in TransaccionCuenta)
                    {
                        // Once a transaction group's Tipo equals this account's TipoCuenta,
                        // c.Descripcion keeps that value for the remaining iterations.
                        if (a.TipoCuenta == b.Tipo)
                        {
                            c.Descripcion = b.Tipo;
                        }

                        if (a.Descripcion == c.Descripcion)
                        {
                            var filter = c.Descripcion;
                            // Contains performs a substring match, so a group whose Tipo merely
                            // includes the account description is also gathered under it.
                            var filteredTransactions = TransaccionCuenta.Where( x => x.Tipo.Contains(filter) ).ToList();
                            // Total is taken from the account row itself, TotalCargos adds up the
                            // signed group totals, and TotalAbonos adds up the plain group sums.
                            cuentas.Add(
                                new Res {
                                    Tipo = a.Descripcion,
                                    Total = a.Valor,
                                    TotalCargos = filteredTransactions.Sum(x => x.Total),
                                    TotalAbonos = filteredTransactions.Sum(x => x.TotalCargos),
                                    Transacciones = filteredTransactions
                                }
                            );
                            break;
                        }
                    }
                }
                // A non-empty cuentas list means at least one movement was matched, so
                // descMovimientos is not empty and Min and Max have values. An empty form date is
                // replaced by the earliest or latest movement date.
                if (cuentas.Count>0) {
                    datos.Add(
                        new ResponseData
                        {   
                            FechaInicial = (request._Form?.FechaInicial ?? "") != "" ? string.Format("{0:dd/MM/yyyy}", DateTime.ParseExact(request._Form.FechaInicial, "dd/MM/yyyy",null)) : string.Format("{0:dd/MM/yyyy}", descMovimientos.Min(x => x.Fecha)),
                            FechaFinal = (request._Form?.FechaFinal ?? "") != "" ? string.Format("{0:dd/MM/yyyy}", DateTime.ParseExact(request._Form.FechaFinal, "dd/MM/yyyy",null)) : string.Format("{0:dd/MM/yyyy}", descMovimientos.Max(x => x.Fecha)),
                            Cuentas = cuentas
                        }
                    );
                    return Result<List<ResponseData>>.Success(datos);
                } else { 
                    // This is reached when no account description was paired with a transaction
                    // group, and also when the filters removed every row.
                    return Result <List<ResponseData>>.Failure("No se encontraron movimientos relacionados con el filtro.");
                }  
            }
        }
    }
}
