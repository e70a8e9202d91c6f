/*
 * Builds a grade report PDF for one course on top of a template file and returns its bytes. The
 * template is copied into memory and passed once through a PdfDocument. Its resulting bytes are
 * then reopened as the base of a second PdfDocument that writes to a separate output stream. A
 * layout Document adds a term header from CATCursos joined to CATTrimestres. When VStudentsGrades
 * has rows for the course, it also adds the course title, dates, hours, a ten-column grade table
 * and a signature footer. Closing the Document finishes the output, and its bytes are returned in
 * a Success result.
 */
using Application.Core;
using Application.Settings;
using iText.IO.Font.Constants;
using iText.IO.Image;
using iText.Kernel.Colors;
using iText.Kernel.Font;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Extgstate;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Persistence;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace Application.CATCurso
{
    public class PDFStudentsGrade
    {
        public class Query : IRequest<Result<byte[]>>
        {
            public int CourseId { get; set; }
        }
        public class Handler : IRequestHandler<Query, Result<byte[]>>
        {
            private readonly DataContext _context;
            private readonly DocsSettings _docsSettings;
            public Handler(DataContext context, IOptions<DocsSettings> docsettings)
            {
                _context = context;
                _docsSettings = docsettings.Value;
            }
            public async Task<Result<byte[]>> Handle(Query request, CancellationToken cancellationToken)
            {
                using (var streamPdf = new MemoryStream())
                {
                    // The path is relative to the process working directory, under the configured
                    // PathFile folder. A missing file makes the FileStream constructor throw, and
                    // nothing here catches it.
                    var sourceCert = "./" + _docsSettings.PathFile + "/img/Certificate.pdf";
                    var memoryStream = new MemoryStream();
                    using (MemoryStream msreader = new MemoryStream())
                    {
                        using (FileStream fs = new FileStream(sourceCert, FileMode.Open, FileAccess.Read))
                        {
                            fs.CopyTo(memoryStream);
                        }
                        // Back to the start, where the reader looks for the PDF header.
                        memoryStream.Position = 0;

                        PdfDocument pdf = new PdfDocument(new PdfReader(memoryStream), new PdfWriter(memoryStream));

                        pdf.Close();
                        // Copies the bytes present once the first document has closed. The second
                        // document reads this copy and writes to output, a different stream.
                        byte[] allbytes = memoryStream.ToArray();
                        // Holds the finished PDF. It is closed together with the document at the
                        // end, but its bytes stay readable through ToArray.
                        MemoryStream output = new MemoryStream();
                        PdfReader reader = new PdfReader(new MemoryStream(allbytes));
                        PdfDocument document = new PdfDocument(reader, new PdfWriter(output));
                        // Layout elements added through doc are written into the second document,
                        // which starts from the template's content.
                        Document doc = new Document(document);


                        // The header joins the course's Certificacion to CATTrimestres.Id; if no
                        // row matches, header is null and the paragraph is left empty.
                        string header = await (from t in _context.CATCursos
                                               join x in _context.CATTrimestres
                                               on t.Certificacion equals x.Id
                                               where t.Id == request.CourseId
                                               select x.Nombre + " " + x.Year).FirstOrDefaultAsync();

                        // Set in 15 point Helvetica, centred and black, with a 55-point top
                        // margin. This paragraph is added whether or not the course has students.
                        Paragraph pHeaderSchedule = new Paragraph(header ?? string.Empty);
                        PdfFont fontA = PdfFontFactory.CreateFont(StandardFonts.HELVETICA);
                        pHeaderSchedule.SetFont(fontA);
                        pHeaderSchedule.SetFontSize(15);
                        pHeaderSchedule.SetTextAlignment(TextAlignment.CENTER);
                        pHeaderSchedule.SetFontColor(ColorConstants.BLACK);
                        pHeaderSchedule.SetMarginTop(55f);
                        doc.Add(pHeaderSchedule);

                        // Holds every grade row of the course. Whether it is empty decides if the
                        // body below is drawn, and its order sets the row numbering.
                        var PdfCourseTable = await _context.VStudentsGrades.Where(x => x.CourseId == request.CourseId).ToListAsync();

                        // Course-level values are read from one row of the same view, with no
                        // ordering. When the course has no rows, the tuple holds default values,
                        // but they are used only inside the block that requires rows.
                        var (CourseName, TotalMax, StartDate, EndDate, firstName, lastName, FechaDeEmision) = await (from VC in _context.VStudentsGrades
                                                                                                                     where VC.CourseId == request.CourseId
                                                                                                                     select new
                                                                                                                     {
                                                                                                                         VC.CourseName,
                                                                                                                         VC.TotalMax,
                                                                                                                         VC.StartDate,
                                                                                                                         VC.EndDate,
                                                                                                                         VC.Catedratico_firstName,
                                                                                                                         VC.Catedratico_lastName,
                                                                                                                         VC.FechaDeEmision
                                                                                                                     }).Select(x => ValueTuple.Create(x.CourseName, x.TotalMax, x.StartDate, x.EndDate, x.Catedratico_firstName, x.Catedratico_lastName, x.FechaDeEmision)).FirstOrDefaultAsync();

                        // The block of title, dates, table and footer is written once when the
                        // course has students; with no students the PDF gets only the header.
                        if (PdfCourseTable.Any())
                        {
                            // Shows the course name in 25 point Helvetica, blue and centred, 90
                            // points below the header.
                            Paragraph pDescriptionTitle = new Paragraph(CourseName);
                            PdfFont fontC = PdfFontFactory.CreateFont(StandardFonts.HELVETICA);
                            pDescriptionTitle.SetFont(fontC);
                            pDescriptionTitle.SetFontSize(25);
                            pDescriptionTitle.SetFontColor(ColorConstants.BLUE);
                            pDescriptionTitle.SetTextAlignment(TextAlignment.CENTER);
                            pDescriptionTitle.SetMarginTop(90f);
                            doc.Add(pDescriptionTitle);

                            // Prints both dates as day/month/year with two-digit day and month,
                            // joined by two spaces, "al", and two more spaces.
                            var contentCourseData = StartDate.ToString("dd/MM/yyyy") + "  al  " + EndDate.ToString("dd/MM/yyyy");

                            Paragraph pCourseData = new Paragraph(contentCourseData);
                            PdfFont fontAA = PdfFontFactory.CreateFont(StandardFonts.HELVETICA);
                            pCourseData.SetFont(fontAA);
                            pCourseData.SetFontSize(15);
                            pCourseData.SetFontColor(ColorConstants.BLACK);
                            pCourseData.SetTextAlignment(TextAlignment.CENTER);
                            pCourseData.SetMarginTop(50f);
                            doc.Add(pCourseData);

                            // TotalMax is printed with its default ToString formatting as the
                            // number of hours.
                            var contentDuration = "Duración del curso en horas: " + TotalMax.ToString();
                            Paragraph pCourseDuration = new Paragraph(contentDuration);
                            PdfFont font1 = PdfFontFactory.CreateFont(StandardFonts.HELVETICA);
                            pCourseDuration.SetFont(font1);
                            pCourseDuration.SetFontSize(12);
                            pCourseDuration.SetFontColor(ColorConstants.BLACK);
                            pCourseDuration.SetTextAlignment(TextAlignment.CENTER);
                            pCourseDuration.SetMarginTop(20f);
                            doc.Add(pCourseDuration);

                            // Ten relative widths, one for each header and for each cell of a
                            // student row. They sum to 305, so the name column gets 100/305, about
                            // 32.8 percent, and each of the last four columns gets about 6.6
                            // percent.
                            var arrayCellWidth = new float[] { 25, 100, 25, 25, 25, 25, 20, 20, 20, 20 };
                            Table pdfTableStudent = new Table(UnitValue.CreatePercentArray(arrayCellWidth));
                            pdfTableStudent.SetHorizontalAlignment(HorizontalAlignment.CENTER);
                            var strEncabezados = new string[] { "No", "Nombre", "Módulo I", "Módulo II", "Módulo III", "Módulo IV", "Asistencia", "Complemento", "Total", "Estado" };

                            // Each header goes in a cell with a light background colour, with 10
                            // points of padding above and below its text.
                            foreach (var row in strEncabezados)
                            {
                                Cell headerTable = new Cell();
                                headerTable.SetHorizontalAlignment(HorizontalAlignment.CENTER);
                                headerTable.SetBackgroundColor(new DeviceRgb(243, 236, 246));


                                Paragraph headertext = new Paragraph(row)
                                                           .SetTextAlignment(TextAlignment.CENTER)
                                                           .SetPaddingTop(10)
                                                           .SetPaddingBottom(10)
                                                           .SetBorderTop(iText.Layout.Borders.Border.NO_BORDER)
                                                           .SetHorizontalAlignment(HorizontalAlignment.CENTER);
                                pdfTableStudent.AddCell(headerTable.Add(headertext));
                            }
                            // Running number for the No column, starting at 1.
                            int conteo = 1;
                            // Each student adds exactly ten cells in header order, so the
                            // ten-column table wraps them into one row. Adding or removing a
                            // column means changing the widths, the headers and these cells
                            // together.
                            PdfCourseTable.ForEach(x =>
                            {
                                pdfTableStudent.AddCell(conteo.ToString());
                                pdfTableStudent.AddCell(x.FirstName + " " + x.LastName);
                                pdfTableStudent.AddCell(x.ModuleI.ToString());
                                pdfTableStudent.AddCell(x.ModuleII.ToString());
                                pdfTableStudent.AddCell(x.ModuleIII.ToString());
                                pdfTableStudent.AddCell(x.ModuleIV.ToString());
                                pdfTableStudent.AddCell(x.Attendance.ToString());
                                pdfTableStudent.AddCell(x.Complement.ToString());
                                pdfTableStudent.AddCell(x.TotalSum.ToString());
                                pdfTableStudent.AddCell(x.IsApproved.ToString());
                                conteo += 1;
                            });
                            doc.Add(pdfTableStudent);

                            // Three borderless cells: an access-code label, the issue date, and a
                            // signature line above the professor's name.
                            Table tableFooter = new Table(3);
                            tableFooter.SetHorizontalAlignment(HorizontalAlignment.CENTER);

                            Cell leftCellFooter = new Cell();

                            leftCellFooter.Add(new Paragraph("Código de acceso: "));
                            leftCellFooter.SetHorizontalAlignment(HorizontalAlignment.LEFT);
                            leftCellFooter.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

                            Cell centerCellFooter = new Cell();
                            // The issue date comes from the same view row as the course values
                            // read above.
                            centerCellFooter.Add(new Paragraph("Emitido el " + FechaDeEmision.ToString()));
                            centerCellFooter.SetHorizontalAlignment(HorizontalAlignment.CENTER);
                            centerCellFooter.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

                            Cell rightCellFooter = new Cell();
                            // The newline puts the professor's name under the underscore line. The
                            // first and last names come from the same row as the other course
                            // values.
                            rightCellFooter.Add(new Paragraph("________________________\n Catedrático: " + firstName + " " + lastName).SetHorizontalAlignment(HorizontalAlignment.CENTER));
                            rightCellFooter.SetHorizontalAlignment(HorizontalAlignment.CENTER);
                            rightCellFooter.SetBorder(iText.Layout.Borders.Border.NO_BORDER);

                            tableFooter.AddCell(leftCellFooter);
                            tableFooter.AddCell(centerCellFooter);
                            tableFooter.AddCell(rightCellFooter);

                            doc.Add(tableFooter);
                        }
                        // Closing the Document closes the second PdfDocument and its writer, which
                        // completes the PDF in output. Reading output before this point would give
                        // an incomplete file.
                        doc.Close();
                        return Result<byte[]>.Success(output.ToArray());
                    }
                }
            }
        }
    }
}
