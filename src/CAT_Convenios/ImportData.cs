/*
 * Imports a spreadsheet of people and, in two passes, creates their accounts and then enrolls them
 * in a course edition under an institutional agreement. Handle checks the session, the Moodle
 * configuration and the file type, copies the upload into the base directory, reads it with
 * ExcelDataReader and requires an exact 26-column header. Pass one creates an AppUser and an
 * SGPersona for each valid new row, saving each persona at once. Pass two re-reads every row,
 * queues an inscription, an account and movements, enrolls the person in Moodle, and commits its
 * database changes with one final save. Row outcomes become ResponseDto messages.
 */
using System.Collections.Generic;
using Application.Core;
using Application.DTOs;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Persistence;
using System;
using System.Data;
using System.IO;
using ExcelDataReader;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Application.Interfaces;
using Application.ExternalServices;
using Application.Toolbox;
using Application.Operaciones;

namespace Application.CAT_Convenios
{
    public class ImportData
    {
        /// <summary>
        /// Carries the uploaded workbook. Only the first sheet is read, and the file name must end
        /// in .xls or .xlsx.
        /// </summary>
        public class Command : IRequest<Result<List<ResponseDto>>> 
        { 
            public IFormFile File { get; set; }
        }

        public class Handler : IRequestHandler<Command, Result<List<ResponseDto>>>
        {
            private readonly DataContext _context;
            private readonly IUserAccessor _userAccessor;
            private readonly UserManager<AppUser> _userManager;
            private readonly Moodle _moodle;
            private readonly ToolBoxHelper _toolBox;

            /// <summary>
            /// ToolBoxHelper is created here, not injected, so each handler instance gets its own
            /// helper.
            /// </summary>
            public Handler(IUserAccessor userAccessor, DataContext context, UserManager<AppUser> userManager, Moodle moodle)
            {
                _userAccessor = userAccessor;
                _context = context;
                _userManager = userManager;
                _moodle = moodle;
                _toolBox = new ToolBoxHelper();
            }

