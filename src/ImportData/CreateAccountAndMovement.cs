/*
 * Imports client accounts and their movements from an uploaded Excel workbook. It checks the
 * session user, the file and a 9-column header, then makes three passes over the data rows of the
 * first sheet. Pass one creates accounts from rows whose transaction type code is 1. Pass two
 * inserts any movement whose transaction number is not yet stored. Pass three applies unpaid
 * movements of other types to account balances and marks them paid. The first two passes save row
 * by row, because later rows and passes query for what earlier ones stored; pass three is saved
 * once at the end.
 */
using System;
using System.Data;
using System.Linq;
using Persistence;
using System.Text;
using Domain;
using System.IO;
using System.Threading;
using MediatR;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using ExcelDataReader;
using Application.Core;
using Application.Interfaces;
using Application.Services;
using System.Collections.Generic;
using Application.SetQuery;
using Application.Operaciones;

namespace Application.ImportData
{
    /// <summary>
    /// MediatR request and handler pair; the handler returns per-row notices plus one summary line.
    /// </summary>
    public class CreateAccountAndMovement
    {

        public class Response
        {
            public string Information { get; set; }
        }

        public class Command : IRequest<Result<List<Response>>>
        {
            public IFormFile File { get; set; }
        }

        public class Handler : IRequestHandler<Command, Result<List<Response>>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            private readonly UserManager<AppUser> _userManager;
            private readonly TokenService _tokenService;
            public Handler(DataContext context, IUserAccessor userAccessor, TokenService tokenService, UserManager<AppUser> userManager)
            {
                this._userAccessor = userAccessor;
                this._context = context;
                this._tokenService = tokenService;
                this._userManager = userManager;
            }

