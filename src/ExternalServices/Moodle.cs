/*
 * Talks to a Moodle site's REST web service at SiteUrl + "/webservice/rest/server.php". The token,
 * the wsfunction name and the reply format go in the query string, and the data goes either in
 * form fields or in extra query parameters. The two user methods first read the person's AppUser
 * email and delegation name through DataContext, then build the same users[0][...] form; they
 * differ only in that creation sends a password and update sends an id. Every call except GetData
 * catches any exception and returns "Error: " plus its message instead of the reply, so callers
 * tell failure by that prefix; GetData throws and parses the enrolled-users list itself. Accounts
 * are created with the DPI as username, which is what searchUserByDpi and GetData match on.
 */
using Application.ExternalServices.DTOs;
using Application.Settings;
using Domain;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using Persistence;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Application.ExternalServices
{
    /// <summary>
    /// Holds no state beyond the injected DataContext and HttpClient, and reads AppSettings.Current
    /// on every call. Each method sends exactly one POST; all but GetData then pause a fixed 0.5 or
    /// 1 second before reading the body.
    /// </summary>
    public class Moodle
    {


        private readonly DataContext _context;
        private readonly HttpClient _httpClient;

        public Moodle(DataContext context, HttpClient httpClient)
        {
             _context = context;
            _httpClient = httpClient;
        }


        /// <summary>
        /// Creates one account through core_user_create_users and returns the reply body unchanged.
        /// Any failure comes back as an "Error: " string instead: no AppUser, a FechaNacimiento
        /// that DateTime.Parse rejects under the current culture, or a non-success status.
        /// </summary>
        public async Task<string> CreateMoodleUser(SGPersona persona, string password = null)
        {
            try
            {

                // Only Email is taken from the AppUser; the DPI serves as both username and
                // idnumber.
                var userQuery = await _context.User.FirstOrDefaultAsync(x => x.Id == persona.AppUserId);
                if (userQuery == null)
                {
                    // Thrown only so the catch below turns it into the reply "Error: AppUser no
                    // encontrado.".
                    throw new Exception("AppUser no encontrado.");
                }

                // Convertir la fecha de nacimiento a DateTime y calcular la edad
                DateTime birthday = DateTime.Parse(persona.FechaNacimiento);

                // Obtener la delegación
                var delegacion = await _context.Delegaciones
                    .Where(w => w.Id == persona.CATDelegacionId)
                    .Select(s => s.Delegacion)
                    .SingleOrDefaultAsync();

                // Datos del usuario a crear en Moodle.
                var username = persona.DPI;
                // Names are sent unchanged; FormUrlEncodedContent encodes them, so accents and
                // spaces need no handling here.
                var firstname = persona.Nombres;
                var lastname = persona.Apellidos;
                // In the form below, institution is LabEmpresa when LabActividadEconomica is
                // exactly "PRI" and LabEntidad otherwise. dlgcn falls back to "Central" when no
                // Delegaciones row matched CATDelegacionId or its name is empty.
                var email = userQuery.Email;

                // Datos a enviar en la petición.
                List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>
                    {
                        { new KeyValuePair<string, string>("users[0][username]", username) },
                        { new KeyValuePair<string, string>("users[0][password]", password) },
                        { new KeyValuePair<string, string>("users[0][firstname]", firstname) },
                        { new KeyValuePair<string, string>("users[0][lastname]", lastname) },
                        { new KeyValuePair<string, string>("users[0][email]", email) },
                        { new KeyValuePair<string, string>("users[0][idnumber]", username) },
                        { new KeyValuePair<string, string>("users[0][institution]", persona.LabActividadEconomica =="PRI" ? persona.LabEmpresa : persona.LabEntidad) },
                        { new KeyValuePair<string, string>("users[0][customfields][0][type]", "genero") },
                        { new KeyValuePair<string, string>("users[0][customfields][0][value]", persona.Genero) },
                        { new KeyValuePair<string, string>("users[0][customfields][1][type]", "edad") },
                        { new KeyValuePair<string, string>("users[0][customfields][1][value]", (DateTime.Today.Year - birthday.Year - (birthday.AddYears(DateTime.Today.Year - birthday.Year) > DateTime.Today ? 1 : 0)).ToString()) },
                        { new KeyValuePair<string, string>("users[0][customfields][2][type]", "comlin") },
                        { new KeyValuePair<string, string>("users[0][customfields][2][value]", persona.ComunidadLinguistica) },
                        { new KeyValuePair<string, string>("users[0][customfields][3][type]", "identidad") },
                        { new KeyValuePair<string, string>("users[0][customfields][3][value]", persona.IdentidadCultural) },
                        { new KeyValuePair<string, string>("users[0][customfields][4][type]", "fecha_ini") },
                        { new KeyValuePair<string, string>("users[0][customfields][4][value]", DateTime.Now.ToString("yyyy-MM-dd")) },
                        { new KeyValuePair<string, string>("users[0][customfields][5][type]", "profile_field_ins") },
                        { new KeyValuePair<string, string>("users[0][customfields][5][value]", "app") },
                        { new KeyValuePair<string, string>("users[0][customfields][6][type]", "phone1") },
                        { new KeyValuePair<string, string>("users[0][customfields][6][value]", persona.Celular) },
                        {new KeyValuePair<string, string>("users[0][customfields][7][type]", "dlgcn") },
                        {new KeyValuePair<string, string>("users[0][customfields][7][value]", string.IsNullOrEmpty(delegacion) ? "Central" : delegacion) }
                    };

                // Enviado solicitud POST.
                var request_url = AppSettings.Current.SiteUrl + "/webservice/rest/server.php" + $"?wstoken={AppSettings.Current.TokenMoodle}&wsfunction=core_user_create_users&moodlewsrestformat=json";
                // The edad field is the whole-year age: the year difference, less one if this
                // year's birthday is still ahead. Someone born in mid-June 24 years ago and asked
                // in March gets 24 - 1 = 23. fecha_ini is always today's local date as yyyy-MM-dd.
                var content = new FormUrlEncodedContent(values);
                // Connection failures and timeouts throw here and reach the catch just like an
                // HTTP error status.
                var response = await _httpClient.PostAsync(request_url, content);

                // Si se recibe un error, debe lanzar un mensaje para captuarlo en el try/catch.
                response.EnsureSuccessStatusCode();
                // Runs only after a success status, since EnsureSuccessStatusCode throws first; it
                // adds one second to every successful create.
                await Task.Delay(1000); // Espera de 1 segundo

                // The body is returned unparsed. A success status alone does not show the account
                // exists, since the service can answer with its own error object, which callers
                // must look for in the JSON.
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception error)
            {
                // Only the message survives; the exception type and stack are dropped, so callers
                // can only check for the "Error: " prefix.
                return "Error: " + error.Message;
            }
        }

          //buscar usuario por dpi
          public async Task<string> searchUserByDpi(string dpi)
          {
              // Looks a user up by username, which holds the DPI for accounts made by
              // CreateMoodleUser. The match uses the text exactly as passed, and the reply is
              // returned unparsed.
              try
              {
                  // The DPI goes into the query string, not the form, so it is encoded by hand. A
                  // space becomes "+" and "&" becomes "%26", which keeps it from splitting the
                  // values[0] parameter.
                  var dpiCodificado = System.Web.HttpUtility.UrlEncode(dpi);
                  // Enviado solicitud POST.
                  var request_url = AppSettings.Current.SiteUrl + "/webservice/rest/server.php" + $"?wstoken={AppSettings.Current.TokenMoodle}&wsfunction=core_user_get_users_by_field&field=username&values[0]=" + dpiCodificado + "&moodlewsrestformat=json";

                    // All parameters ride in the URL, so the POST body is an empty form.
                    var values = new List<KeyValuePair<string, string>>

                    {};

                    var content = new FormUrlEncodedContent(values);

                    var response = await _httpClient.PostAsync(request_url, content);

                  // Si se recibe un error, debe lanzar un mensaje para captuarlo en el try/catch.
                  response.EnsureSuccessStatusCode();
                  // Half-second pause on success only, as in the other calls.
                  await Task.Delay(500); // Espera de 0.5 segundos

                  return await response.Content.ReadAsStringAsync();
              }
              catch (Exception error)
              {
                  return "Error: " + error.Message;
              }
          }

          /// <summary>
          /// Adds one manual enrolment of userid in courseid with roleid. The three ids pass
          /// through as strings with no checks; userid is the service's numeric user id, such as
          /// the "id" GetData reports, not the username.
          /// </summary>
          public async Task<string> enrollStudentToCourse (string roleid, string userid, string courseid){
                try
                {
                    // Enviado solicitud POST.
                    var request_url = AppSettings.Current.SiteUrl + "/webservice/rest/server.php" + $"?wstoken={AppSettings.Current.TokenMoodle}&wsfunction=enrol_manual_enrol_users&moodlewsrestformat=json";

                    // Datos a enviar en la petición.
                    List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>
                            {
                                { new KeyValuePair<string, string>("enrolments[0][roleid]", roleid) },
                                { new KeyValuePair<string, string>("enrolments[0][userid]", userid) },
                                { new KeyValuePair<string, string>("enrolments[0][courseid]", courseid)}
                    };

                    // Unlike the search calls, the data travels in the form body and the URL
                    // carries only the token, function and format.
                    var content = new FormUrlEncodedContent(values);
                
                    var response = await _httpClient.PostAsync(request_url, content);

                    // Si se recibe un error, debe lanzar un mensaje para captuarlo en el try/catch.
                    response.EnsureSuccessStatusCode();
                  await Task.Delay(500); // Espera de 0.5 segundos

                    return await response.Content.ReadAsStringAsync();
                }
                catch (Exception error)
                {
                    return "Error: " + error.Message;
                }
          }
          /// <summary>
          /// Asks gradereport_overview_get_course_grades for the course grades of one user id. The
          /// id is an int, so it goes into the URL without encoding; the reply is returned
          /// unparsed, or as "Error: " plus the message.
          /// </summary>
          public async Task<string> searchGradesByStudentId(int id)
          {
              try
              {
                // Enviado solicitud POST.
                var request_url = AppSettings.Current.SiteUrl + "/webservice/rest/server.php" + $"?wstoken={AppSettings.Current.TokenMoodle}&wsfunction=gradereport_overview_get_course_grades" + $"&userid={id}" + "&moodlewsrestformat=json";

                // Empty form; userid is already in the URL.
                var values = new List<KeyValuePair<string, string>>

                {};

                var content = new FormUrlEncodedContent(values);

                var response = await _httpClient.PostAsync(request_url, content);

                // Si se recibe un error, debe lanzar un mensaje para captuarlo en el try/catch.
                response.EnsureSuccessStatusCode();
                await Task.Delay(500); // Espera de 0.5 segundos

                return await response.Content.ReadAsStringAsync();
              }
              catch (Exception error)
              {
                return "Error: " + error.Message;
              }
          }
       
        //crear curso
        public async Task<string> createCourses(string courseName, int categoryId)
        {
            // Creates one course in category categoryId whose full name, short name and summary
            // are all courseName, and returns the unparsed reply or an "Error: " string.
            try
            {
                // Encoded once and placed three times in the query string. A name like "Curso A&B"
                // becomes "Curso+A%26B", so "&" cannot end a parameter early.
                var nombreCodificado = System.Web.HttpUtility.UrlEncode(courseName);
                // Enviado solicitud POST.
                var request_url = AppSettings.Current.SiteUrl + "/webservice/rest/server.php" + $"?wstoken={AppSettings.Current.TokenMoodle}&wsfunction=core_course_create_courses&courses[0][fullname]="+ nombreCodificado + $"&courses[0][categoryid]={categoryId}&courses[0][shortname]=" + nombreCodificado + "&courses[0][summary]="+nombreCodificado+"&moodlewsrestformat=json";

                // No form fields: everything, including the course data, is in the URL.
                var values = new List<KeyValuePair<string, string>>

                {};

                var content = new FormUrlEncodedContent(values);

                var response = await _httpClient.PostAsync(request_url, content);

                // Si se recibe un error, debe lanzar un mensaje para captuarlo en el try/catch.
                response.EnsureSuccessStatusCode();
                await Task.Delay(500); // Espera de 0.5 segundos

                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception error)
            {
                return "Error: " + error.Message;
            }
        }

    /// <summary>
    /// Updates the account with service id IdUser, using the same fields as CreateMoodleUser minus
    /// the password. Username, idnumber and all eight custom fields are rewritten from the person,
    /// and fecha_ini is reset to today on each call. Failures return "Error: " strings as in
    /// creation.
    /// </summary>
    public async Task<string> updateMoodleUser(SGPersona persona, int IdUser)
    {
        try
        {

            // Same AppUser check as creation; a missing row returns "Error: AppUser no
            // encontrado.".
            var userQuery = await _context.User.FirstOrDefaultAsync(x => x.Id == persona.AppUserId);
            if (userQuery == null)
            {
                throw new Exception("AppUser no encontrado.");
            }
            // Convertir la fecha de nacimiento a DateTime y calcular la edad
            DateTime birthday = DateTime.Parse(persona.FechaNacimiento);

            // Obtener la delegación
            var delegacion = await _context.Delegaciones
                .Where(w => w.Id == persona.CATDelegacionId)
                .Select(s => s.Delegacion)
                .SingleOrDefaultAsync();

            // Datos del usuario a actualizar en Moodle.
            var username = persona.DPI;
            var firstname = persona.Nombres;
            var lastname = persona.Apellidos;
            // As in creation, institution follows LabActividadEconomica == "PRI" and dlgcn falls
            // back to "Central". edad is recomputed from FechaNacimiento on every update.
            var email = userQuery.Email;

            // Datos a enviar en la petición.
            List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>
                {
                    { new KeyValuePair<string, string>("users[0][id]", IdUser.ToString()) },
                    { new KeyValuePair<string, string>("users[0][username]", username) },
                    { new KeyValuePair<string, string>("users[0][firstname]", firstname) },
                    { new KeyValuePair<string, string>("users[0][lastname]", lastname) },
                    { new KeyValuePair<string, string>("users[0][email]", email) },
                    { new KeyValuePair<string, string>("users[0][idnumber]", username) },
                    { new KeyValuePair<string, string>("users[0][institution]", persona.LabActividadEconomica =="PRI" ? persona.LabEmpresa : persona.LabEntidad) },
                        { new KeyValuePair<string, string>("users[0][customfields][0][type]", "genero") },
                        { new KeyValuePair<string, string>("users[0][customfields][0][value]", persona.Genero) },
                        { new KeyValuePair<string, string>("users[0][customfields][1][type]", "edad") },
                        { new KeyValuePair<string, string>("users[0][customfields][1][value]", (DateTime.Today.Year - birthday.Year - (birthday.AddYears(DateTime.Today.Year - birthday.Year) > DateTime.Today ? 1 : 0)).ToString()) },
                        { new KeyValuePair<string, string>("users[0][customfields][2][type]", "comlin") },
                        { new KeyValuePair<string, string>("users[0][customfields][2][value]", persona.ComunidadLinguistica) },
                        { new KeyValuePair<string, string>("users[0][customfields][3][type]", "identidad") },
                        { new KeyValuePair<string, string>("users[0][customfields][3][value]", persona.IdentidadCultural) },
                        { new KeyValuePair<string, string>("users[0][customfields][4][type]", "fecha_ini") },
                        { new KeyValuePair<string, string>("users[0][customfields][4][value]", DateTime.Now.ToString("yyyy-MM-dd")) },
                        { new KeyValuePair<string, string>("users[0][customfields][5][type]", "profile_field_ins") },
                        { new KeyValuePair<string, string>("users[0][customfields][5][value]", "app") },
                        { new KeyValuePair<string, string>("users[0][customfields][6][type]", "phone1") },
                        { new KeyValuePair<string, string>("users[0][customfields][6][value]", persona.Celular) },
                        {new KeyValuePair<string, string>("users[0][customfields][7][type]", "dlgcn") },
                        {new KeyValuePair<string, string>("users[0][customfields][7][value]", string.IsNullOrEmpty(delegacion) ? "Central" : delegacion) }

                };

            // Enviado solicitud POST.
            var request_url = AppSettings.Current.SiteUrl + "/webservice/rest/server.php" + $"?wstoken={AppSettings.Current.TokenMoodle}&wsfunction=core_user_update_users&moodlewsrestformat=json";
            var content = new FormUrlEncodedContent(values);
            var response = await _httpClient.PostAsync(request_url, content);

            // Si se recibe un error, debe lanzar un mensaje para captuarlo en el try/catch.
            response.EnsureSuccessStatusCode();
            // One-second pause on success, matching creation.
            await Task.Delay(1000); // Espera de 1 segundo

            return await response.Content.ReadAsStringAsync();
        }
        catch (Exception error)
        {
            return "Error: " + error.Message;
        }
    }

        /// <summary>
        /// The report rows of one enrolment: the users enrolled in the Moodle course whose username is
        /// the enrolled person's DPI. Column a holds course, enrolment, report row, username, full
        /// name and Moodle user id, separated by "&lt;/br&gt;"; b to f hold username, first name,
        /// last name, email and idnumber. Unlike the other calls, a failure throws.
        /// </summary>
        public async Task<List<ReportRow<string, string, string, string, string, string>>> GetData(int courseId, int enrollmentId, int reportEnrollmentId)
        {
            // SingleAsync throws unless exactly one SGPersona shares the enrolment's AppUserId. It
            // also throws when no enrolment has that id, as nothing joins.
            var dpi = await _context.CATInscripciones.Where(x => x.Id == enrollmentId)
                .Join(_context.SGPersona, i => i.AppUserId, p => p.AppUserId, (i, p) => p.DPI)
                .SingleAsync();

            var request_url = AppSettings.Current.SiteUrl + "/webservice/rest/server.php" + $"?wstoken={AppSettings.Current.TokenMoodle}&wsfunction=core_enrol_get_enrolled_users&courseid={courseId}&moodlewsrestformat=json";
            var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>());
            var response = await _httpClient.PostAsync(request_url, content);
            response.EnsureSuccessStatusCode();

            // A Moodle exception comes back as an object instead of a list, and throws here.
            var users = JArray.Parse(await response.Content.ReadAsStringAsync());
            // The username match is exact and case-sensitive, so the result is usually zero or one
            // row. For courseId 7, enrollmentId 12 and reportEnrollmentId 3, column a starts
            // "Curso: 7</br>Inscripcion: 12</br>Reporte: 3</br>Usuario: ...". A JSON property
            // missing from a user makes its column null.
            return users.Where(u => (string)u["username"] == dpi)
                .Select(u => new ReportRow<string, string, string, string, string, string>
                {
                    a = string.Join("</br>", $"Curso: {courseId}", $"Inscripcion: {enrollmentId}", $"Reporte: {reportEnrollmentId}",
                        $"Usuario: {u["username"]}", $"Nombre: {u["fullname"]}", $"IdUsuario:{u["id"]}"),
                    b = (string)u["username"],
                    c = (string)u["firstname"],
                    d = (string)u["lastname"],
                    e = (string)u["email"],
                    f = (string)u["idnumber"]
                }).ToList();
        }

        /// <summary>
        /// Removes one enrolment through core_enrol_unenrol_user_enrolment. It sends the same
        /// enrolments[0] roleid, userid and courseid fields as enrollStudentToCourse, and returns
        /// the reply unparsed or an "Error: " string.
        /// </summary>
        public async Task<string> unEnrollStudentToCourse(string roleid, string userid, string courseid)
        {
            try
            {
                // Enviado solicitud POST.
                var request_url = AppSettings.Current.SiteUrl + "/webservice/rest/server.php" + $"?wstoken={AppSettings.Current.TokenMoodle}&wsfunction=core_enrol_unenrol_user_enrolment&moodlewsrestformat=json";

                // Datos a enviar en la petición.
                List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>
                            {
                                { new KeyValuePair<string, string>("enrolments[0][roleid]", roleid) },
                                { new KeyValuePair<string, string>("enrolments[0][userid]", userid) },
                                { new KeyValuePair<string, string>("enrolments[0][courseid]", courseid)}
                    };

                var content = new FormUrlEncodedContent(values);

                var response = await _httpClient.PostAsync(request_url, content);

                // Si se recibe un error, debe lanzar un mensaje para captuarlo en el try/catch.
                response.EnsureSuccessStatusCode();
                // Half-second pause on success, as in enrolment.
                await Task.Delay(500); // Espera de 0.5 segundos

                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception error)
            {
                return "Error: " + error.Message;
            }
        }
    }
}
