// Stands in for the Signbox digital-signature service that the receipts are sent to
// (src/CATDocumentos/CatchReceipts.cs and src/ScheduledTasks/RecoverInvoices.cs post to the
// setting Signbox:URLAPI). POST /signbox/sign takes the multipart upload, its form fields and the
// PDF in "file_in", keeps them in memory and answers success; without a file it answers 400.
// GET /signbox/uploads lists what it kept (fields, file name and length, in order from 0), and
// GET /signbox/uploads/{n}/file gives back the file of upload n.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIns
{
    public static class Signbox
    {
        private record Upload(Dictionary<string, string> Fields, string FileName, byte[] File);

        public static void Map(WebApplication app)
        {
            var uploads = new List<Upload>();

            app.MapPost("/signbox/sign", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var file = form.Files["file_in"];
                if (file == null)
                    return Results.BadRequest(new { status = "error", message = "file_in is missing" });
                using var stream = new MemoryStream();
                await file.CopyToAsync(stream);
                lock (uploads)
                {
                    uploads.Add(new Upload(form.ToDictionary(f => f.Key, f => f.Value.ToString()), file.FileName, stream.ToArray()));
                    return Results.Ok(new { status = "ok", id = uploads.Count - 1 });
                }
            });

            app.MapGet("/signbox/uploads", () =>
            {
                lock (uploads)
                    return uploads.Select((u, i) => new { id = i, fields = u.Fields, fileName = u.FileName, length = u.File.Length }).ToList();
            });

            app.MapGet("/signbox/uploads/{n:int}/file", (int n) =>
            {
                lock (uploads)
                    return n < uploads.Count ? Results.File(uploads[n].File, "application/pdf") : Results.NotFound();
            });
        }
    }
}
