/*
 * Imports people from an uploaded Excel workbook. Each data row with valid DPI and NIT becomes an
 * identity user plus an SGPersona record flagged as migrated. The file is rejected outright unless
 * its first sheet has exactly the 42 expected header cells in order. Rows with an invalid DPI or
 * NIT are skipped with a note, and rows whose username already has a user or linked persona are
 * skipped silently. Per-row problems are collected into one text that is returned in an Ok
 * response, with the count of saved personas.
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
using Application.DTOs;
using Application.Interfaces;
using Application.Services;
using Application.Toolbox;

namespace Application.ImportData
{
    public class CreateUser
    {

        /// <summary>
        /// Carries the uploaded workbook.
        /// </summary>
        public class Command : IRequest<Response<Unit>>
        {
            public IFormFile File { get; set; }
        }
        public class Handler : IRequestHandler<Command, Response<Unit>>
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
            public async Task<Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
            {
                //excel variables (if something goes wrong use var)
                string userName;
                IExcelDataReader excelReader = null;
                System.Data.DataSet excelRecords = new System.Data.DataSet();
                // Sized to the 42 expected header names, so the full-array comparison below needs
                // every cell to match in order.
                string[] firstRow = new string[42];
                DataTable[] excelSheets = new System.Data.DataTable[10];


                //Logic
                string helper = "null";
                // Accumulates every row message into one string, which is returned even when rows
                // fail.
                string response = "";
                int c = 0;
                int row = 0;
                // Counts persona rows whose save did not throw.
                int recordsCounter = 0;
                ToolBoxHelper toolBox = new ToolBoxHelper();

                //Users logic
                string[] comparingFirstRow = new string[] { "USERNAME", "DPI", "NOMBRES", "APELLIDOS", "FECHANACIMIENTO", "ESTADOCIVIL", "GENERO", "IDENTIDADCULTURAL", "COMUNIDADLINGUISTICA",
                "NIT", "NACIONALIDAD", "NUMEROPASAPORTE", "FECHAEMISIONPASAPORTE", "PAISPASAPORTE", "RECALLEAVENIDA", "REAPTOSIMILAR", "RENUMEROCASA", "REZONA", "RECOLONIABARRIOALDEA",
                "REDEPARTAMENTO", "REMUNICIPIO", "REAPARTADOPOSTAL", "TELEFONOCASA", "COMPANIACELULAR", "CELULAR", "PROGRADOACADEMICO", "PROPROFESIONUOFICIO", "PROCOLEGIOPROFESIONAL",
                "PRONUMEROCOLEGIADO", "LABACTIVIDADECONOMICA", "LABENTIDAD", "LABDEPENDENCIA", "LABPUESTONOMINAL", "LABPUESTOFUNCIONAL", "LABRENGLON", "LABEMPRESA", "LABFECHAINGRESO",
                "LOGESTATUSREGISTRO", "LOGFECHAREGISTRO", "LOGFECHAACTUALIZACION", "LOGFECHAELIMINACION", "EMAIL" };

                if (request.File == null || request.File.Length < 1)
                {
                    return Response<Unit>.Fail(Unit.Value, "Debe de subir un archivo (en formato excel)");

                }

                // Case-sensitive extension check; only lower-case ".xls" and ".xlsx" pass.
                if (!(request.File.FileName.EndsWith(".xls") || request.File.FileName.EndsWith(".xlsx")))
                {
                    return Response<Unit>.Fail(Unit.Value, "Formato de archivo incorrecto (Debe de ser un formato excel)");

                }

                string folderDir = AppDomain.CurrentDomain.BaseDirectory;
                // Only the file name part of the client's name is kept; a same-named file in the
                // base directory is overwritten.
                string absolutePath = Path.Combine(folderDir, Path.GetFileName(request.File.FileName));

                //Copy file to folder accessable
                using (var fileStream = new FileStream(absolutePath, FileMode.Create))
                {
                    await request.File.CopyToAsync(fileStream);
                }


                //Set up excel temporal file 
                FileStream excelFile = new FileStream(absolutePath, FileMode.Open, FileAccess.Read);
                // ExcelDataReader needs the code-page encodings registered for legacy .xls files
                // on .NET Core.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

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
                if (excelSheets[0].Columns.Count < 42 || excelSheets[0].Columns.Count > 42)
                {
                    //delete excel file if has problem with columns
                    File.Delete(absolutePath);
                    return Response<Unit>.Fail(Unit.Value, "Estructura del archivo incorrecta");

                }


                //Comparing excel columns

                for (int i = 0; i < excelSheets[0].Columns.Count; i++)
                {
                    // Upper-casing makes the header match case-insensitive; an empty cell converts
                    // to "".
                    firstRow[i] = Convert.ToString(excelSheets[0].Rows[0][i]).ToUpper();
                };
                // Compares all 42 names in order; a swapped or renamed column fails the file.
                if (!firstRow.SequenceEqual(comparingFirstRow))
                {
                    //delete excel file if has problem with metadata
                    File.Delete(absolutePath);
                    return Response<Unit>.Fail(Unit.Value, "Estructura del archivo incorrecta");


                }

                for (int indexRow = 1; indexRow < excelSheets[0].Rows.Count; indexRow++)
                {
                    //Añade la fila actual
                    row = indexRow;
                    row += 1;
                    userName = Convert.ToString(excelSheets[0].Rows[indexRow][0]);
                    string dpi = Convert.ToString(excelSheets[0].Rows[indexRow][1]);
                    string nit = Convert.ToString(excelSheets[0].Rows[indexRow][9]);
                    string nombres = Convert.ToString(excelSheets[0].Rows[indexRow][2]);
                    string apellidos = Convert.ToString(excelSheets[0].Rows[indexRow][3]);
                    DateTime dateTimenew;
                    DateTime dateTimeCompare;
                    // Parsed with the current culture. On failure FechaNacimiento is stored as
                    // null; on success the raw cell text is stored, not the parsed DateTime.
                    bool validfechaNacimiento = DateTime.TryParse(Convert.ToString(excelSheets[0].Rows[indexRow][4]), out dateTimenew);
                    DateTime.TryParse(Convert.ToString(excelSheets[0].Rows[indexRow][4]), out dateTimeCompare);
                    int.TryParse(Convert.ToString(excelSheets[0].Rows[indexRow][17]), out c);

                    //verify if persona exists to set the id
                    AppUser helperUser = _context.Users.Where(x => x.UserName == userName).FirstOrDefault();
                    if (helperUser != null)
                    {
                        helper = helperUser.Id;
                    }
                    else
                    {
                        // With no user, the persona lookup below runs with the literal id "null".
                        helper = "null";
                    }




                    //validation to avoid worse errors
                    SGPersona helperPersona = _context.SGPersona.Where(x => x.AppUserId == helper).FirstOrDefault();

                    // A failure of both validators is reported in one message; otherwise each
                    // failure is reported on its own. Any failure skips the row.
                    if(!toolBox.DpiValidator(dpi) && !toolBox.NitValidator(nit))
                    {
                        response = response + String.Format("Ocurrio un error con el numero de nit {0} y dpi {1} en la fila {2} fila ignorada \n", nit, dpi, row);

                    }
                    else if (!toolBox.DpiValidator(dpi))
                    {
                        response = response + String.Format("Ocurrio un error con el numero de {0} en la fila {1} fila ignorada \n", dpi, row);

                    }
                    else if (!toolBox.NitValidator(nit))
                    {
                        response = response + String.Format("Ocurrio un error con el numero de {0} en la fila {1} fila ignorada\n", nit,row);

                    }
                    else if (helperUser == null && helperPersona == null)
                    {
                        //Create AppUser
                        AppUser user = new AppUser
                        {
                            DisplayName = nombres + " " + apellidos,
                            UserName = userName,
                            Email = Convert.ToString(excelSheets[0].Rows[indexRow][41])
                        };

                        //Create User
                        string createdUserId = user.Id;
                        // UserManager applies Identity's user and password validators and hashes
                        // this fixed password. On failure the row is reported and continue skips
                        // the persona.
                        var result = await _userManager.CreateAsync(user, "PLACEHOLDER-Password-1$");

                        if (result.Succeeded)
                        {
                           CreateUserObject(user);
                        }
                        else
                        {
                            response = response + String.Format("Ocurrio un error al crear el usuario {0} en la fila {1} fila ignorada\n", userName, row);
                            continue;
                        }


                        //Create user
                        try
                        {
                            // Cells whose text is exactly "NULL" (case-sensitive) become null;
                            // empty cells are stored as "". LabTelefono is taken from column 22
                            // (TELEFONOCASA).
                            SGPersona persona = new SGPersona
                            {

                                //Mandatory fields
                                AppUserId = createdUserId,
                                DPI = dpi,
                                Nombres = nombres,
                                Apellidos = apellidos,
                                FechaNacimiento = validfechaNacimiento ? Convert.ToString(excelSheets[0].Rows[indexRow][4]) : null,
                                Genero = Convert.ToString(excelSheets[0].Rows[indexRow][6]),
                                IdentidadCultural = Convert.ToString(excelSheets[0].Rows[indexRow][7]),
                                ComunidadLinguistica = Convert.ToString(excelSheets[0].Rows[indexRow][8]),
                                NIT = nit,
                                Nacionalidad = Convert.ToString(excelSheets[0].Rows[indexRow][10]),
                                NumeroPasaporte = (Convert.ToString(excelSheets[0].Rows[indexRow][11]) == "NULL") ? null : Convert.ToString(excelSheets[0].Rows[indexRow][11]),
                                ReDepartamento = (Convert.ToString(excelSheets[0].Rows[indexRow][19]) == "NULL") ? null : Convert.ToString(excelSheets[0].Rows[indexRow][19]),
                                ReMunicipio = (Convert.ToString(excelSheets[0].Rows[indexRow][20]) == "NULL") ? null : Convert.ToString(excelSheets[0].Rows[indexRow][20]),
                                Celular = (Convert.ToString(excelSheets[0].Rows[indexRow][24]) == "NULL") ? null : Convert.ToString(excelSheets[0].Rows[indexRow][24]),
                                ProGradoAcademico = (Convert.ToString(excelSheets[0].Rows[indexRow][25]) == "NULL") ? null : Convert.ToString(excelSheets[0].Rows[indexRow][25]),
                                ProProfesionUOficio = (Convert.ToString(excelSheets[0].Rows[indexRow][26]) == "NULL") ? null : Convert.ToString(excelSheets[0].Rows[indexRow][26]),
                                ProColegioProfesional = (Convert.ToString(excelSheets[0].Rows[indexRow][27]) == "NULL") ? null : Convert.ToString(excelSheets[0].Rows[indexRow][27]),
                                ProNumeroColegiado = (Convert.ToString(excelSheets[0].Rows[indexRow][28]) == "NULL") ? null : Convert.ToString(excelSheets[0].Rows[indexRow][28]),
                                LabActividadEconomica = (Convert.ToString(excelSheets[0].Rows[indexRow][29]) == "NULL") ? null : Convert.ToString(excelSheets[0].Rows[indexRow][29]),
                                LabEntidad = (Convert.ToString(excelSheets[0].Rows[indexRow][30]) == "NULL") ? null : Convert.ToString(excelSheets[0].Rows[indexRow][30]),
                                LabDependencia = (Convert.ToString(excelSheets[0].Rows[indexRow][31]) == "NULL") ? null : Convert.ToString(excelSheets[0].Rows[indexRow][31]),
                                LabPuestoFuncional = (Convert.ToString(excelSheets[0].Rows[indexRow][33]) == "NULL") ? null : Convert.ToString(excelSheets[0].Rows[indexRow][33]),
                                LabRenglon = (Convert.ToString(excelSheets[0].Rows[indexRow][34]) == "NULL") ? null : Convert.ToString(excelSheets[0].Rows[indexRow][34]),
                                LabEmpresa = (Convert.ToString(excelSheets[0].Rows[indexRow][35]) == "NULL") ? null : Convert.ToString(excelSheets[0].Rows[indexRow][35]),
                                LabTelefono = (Convert.ToString(excelSheets[0].Rows[indexRow][22]) == "NULL") ? null : Convert.ToString(excelSheets[0].Rows[indexRow][22]),
                                isMigratedUser = true


                            };
                            _context.SGPersona.Add(persona);

                            // Saved per row, and success means at least one entry was written.
                            // Detaching keeps the tracker from growing across rows.
                            bool success = _context.SaveChanges() > 0;
                            _context.Entry(persona).State = EntityState.Detached;
                            if (!success)
                            {
                                
                                response = response + String.Format("Error al crear datos de cuenta en la fila {0}", row);

                            }

                            recordsCounter += 1;
                        }

                        catch
                        {
                            // Clearing drops the failed persona, so the next row's SaveChanges
                            // does not retry it. The identity user created above stays in place.
                            _context.ChangeTracker.Clear();
                            response = response + String.Format("Ocurrio un error al guardar los datos revisa que el formato este bien ultima fila guardada {0}", row);

                            
                        }
                    }
                }
                File.Delete(absolutePath);
                // The count is appended after any row errors, and the result is Ok even when some
                // rows were ignored.
                response = response + String.Format("Informacion cargada correctamente registros guardados {0}", recordsCounter);
                return Response<Unit>.Ok(Unit.Value, response);


            }

            /// <summary>
            /// Builds a user DTO. Image is the URL of the first photo marked IsMain, or null when
            /// Fotos is null or has none, and Token comes from TokenService.
            /// </summary>
            private UserDto CreateUserObject(AppUser user)
            {
                return new UserDto
                {
                    Id = user.Id,
                    DisplayName = user.DisplayName,
                    Image = user.Fotos?.FirstOrDefault(x => x.IsMain)?.Url,
                    Token = _tokenService.CreateToken(user),
                    UserName = user.UserName
                };
            }
        }

    }
}
