/*
 * Builds a payment report of current-account movements for an optional date range and free-text
 * search. Handle parses the two form dates, and when either is blank it falls back to the earliest
 * or latest movement date. It then loads every movement joined with its person and account into
 * memory, filters by range and by search text, and copies the remaining rows into the result. A
 * date string that fails validation ends the request with a Failure before any query runs.
 */
using Application.Core;
using Application.Toolbox;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application.CuentaCorriente.CCTMovimiento
{
    /// <summary>
    /// One report row: the movement date, accounting document number, transaction number, the
    /// person's full name, NIT and DPI, the account code and the movement amount.
    /// </summary>
    public class MovimientoResultado
    {
        public DateTime FechadePago { get; set; }
        public int Recibo { get; set; }
        public string NumeroBoleta { get; set; }
        public string Nombre { get; set; }
        public string NIT { get; set; }
        public string CodigoCurso { get; set; }
        public decimal MontoPagado { get; set; }
        public string DPI { get; set; }
    }

    public class ReportByString
    {
        public class Query : IRequest<Result<List<MovimientoResultado>>>
        {
            /// <summary>
            /// Holds FechaInicial, FechaFinal and Cadena; Handle calls Trim on each, so each must
            /// be non-null, and a blank value turns that filter off.
            /// </summary>
            public QueryDataResultado _Form { get; set; }
        }

        public class Handler : IRequestHandler<Query, Result<List<MovimientoResultado>>>
        {
            private readonly DataContext _context;
            /// <summary>
            /// Console logging switch; nothing in this handler changes it, so every bitacora call
            /// prints.
            /// </summary>
            bool bitacoraActiva = true;

            private void bitacora(string mensaje)
            {
                if (bitacoraActiva == true)
                {
                    System.Console.WriteLine("\n\n " + mensaje);
                }
            }

            /// <summary>
            /// Trims, lowercases and folds á é í ó ú ü to plain vowels, e.g. " José " becomes
            /// "jose", so the name search ignores accents and case; other letters such as ñ are
            /// kept.
            /// </summary>
            private string Limpiatilde(string texto)
            {
                return texto.Trim().ToLower()
                .Replace("á", "a")
                .Replace("é", "e")
                .Replace("í", "i")
                .Replace("ó", "o")
                .Replace("ú", "u")
                .Replace("ü", "u")
                .Replace("Á", "a")
                .Replace("É", "e")
                .Replace("Í", "i")
                .Replace("Ó", "o")
                .Replace("Ú", "u")
                .Replace("Ü", "u");
            }

            public Handler(DataContext context)
            {
                _context = context;
            }

            public async Task<Result<List<MovimientoResultado>>> Handle(Query request, CancellationToken cancellationToken)
            {
                bitacora("Entramos al metodo Handle, fecha inicial: " + request._Form.FechaInicial
                + ", fecha final: " + request._Form.FechaFinal + ", Cadena: " + request._Form.Cadena);

                ToolBoxHelper _helpers = new ToolBoxHelper();
                List<MovimientoResultado> data = new List<MovimientoResultado>();
                List<MovimientoResultado> registros = new List<MovimientoResultado>();
                bool muestradoFechaInicio = false, muestradoFechaFinal = false, filtradoCadena = false;
                DateTime nuevaFechaInicial = new DateTime(), nuevaFechaFinal = new DateTime();

                // A blank start date skips validation; a non-blank one must pass validDate before
                // Convert.ToDateTime parses it.
                if (!request._Form.FechaInicial.Trim().Equals(""))
                {
                    if (_helpers.validDate(request._Form.FechaInicial) == false)
                    {
                        return Result<List<MovimientoResultado>>.Failure("Formato de fecha de inicio incorrecto");
                    }

                    nuevaFechaInicial = Convert.ToDateTime(request._Form.FechaInicial);
                    muestradoFechaInicio = true;
                }


                if (!request._Form.FechaFinal.Trim().Equals(""))
                {
                    if (_helpers.validDate(request._Form.FechaFinal) == false)
                    {
                        return Result<List<MovimientoResultado>>.Failure("Formato de fecha final incorrecto");
                    }

                    nuevaFechaFinal = Convert.ToDateTime(request._Form.FechaFinal);
                    muestradoFechaFinal = true;
                }

                if (!muestradoFechaInicio)
                {
                    // With no start date, the earliest movement date is used; an empty table
                    // leaves the default date.
                    nuevaFechaInicial = _context.CCTMovimiento.Min(x => (DateTime?)x.Fecha) ?? nuevaFechaInicial;
                    bitacora("Establecio fecha minima de BD: " + nuevaFechaInicial.ToString());
                    muestradoFechaInicio = true;
                }

                if (!muestradoFechaFinal)
                {
                    // Same fallback for the end date, using the latest movement date.
                    nuevaFechaFinal = _context.CCTMovimiento.Max(x => (DateTime?)x.Fecha) ?? nuevaFechaFinal;
                    bitacora("Estableci fecha maxima de BD: " + nuevaFechaFinal.ToString());
                    muestradoFechaFinal = true;
                }

                if (muestradoFechaInicio)
                {
                    // Adding zero leaves nuevaFechaInicial unchanged, so a start date that carries
                    // a time of day keeps it as the lower bound.
                    nuevaFechaInicial = nuevaFechaInicial.AddHours(0).AddMinutes(0).AddSeconds(0);
                    bitacora("Puse fecha 00:00:00: " + nuevaFechaInicial.ToString());
                }

                if (muestradoFechaFinal)
                {
                    // A date at midnight, such as a form date with no time, becomes 23:59:59 that
                    // same day; a fallback maximum that already carries a time of 10:00 moves to
                    // 09:59:59 on the next day.
                    nuevaFechaFinal = nuevaFechaFinal.AddHours(23).AddMinutes(59).AddSeconds(59);
                    bitacora("Puse fecha 23:59:59: " + nuevaFechaFinal.ToString());
                }

                if (!request._Form.Cadena.Trim().Equals(""))
                {
                    filtradoCadena = true;
                }


                // Inner joins: a movement with no person whose AppUserId equals its IdCliente, or
                // no account matching both IdCliente and Cuenta, is left out. The query has no
                // Where, so every joined row is loaded before the range and text filters run in
                // memory.
                data = await _context.CCTMovimiento.Join(_context.SGPersona, movimientos => movimientos.IdCliente,
                user => user.AppUserId,
                (movimientos, user) => new
                {
                    movimientos,
                    user
                })
                .Join(_context.CCTCuenta, h => new { h.movimientos.IdCliente, h.movimientos.Cuenta },
                    cuenta => new { cuenta.IdCliente, cuenta.Cuenta },
                    (h, cuenta) => new MovimientoResultado
                    {
                        FechadePago = h.movimientos.Fecha,
                        Recibo = h.movimientos.NumeroDeDocumentoContable,
                        NumeroBoleta = h.movimientos.NumeroTransaccion,
                        Nombre = h.user.Nombres + " " + h.user.Apellidos,
                        NIT = h.user.NIT,
                        CodigoCurso = cuenta.Cuenta,
                        MontoPagado = h.movimientos.Valor,
                        DPI = h.user.DPI
                    })
                .ToListAsync();

                bitacora("Ejecutamos consulta");

                // Both flags are always true by this point, so this inclusive range filter always
                // runs.
                if (muestradoFechaInicio && muestradoFechaFinal)
                {
                    data = data.Where(x => x.FechadePago >= nuevaFechaInicial && x.FechadePago <= nuevaFechaFinal).ToList();
                }

                if (filtradoCadena)
                {
                    bitacora("Filtre por cadena");
                    // Keeps a row if any field contains the search text; only Nombre goes through
                    // Limpiatilde, while the others are case-sensitive and use the untrimmed
                    // Cadena. Recibo and MontoPagado are matched on their ToString text, so a
                    // search of "50" matches an amount of 150.00.
                    data = data.Where(x =>
                    x.Recibo.ToString().Contains(request._Form.Cadena)
                    || (x.NumeroBoleta != null && x.NumeroBoleta.Contains(request._Form.Cadena))
                    || (x.Nombre != null && Limpiatilde(x.Nombre).Contains(Limpiatilde(request._Form.Cadena)))
                    || (x.NIT != null && x.NIT.Contains(request._Form.Cadena))
                    || x.CodigoCurso.ToString().Contains(request._Form.Cadena)
                    || x.MontoPagado.ToString().Contains(request._Form.Cadena)
                    || (x.DPI != null && x.DPI.Contains(request._Form.Cadena))
                    ).ToList();
                }

                bitacora("numero de registro " + data.Count().ToString());

                // Copies each filtered row into a new object in registros, which is what gets
                // returned; if no row survives the filters, Success carries an empty list.
                foreach (MovimientoResultado y in data)
                {
                    bitacora("procesando Registro " + y.NumeroBoleta);

                    registros.Add(new MovimientoResultado
                    {
                        FechadePago = y.FechadePago,
                        Recibo = y.Recibo,
                        NumeroBoleta = y.NumeroBoleta,
                        Nombre = y.Nombre,
                        NIT = y.NIT,
                        CodigoCurso = y.CodigoCurso,
                        MontoPagado = y.MontoPagado,
                        DPI = y.DPI
                    });
                }

                bitacora("listo para devolver datos. ");

                return Result<List<MovimientoResultado>>.Success(registros);
            }
        }
    }
}