            public async Task<Result<List<Response>>> Handle(Command request, CancellationToken cancellationToken)
            {
                //Excel 
                string userName;
                IExcelDataReader excelReader = null;
                System.Data.DataSet excelRecords = new System.Data.DataSet();
                // Has 42 slots, but only the first 9 are filled here, and only those 9 are
                // compared on the header check.
                string[] firstRow = new string[42];
                // Up to 10 sheets are copied, but only sheet 0 is read.
                DataTable[] excelSheets = new System.Data.DataTable[10];


                //Logic
                DateTime now = DateTime.Now;
                List<Response> response = new List<Response>();
                string helper = "null";
                string cuenta = "";
                // Operation code of the current row's transaction type, reassigned on each row of
                // pass three.
                int c = 0;
                SetQuerys setQ = new SetQuerys(this._context);
                SetOperaciones operaciones = new SetOperaciones(this._context,_userAccessor);

                // Indice de excel 
                int row = 1;
                int loadedAccounts = 0;
                int loadedMovements = 0;


                // The session user; its Id is stamped as UsuarioRegistro on every inserted
                // movement.
                var user = await _context.Users
                   .FirstOrDefaultAsync(x => x.UserName == _userAccessor.GetUsername());

                if (user == null)
                {
                    return Result<List<Response>>.Failure("Debe tener una sesion activa para realizar esta accion");

                }


                //Excel config
                string[] comparingFirstRow = new string[] { "USERNAME", "CUENTA", "CODIGOTIPOCUENTA", "CODIGOTIPOTRANSACCION",
                    "NUMEROTRANSACCION", "FECHA", "VALOR", "ESTATUSMOVIMIENTO", "63A"};

                if (request.File == null || request.File.Length < 1)
                {
                    return Result<List<Response>>.Failure("Debe de subir un archivo (en formato excel)");

                }

                // EndsWith is case-sensitive here, so a name ending in ".XLSX" is rejected.
                if (!(request.File.FileName.EndsWith(".xls") || request.File.FileName.EndsWith(".xlsx")))
                {
                    return Result<List<Response>>.Failure("Formato de archivo incorrecto (Debe de ser un formato excel)");

                }

                string folderDir = AppDomain.CurrentDomain.BaseDirectory;
                // Path.GetFileName drops any directory part of the client's file name;
                // FileMode.Create below overwrites a file with the same name in the base
                // directory.
                string absolutePath = Path.Combine(folderDir, Path.GetFileName(request.File.FileName));

                //Copy file to folder accessable
                using (var fileStream = new FileStream(absolutePath, FileMode.Create))
                {
                    await request.File.CopyToAsync(fileStream);
                }


                //Set up excel temporal file 
                FileStream excelFile = new FileStream(absolutePath, FileMode.Open, FileAccess.Read);
                // ExcelDataReader needs the code-page encodings registered to read legacy .xls
                // files on .NET Core.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                // The extension check above guarantees that one of these two branches sets
                // excelReader.
                if (request.File.FileName.EndsWith(".xls"))
                {
                    excelReader = ExcelReaderFactory.CreateBinaryReader(excelFile);
                }

                if (request.File.FileName.EndsWith(".xlsx"))
                {
                    excelReader = ExcelReaderFactory.CreateOpenXmlReader(excelFile);
                }

                //Save excel content inside a system variable
                excelRecords = excelReader.AsDataSet();
                excelReader.Close();

                //copy excel pages to arrays
                for (int i = 0; i < excelRecords.Tables.Count && i < excelSheets.Length; i++)
                {
                    excelSheets[i] = excelRecords.Tables[i];
                }

                //Excel Comparing columns
                if (excelSheets[0].Columns.Count < 9 || excelSheets[0].Columns.Count > 9)
                {
                    //delete excel file if has problem with columns
                    File.Delete(absolutePath);
                    return Result<List<Response>>.Failure("Estructura del archivo incorrecta");

                }

                //Comparing excel columns

                for (int i = 0; i < excelSheets[0].Columns.Count; i++)
                {
                    // Upper-casing makes the header match case-insensitive.
                    firstRow[i] = Convert.ToString(excelSheets[0].Rows[0][i]).ToUpper();
                };

                if (!firstRow.Take(comparingFirstRow.Length).SequenceEqual(comparingFirstRow))
                {
                    File.Delete(absolutePath);
                    return Result<List<Response>>.Failure("Estructura del encabezado incorrecta");

                }

                // Pass one creates accounts. A row qualifies only if its user exists, its type
                // code (column 3) is 1, and that client has no account with this number yet.
                for (int indexRow = 1; indexRow < excelSheets[0].Rows.Count; indexRow++)
                {

                    cuenta = Convert.ToString(excelSheets[0].Rows[indexRow][1]);
                    userName = Convert.ToString(excelSheets[0].Rows[indexRow][0]);
                    AppUser helperUser = _context.User.Where(x => x.UserName == userName).FirstOrDefault();
                    helper = helperUser != null ? helperUser.Id : "";
                    // True when this client has no account with this number; with an unknown user,
                    // helper is "" and helperUser is null, so the row is skipped.
                    bool currentAccounts = _context.CCTCuenta.Where(x => x.IdCliente == helper).Where(x => x.Cuenta == cuenta).FirstOrDefault() == null;

                    if (currentAccounts && helperUser != null && (Convert.ToInt32(excelSheets[0].Rows[indexRow][3]) == 1))
                    {

                        // Both balances start from VALOR (column 6); for example, VALOR 500 opens
                        // the account with SaldoInicial and SaldoActual at 500.
                        CCTCuenta Cuentas = new CCTCuenta
                        {
                            IdCliente = helperUser.Id,
                            Cuenta = cuenta,
                            CodigoTipoCuenta = Convert.ToInt16(excelSheets[0].Rows[indexRow][2]),
                            FechaApertura = now,
                            SaldoInicial = Convert.ToDecimal(Convert.ToString(excelSheets[0].Rows[indexRow][6])),
                            SaldoActual = Convert.ToDecimal(Convert.ToString(excelSheets[0].Rows[indexRow][6])),
                            FechaUltimoMovimiento = now,
                            Descripcion = null,
                            LimiteDeCredito = 0,
                            diasPlazo = 0

                        };

                        _context.CCTCuenta.Add(Cuentas);
                        _context.SaveChanges();
                        loadedAccounts += 1;
                        _context.Entry(Cuentas).State = EntityState.Detached;

                    }


                };

                // Pass two inserts a movement for every row, including type-1 rows. The account is
                // matched by number only, and duplicates are checked against NumeroTransaccion
                // across all movements.
                for (int indexRow = 1; indexRow < excelSheets[0].Rows.Count; indexRow++)

                {   //Set current index value
                    row += 1;
                    string numeroTransaccion = null;
                    userName = Convert.ToString(excelSheets[0].Rows[indexRow][0]);
                    AppUser helperUser = _context.User.Where(x => x.UserName == userName).FirstOrDefault();
                    string accountData = Convert.ToString(excelSheets[0].Rows[indexRow][1]);
                    numeroTransaccion = Convert.ToString(excelSheets[0].Rows[indexRow][4]);
                    int codigoTipoTransaccion = Convert.ToInt32(excelSheets[0].Rows[indexRow][3]);
                    CCTCuenta helperAccount = _context.CCTCuenta.Where(x => x.Cuenta == accountData).FirstOrDefault();
                    CCTMovimiento currentMovement = _context.CCTMovimiento.Where(x => x.NumeroTransaccion == numeroTransaccion).FirstOrDefault();



                    // Unknown users are reported once per row, only in this pass.
                    if (helperUser == null)
                    {
                        response.Add(new Response
                        {
                            Information = String.Format("Usuario no encontrado {0} en la fila {1}", userName, row)
                        });
                    }

                    if (helperUser != null && helperAccount != null && currentMovement==null)
                    {
                        // Fecha goes through Convert.ToDateTime with the current culture, and
                        // NumeroDeDocumentoContable comes from column 8 ("63A"). A value that
                        // cannot be converted throws and ends the import.
                        var movimiento = new CCTMovimiento
                        {
                            IdCliente = helperUser.Id,
                            Cuenta = helperAccount.Cuenta,
                            CodigoTipoTransaccion = Convert.ToInt16(Convert.ToString(excelSheets[0].Rows[indexRow][3])),
                            NumeroTransaccion = Convert.ToString(excelSheets[0].Rows[indexRow][4]),
                            Fecha = Convert.ToDateTime(Convert.ToString(excelSheets[0].Rows[indexRow][5])),
                            Valor = Convert.ToDecimal(Convert.ToString(excelSheets[0].Rows[indexRow][6])),
                            EstatusMovimiento = Convert.ToString(excelSheets[0].Rows[indexRow][7]),
                            FechaRegistro = now,
                            UsuarioRegistro = user.Id,
                            NumeroDeDocumentoContable = Convert.ToInt16(Convert.ToString(excelSheets[0].Rows[indexRow][8])),
                            TipoPago = 1
                        };

                        _context.CCTMovimiento.Add(movimiento);
                        _context.SaveChanges();
                        _context.Entry(movimiento).State = EntityState.Detached;

                    }
                }



                // Pass three applies balances. Here the account must belong to the row's user, and
                // "None" stands in for a missing user so that no account matches.
                for (int indexRow = 1; indexRow < excelSheets[0].Rows.Count; indexRow++)

                {   //Setting up current values to test
                    userName = Convert.ToString(excelSheets[0].Rows[indexRow][0]);
                    string accountNumber = Convert.ToString(excelSheets[0].Rows[indexRow][1]);
                    decimal value = Convert.ToDecimal(excelSheets[0].Rows[indexRow][6]);
                    int numberTransaction = Convert.ToInt32(excelSheets[0].Rows[indexRow][3]);
                    //verify users and accounts exists in db
                    AppUser helperUser = _context.User.Where(x => x.UserName == userName).FirstOrDefault();
                    helper = helperUser == null ? "None" : helperUser.Id;

                    CCTCuenta account = _context.CCTCuenta.Where(x => x.Cuenta == accountNumber).Where(x => x.IdCliente == helper).FirstOrDefault();
                    string numeroTransaccion = Convert.ToString(excelSheets[0].Rows[indexRow][4]);
                    CCTMovimiento movimiento = _context.CCTMovimiento.Where(x => x.NumeroTransaccion == numeroTransaccion).FirstOrDefault();
                    //verify operations and know if are positive transactions
                    try
                    {
                        // Reads Operacion for this type code. If no type matches, the member
                        // access throws and the raw SQL query is tried instead. If that also finds
                        // nothing, Convert.ToInt32 of a null string gives 0.
                        c = Convert.ToInt32(_context.CCTTiposDeTransaccion.Where(x => x.CodigoTipoTransaccion == numberTransaction).FirstOrDefault().Operacion);
                    }
                    catch
                    {
                        //Second query to get operacion directly from database
                        string cta = "select Operacion from CCTTiposDeTransaccion where CodigoTipoTransaccion ={0}";
                        c = Convert.ToInt32(_context.Database.SqlQueryRaw<string>(cta, numberTransaction).AsEnumerable().FirstOrDefault());
                    }


                    // Type-1 rows are excluded because their value already became the opening
                    // balance in pass one. The Pagado flag keeps a movement from being applied
                    // twice, including when the same file is imported again.
                    if (account != null && numberTransaction != 1 && movimiento != null && !movimiento.Pagado)
                    {
                        // The queries here are tracked, so a later row for the same account gets
                        // the same instance, and balances accumulate across rows. For example, an
                        // opening of 500 followed by a type-2 row of 100 calls
                        // CalculateCurrentBalance(500, c, 100).
                        account.SaldoActual = operaciones.CalculateCurrentBalance(account.SaldoActual, c, value);
                        movimiento.Pagado = true;
                        loadedMovements += 1;

                    }


                };

                // The single save for all balance changes and Pagado flags; if anything throws
                // earlier, passes one and two are already stored but none of pass three is.
                await _context.SaveChangesAsync();

                // loadedMovements counts movements applied in pass three, not rows inserted in
                // pass two.
                response.Add(new Response
                {
                    Information = String.Format("Se cargaron {0} cuentas y se operacion {1} movimientos", loadedAccounts, loadedMovements)
                });

                // Reached only when no exception escapes; the early failure returns after the copy
                // delete it themselves.
                File.Delete(absolutePath);
                return Result<List<Response>>.Success(response);

            }
        }

    }
}
