/*
 * Builds an .xlsx in memory by turning the rows into worksheet XML, adding four fixed package
 * parts that link the workbook to that sheet, and zipping all five into a byte array.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;

namespace Tests
{
    /// <summary>Writes the smallest .xlsx that holds one sheet of rows; numbers are stored as numbers, the rest as text.</summary>
    public static class Spreadsheet
    {
        /// <summary>
        /// Each inner array is one row, and its element at index c goes in column c; rows may
        /// differ in length.
        /// </summary>
        public static byte[] Xlsx(params object[][] rows)
        {
            var sheet = new StringBuilder("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>");
            for (int r = 0; r < rows.Length; r++)
            {
                // Row numbers are 1-based, so rows[0] becomes r="1".
                sheet.Append($"<row r=\"{r + 1}\">");
                for (int c = 0; c < rows[r].Length; c++)
                {
                    // Builds the cell reference from a single letter, so c=2 in rows[0] gives
                    // "C1".
                    var cell = $"{(char)('A' + c)}{r + 1}";
                    // A null writes no cell, so that column is empty. Numbers use the invariant
                    // culture, so 1.5 is written as "1.5" in any locale. Other values are written
                    // as inline strings, with their text XML-escaped so that characters such as &
                    // and < cannot break the markup.
                    sheet.Append(rows[r][c] switch
                    {
                        null => "",
                        int or long or decimal or double => $"<c r=\"{cell}\"><v>{System.Convert.ToString(rows[r][c], System.Globalization.CultureInfo.InvariantCulture)}</v></c>",
                        var text => $"<c r=\"{cell}\" t=\"inlineStr\"><is><t>{SecurityElement.Escape(text.ToString())}</t></is></c>",
                    });
                }
                sheet.Append("</row>");
            }
            sheet.Append("</sheetData></worksheet>");

            // The content types and the two relationship parts point to the paths of the other
            // parts by name, so the names must match exactly.
            var parts = new (string name, string xml)[]
            {
                ("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>"),
                ("_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>"),
                ("xl/workbook.xml", "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"Hoja1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>"),
                ("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>"),
                ("xl/worksheets/sheet1.xml", sheet.ToString()),
            };
            using var stream = new MemoryStream();
            // The inner using closes the archive before ToArray, which completes the zip.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                foreach (var (name, xml) in parts)
                {
                    // Disposing the writer at the end of each pass flushes and closes the entry
                    // before the next CreateEntry. Create mode allows only one open entry at a
                    // time.
                    using var writer = new StreamWriter(zip.CreateEntry(name).Open());
                    writer.Write(xml);
                }
            }
            return stream.ToArray();
        }
    }
}
