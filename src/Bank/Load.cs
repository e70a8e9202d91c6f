/*
 * Imports an uploaded Excel sheet of payment receipts in two passes. The handler saves the upload
 * to disk, reads its first sheet with ExcelDataReader and requires exactly the fourteen expected
 * headers. The first pass validates each data row, stores every row as a RITInap record flagged
 * with its last message, and collects the spreadsheet row numbers that failed. The second pass
 * turns each row not in that list into account movements and balance updates, which one final save
 * commits. Each problem becomes a Response message, and a closing message reports how many
 * movements were posted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.Interfaces;
using Application.Operaciones;
using Application.SetQuery;
using Application.Toolbox;
using Domain;
using ExcelDataReader;
using ExcelDataReader.Log;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Persistence;
namespace Application.Bank
{
    /// <summary>
    /// Groups the MediatR request, its message type and the handler that processes it.
    /// </summary>
    public class Load
    {
        

        /// <summary>
        /// One readable message. The handler returns a list of these: one per problem found, plus a
        /// final count of posted movements.
        /// </summary>
        public class Response
        {
            public string Information { get; set; }
        

        }
        /// <summary>
        /// Carries the uploaded spreadsheet. Sending it through MediatR reaches Handler.Handle,
        /// which returns the message list or a failure Result.
        /// </summary>
        public class Command : IRequest<Result<List<Response>>>
        {
            public IFormFile File { get; set; }
            
        }
        public class Handler : IRequestHandler<Command, Result<List<Response>>>
        {
            /// <summary>
            /// Both passes work through this one context. Balance changes made to tracked accounts
            /// in the second pass are only written by the closing SaveChangesAsync.
            /// </summary>
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            public Handler(DataContext context, IUserAccessor userAccessor)
            {
                _context = context;
                _userAccessor = userAccessor;
            }
        
            /// <summary>
            /// Returns true when a stored RITInap row has the same date, NIT and DPI but a
            /// different receipt number, meaning the person already has another receipt for that
            /// day. It runs one query and stops at the first match.
            /// </summary>
            public bool sameUserSameDate(DateTime _date, string _nit,string _dpi,string _boleta )
            {
                var query = this._context.RIBTInap.Where(x => x.Fecha==_date).Where(x=> x.NitEstudiante == _nit).Where(x=> x.DpiEstudiante==_dpi).Where(x => x.Boleta !=_boleta).FirstOrDefault();
                if (query == null)
                {
                    return false;
                }
                return true;
            }
             public async Task<Result<List<Response>>> Handle(Command request, CancellationToken cancellationToken)
            {
                IExcelDataReader excelReader = null;
                DataSet excelData = new DataSet();
                // Sized 15, while the sheet must have exactly 14 columns, so the last slot stays
                // null. Only the first fourteen slots take part in the header comparison.
                string[] headers = new string[15];
                var excelSheets = new DataTable[2];
                string Startdate = "";
                string boleta = "";
                int userAffected = 0;
                // Holds the spreadsheet row number of the current data row. That is the table
                // index plus one, because the header occupies row 1.
                int lastLine = 1;
                int countUser = 0;
                bool status = true;
             string Information = "";
             string NIT = "";
             bool hasError = false;
             string CodigoCapacitacion = "";
             // Spreadsheet row numbers that failed a check, which the second pass skips. A row can
             // appear several times, once per failed check.
             List<int> lineasError = new List<int>();
             decimal monto = 0;
                List<Response> rpta = new List<Response>();
                SetOperaciones movimiento = new SetOperaciones(_context,_userAccessor);
                SetQuerys set = new SetQuerys(_context);
                int codigoTrans = 0;
            int cantidad = 0;
            // Compared in this exact order against the uppercased first row.
            string[] currentHeaderStructure = new string[] { "DESCRIPCION", "AGENCIA", "FECHA", "BOLETA", "CODIGO", "NIT", "DPI", "MONTO", "NOMBRE Y APELLIDO", "REC.ELECTRONICO", "EFECTIVO", "CH.PROPIOS", "CH.LOCALES", "TOTAL" };
            //No debe de ser mayor a 15
                ToolBoxHelper validator= new ToolBoxHelper();
                if (request.File == null || request.File.Length < 1)
                {
                    return Result<List<Response>>.Failure("Debe de subir un archivo (en formato excel");
                }

                if(!request.File.FileName.EndsWith(".xls") && !request.File.FileName.EndsWith(".xlsx"))
                {
                    return Result<List<Response>>.Failure("Formato de archivo incorrecto (Debe de ser un formato excel)");
                }
                // Stores the upload in the application base directory under the client's file
                // name, then reopens it for reading. The copy is deleted on the later exit paths.
                string contentRootPath =  AppDomain.CurrentDomain.BaseDirectory;
                var path = Path.Combine(contentRootPath, Path.GetFileName(request.File.FileName));
                using (FileStream stream = new FileStream(path, FileMode.Create))
                {
                    await request.File.CopyToAsync(stream);
                }
                
                FileStream stream2 = new FileStream(path, FileMode.Open, FileAccess.Read);
               
                // ExcelDataReader needs the code-page encodings to decode legacy .xls files on
                // .NET Core.
                System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                try
                {
                    // A name ending in .xlsx does not end in .xls. Together with the extension
                    // check above, exactly one reader is therefore created.
                    if (request.File.FileName.EndsWith(".xls")) {excelReader = ExcelReaderFactory.CreateBinaryReader(stream2);}
                    if(request.File.FileName.EndsWith(".xlsx")){excelReader = ExcelReaderFactory.CreateOpenXmlReader(stream2);}
                }
                catch
                {
                    return Result<List<Response>>.Failure("Ocurrio un error al abrir el archivo asegurate que sea un formato excel valido");
                }

                excelData = excelReader.AsDataSet();
                excelReader.Close();

                // Keeps at most the first two sheets, but only the first is read below.
                for (int sheet = 0; sheet < excelData.Tables.Count && sheet < excelSheets.Length; sheet++)
                {
                    excelSheets[sheet] =  excelData.Tables[sheet];
                }
                // Only a width of exactly 14 columns passes. A sheet with 13 or 15 columns is
                // rejected and its saved copy deleted.
                if ( excelSheets[0].Columns.Count <14 || excelSheets[0].Columns.Count > 14 )
                {
                    File.Delete(path);
                    return Result<List<Response>>.Failure("Estructura del archivo incorrecta");
                }
                for (int i = 0; i < excelSheets[0].Columns.Count; i++)
                {
                    // Row 0 of the table is the header row. Uppercasing lets lowercase headers
                    // still match.
                    headers[i] = Convert.ToString(excelSheets[0].Rows[0][i]).ToUpper();
                }
            

                if (!headers.Take(currentHeaderStructure.Length).SequenceEqual(currentHeaderStructure))
                {
                    File.Delete(path);
                    return Result<List<Response>>.Failure("Estructura del encabezado incorrecta");
                }
            

                for (int i = 1; i < excelSheets[0].Rows.Count; i++)
                {
                    // For example, table index 1 becomes row 2, the first data row as seen in
                    // Excel.
                    lastLine = i;
                    lastLine++;
                    Startdate = Convert.ToString(excelSheets[0].Rows[i][2]);
                    NIT = Convert.ToString(excelSheets[0].Rows[i][5]);
                    string dpi = Convert.ToString(excelSheets[0].Rows[i][6]);
                    boleta = Convert.ToString(excelSheets[0].Rows[i][3]);
                    // On a failed parse, monto is 0, and that 0 is still stored in the record
                    // below.
                    status = decimal.TryParse(Convert.ToString(excelSheets[0].Rows[i][7]), out monto);
                    // Looks the receipt up without hyphens, the same form in which Boleta is
                    // stored below. For example, "12-34" finds a stored "1234".
                    Domain.RITInap rowExits= this._context.RIBTInap.Where(x => x.Boleta == boleta.Replace("-","")).FirstOrDefault();
                // Tries the current culture first, then the exact dd/MM/yyyy form. If both fail,
                // resultado stays DateTime.MinValue and is stored that way.
                bool successfulConversionDate = DateTime.TryParse(Startdate, out DateTime resultado);
                if (successfulConversionDate == false)
                {
                    successfulConversionDate = DateTime.TryParseExact(Startdate,"dd/MM/yyyy",System.Globalization.CultureInfo.InvariantCulture,System.Globalization.DateTimeStyles.None, out resultado);
                }
                
                // A row with both numbers invalid gets this combined message and also the two
                // separate NIT and DPI messages below.
                if (!validator.NitValidator(NIT) && !validator.DpiValidator(dpi))
                    {
                        lineasError.Add(lastLine);
                        hasError = true;
                        Information = string.Format("Ocurrio un error con el numero de nit {0} y dpi {1} en la fila {2}", NIT,dpi,lastLine);
                                rpta.Add(new Response
                                {
                                    Information = Information
                                });
                    }
                if (!successfulConversionDate)
                    {
                        lineasError.Add(lastLine);
                        hasError = true;
                        Information = string.Format("Ocurrio un error con fecha {0} en la fila el formato debe de ser dd/MM/yyyy {1}", Startdate, lastLine);
                                rpta.Add(new Response
                                {
                                    Information = Information
                                });
                    }
                
                if (!validator.NitValidator(NIT))
                    {
                        lineasError.Add(lastLine);
                        hasError = true;
                        Information = string.Format("Ocurrio un error con el numero de nit {0} en la fila {1}", NIT, lastLine);
                                rpta.Add(new Response
                                {
                                    Information = Information
                                });
                    }
                if(!validator.DpiValidator(dpi))
                {
                    lineasError.Add(lastLine);
                        hasError = true;
                        Information = string.Format("Ocurrio un error con el numero de dpi {0} en la fila {1}", dpi, lastLine);
                        rpta.Add(new Response
                        {
                            Information = Information
                        });
                }
                    if (!status)
                    {
                        lineasError.Add(lastLine);
                        hasError = true;
                        Information = string.Format("Ocurrio un error con el monto {0} en la fila {1}", Convert.ToString(excelSheets[0].Rows[i][7]), lastLine);
                        rpta.Add(new Response
                        {
                            Information = Information
                        });
                    }

                    // A person not found by NIT and DPI puts the row on the error list, so no
                    // movement is created for it.
                    if (!set.findUser(NIT,dpi))
                    {
                        lineasError.Add(lastLine);
                        hasError = true;
                        Information = "No se encontro informacion asociada a la persona " + Convert.ToString(excelSheets[0].Rows[i][8]);
                        rpta.Add(new Response
                        {
                            Information = Information
                        });
                    }

                    // A receipt already logged is only noted: the movements below skip the ones already posted.
                    if (rowExits != null)
                    { 
                        hasError = true;
                        Information = string.Format("Ya se encuentra un movimiento cargado para la persona {0} en la fila {1}", Convert.ToString(excelSheets[0].Rows[i][8]), lastLine);
                        rpta.Add(new Response
                        {
                            Information = Information
                        });
                    }
                   
                    // Scans only the rows after the current one for the same NIT, DPI and date
                    // text with a different receipt. If rows 2 and 5 match, row 2 goes on the
                    // error list and the message names row 5. Row 5's own scan looks only further
                    // down, so it does not find row 2 again.
                    for (int z = lastLine; z < excelSheets[0].Rows.Count; z++)
                    {
                        countUser = z;
                        countUser++;
                        if (NIT == Convert.ToString(excelSheets[0].Rows[z][5]) && dpi == Convert.ToString(excelSheets[0].Rows[z][6]) && Startdate == Convert.ToString(excelSheets[0].Rows[z][2]) && boleta != Convert.ToString(excelSheets[0].Rows[z][3]))
                        {
                            lineasError.Add(lastLine);
                            hasError = true;
                            // countUser is the spreadsheet number of the later, matching row.
                            Information = string.Format("La persona {0} esta realizando dos pagos el mismo dia en la fila {1}", Convert.ToString(excelSheets[0].Rows[i][8]), countUser);
                            rpta.Add(new Response
                            {
                                Information = Information
                            });
                        }
                    }
                    try
                    {
                        // Every row is stored, even one with errors, with Error set from hasError.
                        // Log keeps only the last message, because each check overwrites
                        // Information. Efectivo and Total are converted strictly, so a non-numeric
                        // cell throws into the catch below.
                        RITInap nuevoRegistro = new RITInap
                        {
                            Descripcion = Convert.ToString(excelSheets[0].Rows[i][0]),
                            Agencia = Convert.ToString(excelSheets[0].Rows[i][1]),
                            Fecha = resultado,
                            Boleta = boleta.Replace("-","") ,
                            CodigoCapacitacion = Convert.ToString(excelSheets[0].Rows[i][4]),
                            NitEstudiante = NIT,
                            DpiEstudiante = dpi,
                            Monto = monto,
                            NombreCompleto = Convert.ToString(excelSheets[0].Rows[i][8]),
                            RecElectronico = Convert.ToString(excelSheets[0].Rows[i][9]),
                            Efectivo = Convert.ToDecimal(excelSheets[0].Rows[i][10]),
                            ChequesPropios = Convert.ToString(excelSheets[0].Rows[i][11]),
                            ChequesLocales = Convert.ToString(excelSheets[0].Rows[i][12]),
                            Total = Convert.ToDecimal(excelSheets[0].Rows[i][13]),
                            Log = Information != "" ? Information : null,
                            Error = hasError,
                        };
                    _context.RIBTInap.Add(nuevoRegistro);
                        // Each row is saved on its own. If a later row fails, the rows before it
                        // stay committed even though the method returns a failure.
                        var success = await _context.SaveChangesAsync() > 0;
                        if (success) userAffected++;
                        // Resets the per-row flags so the next row starts without errors.
                        hasError = false;
                        Information = "";
                    }
                    catch
                    {
                        File.Delete(path);
                        return Result<List<Response>>.Failure(string.Format("Ocurrio un error al guardar la informacion revisa que el formato de los datos sea el correcto el ultimo registro fue en la fila {0}", lastLine));
                    }
                }
                // Writes each distinct failed row number, with the table's row count, to the
                // console.
                foreach  (int line in lineasError.Distinct())
                {
                    Console.WriteLine(string.Format("\n\n\n\n\n\n\n\n\n\n\n {0} {1}" , line,excelSheets[0].Rows.Count));
                }

                // The second pass walks the same data rows again. Any row already listed in
                // lineasError is skipped.
                for (int o = 1; o < excelSheets[0].Rows.Count; o++)
                {
                    NIT = Convert.ToString(excelSheets[0].Rows[o][5]);
                    string dpi = Convert.ToString(excelSheets[0].Rows[o][6]);
                    // The movement amount comes from the EFECTIVO column, not MONTO. This cell
                    // already converted in the first pass, since a failure there ends the method.
                    decimal salda= Convert.ToDecimal(excelSheets[0].Rows[o][10]);
                    boleta = Convert.ToString(excelSheets[0].Rows[o][3]);
                    CodigoCapacitacion = Convert.ToString(excelSheets[0].Rows[o][4]);
                    // Hyphens are removed for the bank-code lookup. The account match further down
                    // compares the raw cell text instead.
                    CodigoCapacitacion =CodigoCapacitacion.Replace("-", "");
                    // o + 1 uses the same row numbering as lastLine in the first pass.
                    if (lineasError.Contains(o + 1)) continue;
                    codigoTrans = 0;
                    try
                    {
                        // If several course entries match, codigoTrans ends as the last one. If
                        // none match, it stays 0 and no movement is created for the row.
                        var codigo = await _context.CATTRansxCurso.Where(transXCurso => transXCurso.CodigoBancario == CodigoCapacitacion).Select(transXCurso => new {transaccion=transXCurso.CCTTiposDeTransaccionId}).ToListAsync();
                        foreach (var add in codigo)
                        {
                            codigoTrans = add.transaccion;
                        }
                        List<Domain.CCTTiposDeTransaccion> operacion1 = await this._context.CCTTiposDeTransaccion.Where(x => x.CodigoTipoTransaccion == codigoTrans).ToListAsync();
                        List<SGPersona> querySGPersona = await this._context.SGPersona.Where(x => x.NIT == NIT).Where(x => x.DPI == dpi).ToListAsync();
                        // Takes the first person found by NIT and DPI. It then loads that person's
                        // accounts whose number equals the CODIGO cell.
                        List<CCTCuenta> queryCuentas = await this._context.CCTCuenta.Where(x => x.IdCliente == querySGPersona[0].AppUserId && x.Cuenta == excelSheets[0].Rows[o][4].ToString()).ToListAsync();

                        foreach (var item in queryCuentas)
                        {
                            // Skips an account when a movement with this receipt number already
                            // exists. This keeps rows that were already posted from being posted
                            // twice.
                            CCTMovimiento transaccionExistente = await this._context.CCTMovimiento.Where(Movimiento => Movimiento.NumeroTransaccion == boleta.Replace("-", "")).FirstOrDefaultAsync();
                            if (transaccionExistente == null)
                            {
                                if(codigoTrans != 0)
                                {
                                     int operacion = Convert.ToInt32(operacion1[0].Operacion);
                                     // Passes the REC.ELECTRONICO column converted to an integer.
                                     // The balance changes only if CreateMovement reports success.
                                     if (movimiento.CreateMovement(item.IdCliente, item.Cuenta, codigoTrans, salda, boleta.Replace("-", ""),Convert.ToInt32(excelSheets[0].Rows[o][9]), 0))
                                {
                                    // Updates the tracked account in memory, using the operation
                                    // taken from the first matching transaction type. The closing
                                    // SaveChangesAsync persists this change.
                                    item.SaldoActual = movimiento.CalculateCurrentBalance(item.SaldoActual, operacion, salda);
                                    cantidad++;
                                    item.FechaUltimoMovimiento = DateTime.Now;
                                }
                                
                                }

                               
                            }
                        }
                        
                    }
                    catch
                    {
                        // Any exception for this row adds a message with its spreadsheet number,
                        // and the loop moves on to the next row. For example, no matching person
                        // or transaction type ends up here.
                        rpta.Add(new Response
                        {
                            Information = string.Format("Ocurrio un error al operar el movimiento de la fila {0}", o + 1)
                        });
                    }
                };
                
                // Commits the account balances and dates changed in the second pass.
                await _context.SaveChangesAsync();
                File.Delete(path);
                rpta.Add(new Response
                {
                    Information = string.Format("Se operaron {0} movimientos",cantidad)
                });
                // Returns Success even when rows failed. Those failures appear only as messages in
                // the list.
                return Result<List<Response>>.Success(rpta);
            }
           
        }
        
    }
}
