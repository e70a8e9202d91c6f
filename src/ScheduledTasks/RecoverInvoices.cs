using System.Net.Http;
using Application.DTOs;
using Application.Settings;
using Microsoft.Extensions.Options;
using Persistence;
using iText.IO.Image;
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
     /// Builds a borderless cell with the image at 60 percent of the available width, centred, with
     /// no cell margin or padding.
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
    /// Builds a top-aligned cell whose text is right-aligned at size 12, with margins of 10 above,
    /// 15 left and 20 right.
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
