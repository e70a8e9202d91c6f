/*
 * Defines a parameterless MediatR query whose handler answers with a Result wrapping a list of
 * LostInvoices. The handler keeps the data context, the DocsSettings and Signbox options, and an
 * HttpClient, along with two static helpers that build iText table cells for a PDF layout.
 */
using MediatR;
using Persistence;
using System.Collections.Generic;
using Domain;
using System.Net.Http;
using Microsoft.Extensions.Options;
using Application.Settings;
using iText.Layout.Element;
using iText.Layout.Properties;
using iText.Layout.Borders;
using iText.IO.Image;
using System;
using System.IO;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;
using Application.Core;
using Application.DTOs;

namespace Application.CAT_Convenios
{
    public partial class ListLostInvoices
    {
        public class Query : IRequest<Result<List<LostInvoices>>>
        {
        }
        public partial class Handler : IRequestHandler<Query, Result<List<LostInvoices>>>
        {
            private readonly DataContext _context;
            private readonly IOptions<DocsSettings> _docsSettings;
            private readonly IOptions<Signbox> _signbox;
            /// <summary>
            /// This HttpClient is created with each handler instance rather than injected.
            /// </summary>
            private readonly HttpClient _client = new HttpClient();

            public Handler(DataContext context, IOptions<DocsSettings> docsSettings, IOptions<Signbox> signbox)
            {
                _context = context;
                _docsSettings = docsSettings;
                _signbox = signbox;
            }

            /// <summary>
            /// Loads the image at path into a cell with no border, margin or padding. The image is
            /// 60% of the available width, centered, with a 3-point top margin.
            /// </summary>
            static Cell CreateImageCell(string path)
            {
                Image img = new Image(ImageDataFactory.Create(path)).SetWidth(UnitValue.CreatePercentValue(60)).SetHorizontalAlignment(HorizontalAlignment.CENTER).SetMarginTop(3);

                return new Cell().Add(img)
                    .SetBorder(Border.NO_BORDER)
                    .SetMargin(0f)
                    .SetPadding(0f);
            }

            /// <summary>
            /// Makes a cell whose text is 12-point and right-aligned, with margins of 10 top, 15
            /// left and 20 right, and content placed at the top of the cell.
            /// </summary>
            static Cell CreateTextCell(String text)
            {
                Cell cell = new Cell();
                Paragraph paragraph = new Paragraph(text).SetMarginTop(10).SetMarginLeft(15).SetMarginRight(20).SetFontSize(12); ;
                paragraph.SetTextAlignment(TextAlignment.RIGHT);
                cell.Add(paragraph).SetVerticalAlignment(VerticalAlignment.TOP);
                return cell;
            }
        }
    }
}
