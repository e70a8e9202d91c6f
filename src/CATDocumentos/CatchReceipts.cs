/*
 * Stores an uploaded receipt file, sends it to an external signing service, and records where the
 * signed receipt will be found. Handle checks the receipt, the upload and the applicant in turn,
 * writes the file under the documents directory, and posts it with the Signbox settings as a
 * multipart form. Only after a successful response does it set UrlRecibo and save. UrlRecibo stays
 * null after any earlier failure, so the same receipt can be submitted again.
 */
using AutoMapper;
using Domain;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Persistence;
using System.Net.Http;
using Application.Core;
using System;
using System.IO;
using System.Linq;
using Application.Settings;
using Microsoft.Extensions.Options;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using GeneradorCybersource;
using Application.DTOs;

namespace Application.CATDocumentos
{
    public class CatchReceipts
    {
        public CatchReceipts()
        {
        }
        public class Command : IRequest<Response<Unit>>
        {
			/// <summary>
			/// The receipt content to store and sign. A null or zero-length upload is rejected.
			/// </summary>
			public IFormFile File {get; set;}
			public int IdRecibo {get; set; }
			public string CUI {get; set; }
			public string Edition {get; set; }
			public string CourseName { get; set; }
		}
		public class Handler : IRequestHandler<Command, Response<Unit>>
		{
			private readonly DataContext _context;
			private readonly DocsSettings _docsSettings;
			public readonly IWebHostEnvironment _host;
			private readonly IOptions<Signbox> _signbox;
			private readonly HttpClient _client = new HttpClient();
			public Handler(DataContext context, IOptions<DocsSettings> docSettings, IWebHostEnvironment webhost, IOptions<Signbox> signbox)
			{
				_context = context;
				_docsSettings = docSettings.Value;
				_host = webhost;
				_signbox = signbox;
			}

			public async Task<Response<Unit>> Handle(Command request, CancellationToken cancellationToken)
			{
				// Checks run in this order: the receipt must exist, a non-empty file must be sent,
				// and UrlRecibo must still be null. A receipt whose URL is already set cannot be
				// replaced.
				var recibo = await _context.CCTRecibo.Where(x => x.Id_Recibo == request.IdRecibo).FirstOrDefaultAsync();
				if (recibo == null){
                	return Response<Unit>.Fail(Unit.Value,"Recibo no encontrado");
				}
                else if(request.File==null || request.File.Length < 1){
                	return Response<Unit>.Fail(Unit.Value,"Debe de enviar un archivo ");
				}
                else if(recibo.UrlRecibo != null){
                	return Response<Unit>.Fail(Unit.Value,"El recibo ya se encuentra generado y validado");
				}
                // The applicant is the person whose AppUserId equals the receipt's IdCliente. That
                // person's DPI names the storage folder.
                var persona = await _context.SGPersona.Where(x => x.AppUserId == recibo.IdCliente).FirstOrDefaultAsync();
                if(persona == null){
                	return Response<Unit>.Fail(Unit.Value,"Informacion de solicitante no encontrada");
				}
                // Files go to Directory/Recibos/{DPI}/{Cuenta}. CreateDirectory does nothing if
                // the folder already exists.
                string directory1 = $"/Recibos/"+persona.DPI+"/"+recibo.Cuenta;
                string directory2 = _docsSettings.Directory+directory1;
                System.IO.Directory.CreateDirectory(directory2);
                // GetFileName keeps only the name part of the client-supplied file name. The
                // upload is written under that name, then renamed to {IdRecibo}.pdf, overwriting
                // any copy left by an earlier attempt.
                var fileName = Path.GetFileName(request.File.FileName);
                using (var fileStream = new FileStream(Path.Combine(directory2, fileName), FileMode.Create))
                    
                request.File.CopyTo(fileStream);
                var path = directory2+"/"+fileName;
                var newpath = directory2+"/"+String.Format("{0}.pdf",request.IdRecibo);
                System.IO.File.Move(path,newpath,true);
                var file_in_nombre = String.Format("{0}",Guid.NewGuid());
                using var content = new MultipartFormDataContent();
                // Tells the service where to deliver the result (URLReceive plus
                // result/{CUI}/{Edition}/{IdRecibo}) and where to send logs, with the log name
                // built from today's date and the CUI.
                content.Add(new StringContent(string.Format("{0}result/{1}/{2}/{3}", _signbox.Value.URLReceive, request.CUI, request.Edition, request.IdRecibo)), "url_out");
                content.Add(new StringContent(string.Format("{0}servicelogs/{1:yyyyMMdd}_{2}", _signbox.Value.URLReceive, DateTime.Now, request.CUI)), "urlback");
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
                // The upload is read again from the form file, not from the saved copy, and is
                // sent under a random GUID name.
                content.Add(new StreamContent(request.File.OpenReadStream()), "file_in", file_in_nombre);
                using var response = await _client.PostAsync(_signbox.Value.URLAPI, content);
                if(!response.IsSuccessStatusCode){
                	return Response<Unit>.Fail(Unit.Value,"El servicio de firma rechazo el recibo");
				}
				// For IdRecibo 15, CUI A and Edition B, this stores A/B/15.pdf. That is a relative
				// path, laid out differently from the local storage folder.
				recibo.UrlRecibo = String.Format("{0}/{1}/{2}.pdf", request.CUI, request.Edition, request.IdRecibo);
                await _context.SaveChangesAsync();
				return Response<Unit>.Ok(Unit.Value,"Archivo generado correctamente");
            }
        }
    }
}
