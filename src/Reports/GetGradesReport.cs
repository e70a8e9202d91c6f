/*
 * Builds a grades report by joining enrollment rows from the database with grades from an outside
 * grading service. For each enrollment it asks Moodle for report rows and pulls a numeric person
 * Id out of each row's text. It then posts a form with that Id, the course code, start year and
 * course prefix to the grading service. When the reply echoes the same Id, the grade is kept.
 * There is at most one entry per enrollment, and a later match replaces an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Application.Core;
using Application.DTOs;
using Application.ExternalServices;
using Application.ExternalServices.DTOs;
using Application.Settings;
using Domain.Procedure;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Persistence;


namespace Application.Reports
{
    /// <summary>
    /// Id is the ReportEnrollmentId; Nota is the grade text exactly as the service returned it.
    /// </summary>
    public class GradesReportRes
    {
        public int Id { get; set; }
        public string NombreCompleto { get; set; }
        public string Nota { get; set; }
        public string Curso { get; set; }
        public string Edicion { get; set; }
    }
    public class GradesReport
    {
        public class Command : IRequest<Result<List<GradesReportRes>>>
        {
            public string Search { get; set; }
        }
        public class Handler : IRequestHandler<Command, Result<List<GradesReportRes>>>
        {
            private readonly DataContext _context;
            private readonly Moodle _moodle;
            public Handler(DataContext context, Moodle moodle)
            {
                _context = context;
                _moodle = moodle;
            }

            public async Task<Result<List<GradesReportRes>>> Handle(GradesReport.Command request, CancellationToken cancellationToken)
            {
                List<ReportRow<string, string, string, string, string, string>> data = new List<ReportRow<string, string, string, string, string, string>>();
                List<GradesReportRes> calificationReports = new List<GradesReportRes>();

                // All enrollments are loaded at once; the Moodle and grading calls are then made
                // one enrollment and one row at a time.
                var list = await _context.Database.SqlQuery<ReportEnrollment>
                    ($"select * from dbo.procEnrollmentReport()")
                    .ToListAsync(cancellationToken);

                foreach (var item in list)
                {
                    // Only the Moodle call is guarded: any exception from it turns into an empty
                    // row list, so that enrollment adds nothing.
                    try
                    {
                        data = await _moodle.GetData(item.CourseId, item.EnrollmentId, item.ReportEnrollmentId);
                    }
                    catch (Exception)
                    {
                        data = new List<ReportRow<string, string, string, string, string, string>>();
                    }

                    foreach (var item2 in data)
                    {
                        // Takes the sixth piece of the "</br>"-separated text and drops its first
                        // ten characters. For example, a sixth piece "ABCDEFGHIJ42" gives Id 42. A
                        // shorter text throws here, outside the try block.
                        int Id = Convert.ToInt32((item2.a.Split("</br>")[5]).Substring(10));
                        string url = AppSettings.Current.GradesUrl;
                        // The Id is zero-padded to 13 digits (42 becomes "0000000000042"). The
                        // year is the third "/" part of the start date's text, so "15/03/2023
                        // 00:00:00" gives "2023" under a day/month/year culture. The prefix is
                        // CodigoIns without its last eight characters.
                        string postData = $"function=Calificaciones&token={AppSettings.Current.GradesToken}&DNI={Id.ToString("0000000000000")}&NomCompleto=&CursoID={item.Code}&AnioInicioCurso={item.fechaini.ToString().Split(" ")[0].Split("/")[2]}&PrefCurso={item.CodigoIns.Substring(0, item.CodigoIns.Length - 8)}&EvalID=0";
                        string data2 = await CallMiAutoevaluacion(url, postData);
                        CalificationResponse dataResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<CalificationResponse>(data2);
                        // The reply is expected to look like "x-42-85": the second dash part must
                        // equal the Id, and the third becomes the grade.
                        if (Convert.ToInt32(dataResponse.response.Split("-")[1]) == Id)
                        {
                            GradesReportRes calificationReport = new GradesReportRes();
                            // Removing the earlier entry keeps one result per enrollment, so the
                            // last matching row wins.
                            if (calificationReports.Exists(x => x.Id == item.ReportEnrollmentId))
                            {
                                calificationReports.RemoveAll(x => x.Id == item.ReportEnrollmentId);
                            }




                            calificationReport.Id = item.ReportEnrollmentId;
                            calificationReport.NombreCompleto = item.FullName;
                            calificationReport.Nota = dataResponse.response.Split("-")[2];
                            calificationReport.Curso = item.CourseName;
                            calificationReport.Edicion = item.NumberEdition;
                            calificationReports.Add(calificationReport);
                        }
                    }
                    
                }

                return Result<List<GradesReportRes>>.Success(calificationReports);
            }

            /// <summary>
            /// Static, so one client and its connections are shared by every handler instance.
            /// </summary>
            private static readonly HttpClient _httpClient = new HttpClient();

            /// <summary>Posts the form text to the grading service and returns the body of its answer.</summary>
            private async Task<string> CallMiAutoevaluacion(string url, string postData)
            {
                var content = new StringContent(postData, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
                var response = await _httpClient.PostAsync(url, content);
                return await response.Content.ReadAsStringAsync();
            }
        }
    }
}