            /// <summary>
            /// Returns Failure only for precondition and file-structure problems. Per-row problems
            /// are collected as messages and the result is still Success, but an exception in pass
            /// two leaves the method instead.
            /// </summary>
            public async Task<Result<List<ResponseDto>>> Handle(Command request, CancellationToken cancellationToken)
            {
                List<ResponseDto> response = new List<ResponseDto>();
                int recordsCounter = 0;
                int inscripciones = 0;
                // The same SetOperaciones instance serves the session check here and the
                // CreateMovement calls in pass two.
                SetOperaciones operaciones = new SetOperaciones(_context, _userAccessor);

                if (operaciones.userHasActiveSession() == null)
                {
                    return Result<List<ResponseDto>>.Failure("Debe tener una sesión activa para realizar esta acción");
                }

                if (!_toolBox.CheckConfMoodle())
                {
                    return Result<List<ResponseDto>>.Failure("Se encontró un error con la configuración de Moodle. Contacta al administrador");
                }

                // An empty upload is refused before anything is written to disk.
                if (request.File == null || request.File.Length < 1)
                {
                    return Result<List<ResponseDto>>.Failure("Debe de subir un archivo (en formato excel)");
                }

                // The extension check is case-sensitive, so a name ending in ".XLSX" is rejected.
                if (!request.File.FileName.EndsWith(".xls") && !request.File.FileName.EndsWith(".xlsx"))
                {
                    return Result<List<ResponseDto>>.Failure("Formato de archivo incorrecto (Debe de ser un formato excel)");
                }

                string workingDir = AppDomain.CurrentDomain.BaseDirectory;
                // Path.GetFileName keeps only the last segment of the client's file name, so the
                // copy lands directly in the base directory. FileMode.Create overwrites an earlier
                // copy with the same name.
                string tempPath = Path.GetFileName(request.File.FileName);
                string finalPath = Path.Combine(workingDir, tempPath);

                using (var stream = new FileStream(finalPath, FileMode.Create))
                {
                    await request.File.CopyToAsync(stream, cancellationToken);
                }

                // A second stream reads the saved copy. The finally block disposes it on every
                // exit from the try.
                FileStream fs = new FileStream(finalPath, FileMode.Open, FileAccess.Read);

                try
                {
                    // Registering the code-pages provider lets ExcelDataReader decode the legacy
                    // encodings used by binary .xls files on .NET Core.
                    System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                    IExcelDataReader excelReader = null;

                    // The reader type follows the extension: .xls gets the binary reader and .xlsx
                    // gets the Open XML reader.
                    if (request.File.FileName.EndsWith(".xls"))
                    {
                        excelReader = ExcelReaderFactory.CreateBinaryReader(fs);
                    }
                    else if (request.File.FileName.EndsWith(".xlsx"))
                    {
                        excelReader = ExcelReaderFactory.CreateOpenXmlReader(fs);
                    }

                    if (excelReader == null)
                    {
                        File.Delete(finalPath);
                        return Result<List<ResponseDto>>.Failure("No se pudo leer el archivo excel");
                    }

                    // AsDataSet loads the sheets without treating the first row as headers. Row 0
                    // of the table therefore holds the column titles, and the data starts at row
                    // 1.
                    DataSet dataSet = excelReader.AsDataSet();
                    excelReader.Close();

                    DataTable excelSheet = dataSet.Tables[0];

                    // The count is checked first because the header loop sizes its array from it.
                    // A sheet with 26 columns must then match originStructure name for name, in
                    // the same order.
                    if (excelSheet.Columns.Count != 26)
                    {
                        File.Delete(finalPath);
                        return Result<List<ResponseDto>>.Failure("Estructura del archivo incorrecta");
                    }

                    string[] originStructure = new string[] {
                        "USERNAME", "DPI", "NOMBRES", "APELLIDOS", "FECHANACIMIENTO",
                        "GENERO", "IDENTIDADCULTURAL", "COMUNIDADLINGUISTICA", "NIT", "NACIONALIDAD", "REDEPARTAMENTO",
                        "REMUNICIPIO", "CELULAR", "PROGRADOACADEMICO", "PROPROFESIONUOFICIO", "LABACTIVIDADECONOMICA",
                        "LABENTIDAD", "LABDEPENDENCIA", "LABPUESTOFUNCIONAL", "LABRENGLON", "LABEMPRESA",
                        "LOGFECHAREGISTRO", "EMAIL", "CODIGOCUENTAEDICION", "CODIGOINSTITUCIONAL", "DELEGACION"
                    };

                    string[] excelStructure = new string[excelSheet.Columns.Count];

                    for (int i = 0; i < excelSheet.Columns.Count; i++)
                    {
                        // Titles are upper-cased before the comparison, so "username" matches
                        // USERNAME, but extra spaces or accents do not.
                        excelStructure[i] = Convert.ToString(excelSheet.Rows[0][i]).ToUpper();
                    }

                    if (!excelStructure.SequenceEqual(originStructure))
                    {
                        File.Delete(finalPath);
                        return Result<List<ResponseDto>>.Failure("Estructura del archivo incorrecta");
                    }

                    // Pass one creates the accounts. It starts at 1 because row 0 is the header.
                    for (int currentRowIndex = 1; currentRowIndex < excelSheet.Rows.Count; currentRowIndex++)
                    {
                        // Human row number for messages: index 1 is spreadsheet row 2, because the
                        // header is row 1.
                        int currentRow = currentRowIndex + 1;

                        string userName = Convert.ToString(excelSheet.Rows[currentRowIndex][0]);
                        string dpi = Convert.ToString(excelSheet.Rows[currentRowIndex][1]);
                        string nombres = Convert.ToString(excelSheet.Rows[currentRowIndex][2]);
                        string apellidos = Convert.ToString(excelSheet.Rows[currentRowIndex][3]);
                        string fechaNacimiento = Convert.ToString(excelSheet.Rows[currentRowIndex][4]);
                        // Parsing uses the current culture. An empty or unparseable value is not a
                        // row error; it only makes FechaNacimiento null below. A parsed date is
                        // stored as text in yyyy-MM-dd form.
                        bool validFechaNacimiento = DateTime.TryParse(fechaNacimiento, out DateTime fechaNacimientoDate);
                        string nit = Convert.ToString(excelSheet.Rows[currentRowIndex][8]);
                        string email = Convert.ToString(excelSheet.Rows[currentRowIndex][22]);

                        // The first failing check decides the row's only message, in this order:
                        // missing username, then DPI and NIT both invalid, then DPI alone, then
                        // NIT alone. A row with a bad DPI and a bad NIT gets one combined message.
                        if (String.IsNullOrWhiteSpace(userName))
                        {
                            response.Add(new ResponseDto { Information = $"Error: Usuario no encontrado en la fila {currentRow}" });
                        }
                        else if (!_toolBox.DpiValidator(dpi) && !_toolBox.NitValidator(nit))
                        {
                            response.Add(new ResponseDto { Information = $"Error: Problema con NIT {nit} y DPI {dpi} en la fila {currentRow} - fila ignorada." });
                        }
                        else if (!_toolBox.DpiValidator(dpi))
                        {
                            response.Add(new ResponseDto { Information = $"Error: Problema con DPI {dpi} en la fila {currentRow} - fila ignorada." });
                        }
                        else if (!_toolBox.NitValidator(nit))
                        {
                            response.Add(new ResponseDto { Information = $"Error: Problema con NIT {nit} en la fila {currentRow} - fila ignorada." });
                        }
                        else
                        {
                            AppUser existingUser = await _context.Users.FirstOrDefaultAsync(w => w.UserName == userName, cancellationToken);
                            // When no user matches, the literal "null" is used as the id. The
                            // persona lookup still runs, but against that text instead of a real
                            // user id.
                            string helperId = existingUser != null ? existingUser.Id : "null"; 
                            SGPersona existingPersona = await _context.SGPersona.FirstOrDefaultAsync(w => w.AppUserId == helperId, cancellationToken);

                            // New records are made only when there is neither a user nor a
                            // persona. A row whose username already exists adds no message in this
                            // pass and is left to pass two.
                            if (existingUser == null && existingPersona == null)
                            {
                                AppUser newUser = new AppUser
                                {
                                    DisplayName = nombres + " " + apellidos,
                                    UserName = userName,
                                    Email = email
                                };

                                // A failed CreateAsync, for example because of a duplicate or a
                                // password rule, is reported, and the row gets no persona.
                                var result = await _userManager.CreateAsync(newUser, "DEFAULT_PASSWORD_PLACEHOLDER");

                                if (!result.Succeeded)
                                {
                                    response.Add(new ResponseDto { Information = $"Error al crear usuario en la fila {currentRow}" });
                                }
                                else
                                {
                                    string helperIdFromUser = newUser.Id;

                                    try
                                    {
                                        // Column indexes follow originStructure: 5 GENERO through
                                        // 14 PROPROFESIONUOFICIO, and 25 DELEGACION. Columns 15 to
                                        // 21 are not read. A DELEGACION value that is not an
                                        // integer becomes delegation 0.
                                        SGPersona newPersona = new SGPersona
                                        {
                                            AppUserId = helperIdFromUser,
                                            DPI = dpi,
                                            Nombres = nombres,
                                            Apellidos = apellidos,
                                            FechaNacimiento = validFechaNacimiento ? fechaNacimientoDate.ToString("yyyy-MM-dd") : null,
                                            Genero = Convert.ToString(excelSheet.Rows[currentRowIndex][5]),
                                            IdentidadCultural = Convert.ToString(excelSheet.Rows[currentRowIndex][6]),
                                            ComunidadLinguistica = Convert.ToString(excelSheet.Rows[currentRowIndex][7]),
                                            NIT = nit,
                                            Nacionalidad = Convert.ToString(excelSheet.Rows[currentRowIndex][9]),
                                            ReDepartamento = Convert.ToString(excelSheet.Rows[currentRowIndex][10]),
                                            ReMunicipio = Convert.ToString(excelSheet.Rows[currentRowIndex][11]),
                                            Celular = Convert.ToString(excelSheet.Rows[currentRowIndex][12]),
                                            ProGradoAcademico = Convert.ToString(excelSheet.Rows[currentRowIndex][13]),
                                            ProProfesionUOficio = Convert.ToString(excelSheet.Rows[currentRowIndex][14]),
                                            isMigratedUser = true,
                                            CATDelegacionId = int.TryParse(Convert.ToString(excelSheet.Rows[currentRowIndex][25]), out int helperResult) ? helperResult : 0
                                        };

                                        // Each persona is saved on its own, so rows before a
                                        // failing one stay stored. If this save throws after
                                        // CreateAsync succeeded, the AppUser remains without a
                                        // persona, and pass two reports that row as "Persona no
                                        // encontrada".
                                        _context.SGPersona.Add(newPersona);
                                        var success = await _context.SaveChangesAsync(cancellationToken) > 0;
                                        // Detaching keeps the saved persona out of the change
                                        // tracker, so the final SaveChangesAsync in pass two does
                                        // not pick it up again.
                                        _context.Entry(newPersona).State = EntityState.Detached;

                                        if (!success)
                                        {
                                            response.Add(new ResponseDto { Information = $"Error al crear datos de cuenta en la fila {currentRow}" });
                                            continue;
                                        }

                                        // Counts only rows whose user and persona were both
                                        // created.
                                        recordsCounter++;
                                    }
                                    catch(Exception e)
                                    {
                                        response.Add(new ResponseDto { Information = $"Error al guardar datos en la fila {currentRow}: {e.Message}" });
                                    }
                                }
                            }
                        }
                    }

                    // The working copy is deleted here. Pass two uses the DataTable that is
                    // already in memory.
                    File.Delete(finalPath);

                    // This message is added before pass two runs, so it appears even when nobody
                    // is enrolled.
                    response.Add(new ResponseDto { Information = $"Información cargada correctamente. Se crearon {recordsCounter} cuentas." });

                    //fase 2 

                    for (int currentRowIndex = 1; currentRowIndex < excelSheet.Rows.Count; currentRowIndex++)
                    {
                        // Pass two handles enrollment and walks every data row again, including
                        // rows rejected or skipped in pass one. A row rejected earlier can
                        // therefore get a second message here.
                        int currentRow = currentRowIndex + 1;

                        string userName = Convert.ToString(excelSheet.Rows[currentRowIndex][0]);
                        string codigoCuenta = Convert.ToString(excelSheet.Rows[currentRowIndex][23]);
                        string codigoInstitucional = Convert.ToString(excelSheet.Rows[currentRowIndex][24]);

                        // All lookups run before the checks. A missing edition gives id 0 and a
                        // missing user gives the literal "none", so the dependent queries run
                        // against those values instead of real keys.
                        CATEdiciones edicion = await _context.CATEdiciones.Include(x => x.CATCursos).FirstOrDefaultAsync(x => x.CodigoCuenta == codigoCuenta, cancellationToken);
                        AppUser userQuery = await _context.Users.FirstOrDefaultAsync(x => x.UserName == userName, cancellationToken);
                        int edicionId = edicion != null ? edicion.Id : 0;
                        // The agreement must belong to this edition and carry the row's
                        // CODIGOINSTITUCIONAL. Its entity is loaded because the inscription copies
                        // its Entidad name.
                        CATConvenios convenio = await _context.CATConvenios.Include(x => x.MELRATRAEntidad).FirstOrDefaultAsync(x => x.CATEdicionesId == edicionId && x.CodigoInstitucional == codigoInstitucional, cancellationToken);
                        // Only the first fee plan found for the edition is used. Its Monto becomes
                        // the account's opening balance.
                        CCTPlanCuotas cuota = await _context.CCTPlanCuotas.FirstOrDefaultAsync(x => x.CATEdicionesId == edicionId, cancellationToken);

                        string userId = userQuery != null ? userQuery.Id : "none";
                        CATInscripciones userIns = await _context.CATInscripciones.FirstOrDefaultAsync(x => x.AppUserId == userId && x.CATEdicionesId == edicionId, cancellationToken);
                        SGPersona helperPersona = await _context.SGPersona.FirstOrDefaultAsync(x => x.AppUserId == userId, cancellationToken);

                        // The first failing check wins, in this order: edition, agreement, fee
                        // plan, user, persona, existing inscription, then agreement capacity.
                        if (edicion == null)
                        {
                            response.Add(new ResponseDto { Information = "No se encontró una edición asociada al código de cuenta " + codigoCuenta });
                        }
                        else if (convenio == null)
                        {
                            response.Add(new ResponseDto { Information = "No se encontró ningún convenio asociado al código de cuenta de la edición" });
                        }
                        else if (cuota == null)
                        {
                            response.Add(new ResponseDto { Information = "No se encontraron cuotas asociadas a la edición " + codigoCuenta });
                        }
                        else if (userQuery == null)
                        {
                            response.Add(new ResponseDto { Information = $"Error: Usuario no encontrado en la fila {currentRow}" });
                        }
                        else if (helperPersona == null)
                        {
                            response.Add(new ResponseDto { Information = $"Error: Persona no encontrada en la fila {currentRow}" });
                        }
                        else if (userIns != null)
                        {
                            response.Add(new ResponseDto { Information = $"La persona en la fila {currentRow} ya se encuentra inscrita en esta edición" });
                        }
                        else if(convenio.Participantes < excelSheet.Rows.Count - 1)
                        {
                            // Capacity is compared with the total number of data rows, not with
                            // the rows enrolled so far. With Participantes 10 and 12 data rows, 10
                            // < 12, so every row that reaches this check is refused.
                            response.Add(new ResponseDto { Information = $"La cantidad de participantes permitida ({convenio.Participantes}) es menor a la enviada en el archivo excel ({excelSheet.Rows.Count - 1})." });
                        }
                        else
                        {
                            //calculamos el saldo
                            double saldoADescontar = (double)convenio.Monto * ((double)convenio.Descuento / 100d);
                            // This is the per-person share of the discounted agreement amount.
                            // With Monto 1000 and Descuento 20, the discount is 200, and (1000 -
                            // 200) / Participantes 10 gives 80. Participantes is at least 1 here,
                            // because the check above requires it to be no less than the number of
                            // data rows, which is at least 1.
                            double saldoAModificar = ((double)convenio.Monto - saldoADescontar) / convenio.Participantes;

                            //Se procede a hacer la inscripcion
                            CATInscripciones inscripcion = new CATInscripciones
                            {
                                AppUserId = userQuery.Id,
                                CATEdicionesId = edicion.Id,
                                FechaCreacion = _toolBox.todayDate(),
                                CodigoInstitucional = convenio.CodigoInstitucional,
                                Estado = 1,
                                Institucion = convenio.MELRATRAEntidad.Entidad
                            };

                            // CupoActual changes on the tracked edition and is written by the
                            // final save, together with the inscription. Rows for the same edition
                            // get the same tracked instance, so the increments add up.
                            edicion.CupoActual += 1; //Se aumentan los cupos
                            _context.CATInscripciones.Add(inscripcion); //Se añade el registro

                            //Se crea la cuenta
                            CCTCuenta cuenta = new CCTCuenta
                            {
                                IdCliente = userQuery.Id,
                                Cuenta = edicion.CodigoCuenta,
                                CodigoTipoCuenta = Convert.ToInt32(edicion.CATCursos.CodigoCurso.Substring(0, 2)),
                                FechaApertura = DateTime.Now,
                                SaldoInicial = cuota.Monto,
                                SaldoActual = cuota.Monto,
                                FechaUltimoMovimiento = DateTime.Now,
                                Descripcion = edicion.CATCursos.Nombre,
                                LimiteDeCredito = 0M,
                                diasPlazo = 0
                            };

                            // The account type is the first two characters of CodigoCurso read as
                            // an integer, so "12ABC" gives 12. A shorter or non-numeric code
                            // throws, and the exception leaves Handle because the surrounding try
                            // has only a finally. The account opens with the fee plan's Monto as
                            // both its initial and its current balance.
                            _context.CCTCuenta.Add(cuenta);

                            //añadirMovimiento
                            
                            if (convenio.PagoExoneracion == 1)
                            {
                                // When PagoExoneracion is 1, a single movement is recorded with
                                // type argument 1 and the per-person share, and the balance keeps
                                // the fee plan amount.
                                operaciones.CreateMovement(userQuery.Id, cuenta.Cuenta, 1, (decimal)saldoAModificar, edicion.CATCursos.CodigoCurso);
                            }
                            else 
                            { 
                                // Otherwise, two movements of the full agreement Monto are
                                // recorded, with type arguments 1 and 2, and the account's current
                                // balance is set to zero.
                                operaciones.CreateMovement(userQuery.Id, cuenta.Cuenta, 1, convenio.Monto, edicion.CATCursos.CodigoCurso);
                                operaciones.CreateMovement(userQuery.Id, cuenta.Cuenta, 2, convenio.Monto, edicion.CATCursos.CodigoCurso);
                                cuenta.SaldoActual = 0M;
                            }

                            // Counts rows queued for enrollment. They are stored only by the save
                            // after the loop.
                            inscripciones++;

                            //Asignación o creación de cuenta si no existe 
                            string helperCode = await _moodle.searchUserByDpi(helperPersona.DPI);
                            // The Moodle user is looked up by the persona's DPI. An id above zero
                            // from getIdUser means the user exists. The edition's Id is sent as
                            // the course id, and these Moodle calls run for each row before the
                            // database save.
                            if (_toolBox.getIdUser(helperCode) > 0)
                            {
                                // Registrar el curso al usuario
                                await _moodle.enrollStudentToCourse("5", _toolBox.getIdUser(helperCode).ToString(), edicion.Id.ToString());
                            }
                            else
                            {
                                // When no Moodle user is found, one is created from the persona
                                // and then searched again, so the enrollment uses the new id.
                                await _moodle.CreateMoodleUser(helperPersona);

                                helperCode = await _moodle.searchUserByDpi(helperPersona.DPI);
                                _toolBox.getIdUser(helperCode);

                                // Registrar el curso al usuario
                                await _moodle.enrollStudentToCourse("5", _toolBox.getIdUser(helperCode).ToString(), edicion.Id.ToString());
                            }
                        }
                    }

                    //guardar los cambios cambios
                    await _context.SaveChangesAsync(cancellationToken);

                    // The single save above commits the inscriptions, accounts and edition counts
                    // together. If it throws, the exception leaves Handle and this message is
                    // never added.
                    response.Add(new ResponseDto { Information = $"Se guardaron {inscripciones} inscripciones" });

                    return Result<List<ResponseDto>>.Success(response);
                }
                finally
                {
                    // Closes the read stream on every exit, including early Failure returns and
                    // exceptions.
                    if (fs != null) fs.Dispose();
                }
            }
        }
    }
}
