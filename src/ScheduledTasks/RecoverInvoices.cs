/*
 * Rebuilds and submits receipts that have no stored PDF. RecoverInvoicesLost gets the lost
 * receipts from the ListLostInvoices handler and writes a PDF for each using the two cell helpers.
 * It posts the file with the Signbox settings as multipart form data, then stores the relative
 * path in CCTRecibo.UrlRecibo. Each receipt has its own try block and its own save, so one failure
 * is logged and skipped while earlier successes stay saved.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using Application.CAT_Convenios;
using Application.DTOs;
using Application.Settings;
using Microsoft.Extensions.Options;
using Persistence;
using iText.IO.Image;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Properties;
using iText.Layout.Borders;

namespace Application.ScheduledTasks
{
    public class RecoverInvoices
    {
    private readonly DataContext _context;
    private readonly HttpClient _client = new HttpClient();
    private readonly DocsSettings _docsSettings;
    private readonly IOptions<Signbox> _signbox;
    
    public RecoverInvoices(DataContext context, IOptions<Signbox> signbox, IOptions<DocsSettings> docsettings)
    {
        _context = context;
        _signbox = signbox;
        _docsSettings = docsettings.Value;

    }

    /// <summary>
    /// Each lost receipt (see ListLostInvoices) gets its PDF: the logo and the receipt number, then
    /// its data. The PDF is filed as CatchReceipts files an upload, under
    /// Recibos/{CUI}/{Cuenta}/{IdRecibo}.pdf, sent to Signbox with the same fields, and UrlRecibo is
    /// set. A receipt that fails stays lost, for the next run.
    /// </summary>
    public void RecoverInvoicesLost()
    {
        // The handler is built by hand and run synchronously, and Options.Create wraps the
        // settings value back into an IOptions for it.
        var invoices = new ListLostInvoices.Handler(_context, Options.Create(_docsSettings), _signbox)
            .Handle(new ListLostInvoices.Query(), CancellationToken.None).GetAwaiter().GetResult().Value;
        foreach (var invoice in invoices)
        {
            try
            {
                // With Directory D, CUI 123, Cuenta 45 and IdRecibo 7, the file is
                // D/Recibos/123/45/7.pdf. CreateDirectory does nothing when the folders already
                // exist, and FileMode.Create overwrites an earlier file.
                string directory = _docsSettings.Directory + "/Recibos/" + invoice.CUI + "/" + invoice.Cuenta;
                System.IO.Directory.CreateDirectory(directory);
                string path = directory + "/" + String.Format("{0}.pdf", invoice.IdRecibo);
                using (var fileStream = new FileStream(path, FileMode.Create))
                {
                    var document = new Document(new PdfDocument(new PdfWriter(fileStream)));
                    var header = new Table(2);
                    // The logo path is relative to the working directory. If the image can't be
                    // read, the exception goes to the catch and the receipt stays lost.
                    header.AddCell(CreateImageCell("./" + _docsSettings.PathFile + "/img/logo.png"));
                    header.AddCell(CreateTextCell("Recibo No. " + invoice.IdRecibo));
                    document.Add(header);
                    var data = new Table(2);
                    // Each pair fills one row, with the label in the first column and the value in
                    // the second. Arancel 1500 becomes "1,500.00" under a culture that uses comma
                    // group separators.
                    foreach (var (label, value) in new[] { ("Nombre", invoice.Nombre), ("CUI", invoice.CUI), ("NIT", invoice.NIT), ("Cuenta", invoice.Cuenta),
                        ("Curso", invoice.Descripcion), ("Código", invoice.Codigo), ("Monto", invoice.Arancel.ToString("N2")) })
                    {
                        data.AddCell(CreateTextCell(label));
                        data.AddCell(CreateTextCell(value));
                    }
                    document.Add(data);
                    // Close finishes writing the PDF, which must happen before the file is
                    // reopened for reading below.
                    document.Close();
                }

                // This using declaration keeps the file open until the end of the try block, so
                // the stream is still readable when PostAsync sends it.
                using var file = File.OpenRead(path);
                var content = new MultipartFormDataContent();
                // URLReceive is joined with no separator, so it needs a trailing slash. With "X/",
                // this field reads X/result/123/45/7.
                content.Add(new StringContent(string.Format("{0}result/{1}/{2}/{3}", _signbox.Value.URLReceive, invoice.CUI, invoice.Cuenta, invoice.IdRecibo)), "url_out");
                content.Add(new StringContent(string.Format("{0}servicelogs/{1:yyyyMMdd}_{2}", _signbox.Value.URLReceive, DateTime.Now, invoice.CUI)), "urlback");
                // The ?? "" sends an empty field for an unset setting instead of passing null to
                // StringContent.
                content.Add(new StringContent(_signbox.Value.Env ?? ""), "env");
                content.Add(new StringContent(_signbox.Value.Username ?? ""), "username");
                content.Add(new StringContent(_signbox.Value.Password ?? ""), "password");
                content.Add(new StringContent(_signbox.Value.Pin ?? ""), "pin");
                content.Add(new StringContent(_signbox.Value.BillingUsername ?? ""), "billing_username");
                content.Add(new StringContent(_signbox.Value.BillingPassword ?? ""), "billing_password");
                content.Add(new StringContent(_signbox.Value.Position ?? ""), "position");
                content.Add(new StringContent(_signbox.Value.Reason ?? ""), "reason");
                content.Add(new StringContent(_signbox.Value.Location ?? ""), "location");
                content.Add(new StringContent(_signbox.Value.Identifier ?? ""), "identifier");
                content.Add(new StringContent("[{\"font\" : [\"Universal\",12],\"align\":\"right\",\"format\": [\"Firmado Digitalmente por $(CN)s\",\"Fecha: $(date)s\"]}]"), "paragraph_format");
                content.Add(new StreamContent(file), "file_in", String.Format("{0}", Guid.NewGuid()));
                // EnsureSuccessStatusCode throws on a non-success status, so the catch runs and
                // UrlRecibo below is not set.
                _client.PostAsync(_signbox.Value.URLAPI, content).GetAwaiter().GetResult().EnsureSuccessStatusCode();

                // The stored path equals the part of the written file's path after Recibos/.
                _context.CCTRecibo.Find(invoice.IdRecibo).UrlRecibo = String.Format("{0}/{1}/{2}.pdf", invoice.CUI, invoice.Cuenta, invoice.IdRecibo);
                _context.SaveChanges();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Recibo {0} no recuperado: {1}", invoice.IdRecibo, ex.Message);
            }
        }
    }
    
     /// <summary>
     /// Builds the logo cell: the image is 60% of the cell width and centred, and the cell has no
     /// border, margin or padding.
     /// </summary>
     private static Cell CreateImageCell(string path)
            {
                var image = new Image(ImageDataFactory.Create(path));
                image.SetWidth(UnitValue.CreatePercentValue(60)).SetHorizontalAlignment(HorizontalAlignment.CENTER).SetMarginTop(3);
                return new Cell()
                    .Add(image)
                    .SetBorder(Border.NO_BORDER).SetMargin(0).SetPadding(0);
            }

    /// <summary>
    /// Used for both labels and values: a right-aligned 12-point paragraph at the top of a cell
    /// that keeps the default border.
    /// </summary>
    private static Cell CreateTextCell(string text)
            {
                var cell = new Cell();

                var paragraph =new Paragraph(text).SetMarginTop(10).SetMarginLeft(15).SetMarginRight(20).SetFontSize(12);
                paragraph.SetTextAlignment(TextAlignment.RIGHT);
                cell.Add(paragraph)
                    .SetVerticalAlignment(VerticalAlignment.TOP);

                return cell;
            }
    }
}
