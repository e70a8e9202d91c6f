// Stands in for the Moodle web service (REST protocol, JSON format) that
// src/ExternalServices/Moodle.cs calls at {SiteUrl}/webservice/rest/server.php. Users, courses,
// enrolments and grades live in memory; ids are handed out in order from 1. Arguments are read
// from the query string and the form body alike, in Moodle's indexed form (users[0][username]).
// A failed call answers 200 with an exception object, as Moodle does. Course ids in enrolments and
// grades are taken as sent (the program uses its edition ids there).
// Besides the web service: GET /moodle/state reads the whole state, and
// POST /moodle/grades {username or userid, courseid, grade} sets a user's grade in a course.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandIns
{
    public class MoodleStandIn
    {
        public class User
        {
            public int id { get; set; }
            public string username { get; set; }
            public string firstname { get; set; }
            public string lastname { get; set; }
            public string email { get; set; }
            public string idnumber { get; set; }
            public string institution { get; set; }
            public List<CustomField> customfields { get; set; } = new();
        }

        public record CustomField(string type, string value);
        public record Course(int id, string fullname, string shortname, int categoryid, string summary);
        public record Enrolment(int userid, int courseid, int roleid);
        public record Grade(int userid, int courseid, decimal grade);
        public record GradeRequest(string username, int? userid, int courseid, decimal grade);

        private readonly object _lock = new();
        private readonly List<User> _users = new();
        private readonly List<Course> _courses = new();
        private readonly List<Enrolment> _enrolments = new();
        private readonly List<Enrolment> _unenrolments = new();
        private readonly List<Grade> _grades = new();

        /// <summary>The web-service functions by name; each takes the call's arguments.</summary>
        private readonly Dictionary<string, Func<Dictionary<string, string>, object>> _functions;

        private MoodleStandIn()
        {
            _functions = new()
            {
                ["core_user_create_users"] = CreateUsers,
                ["core_user_get_users_by_field"] = GetUsersByField,
                ["core_user_update_users"] = UpdateUsers,
                ["enrol_manual_enrol_users"] = a => Enrol(a, true),
                ["core_enrol_unenrol_user_enrolment"] = a => Enrol(a, false),
                ["core_course_create_courses"] = CreateCourses,
                ["gradereport_overview_get_course_grades"] = CourseGrades,
                ["core_enrol_get_enrolled_users"] = EnrolledUsers,
            };
        }

        public static void Map(WebApplication app)
        {
            var moodle = new MoodleStandIn();
            // Only POST is mapped here, while Moodle's REST server also answers GET calls to
            // server.php.
            app.MapPost("/webservice/rest/server.php", async (HttpRequest request) =>
            {
                var args = request.Query.ToDictionary(x => x.Key, x => x.Value.ToString());
                if (request.HasFormContentType)
                    foreach (var x in await request.ReadFormAsync()) args[x.Key] = x.Value.ToString();
                return Results.Json(moodle.Call(args));
            });
            app.MapGet("/moodle/state", () => Results.Json(moodle.State()));
            app.MapPost("/moodle/grades", (GradeRequest body) => moodle.SetGrade(body));
        }

        private object Call(Dictionary<string, string> args)
        {
            // Any non-empty token is accepted in this stub. Moodle checks the token against its
            // issued tokens and answers invalidtoken for an unknown one.
            if (string.IsNullOrEmpty(Arg(args, "wstoken")))
                return Error("moodle_exception", "invalidtoken", "Invalid token - token not found");
            if (!_functions.TryGetValue(Arg(args, "wsfunction") ?? "", out var function))
                return Error("dml_missing_record_exception", "invalidrecord", "Can't find data record in database table external_functions.");
            lock (_lock)
            {
                try { return function(args); }
                catch (ArgumentException e) { return Error("invalid_parameter_exception", "invalidparameter", "Invalid parameter value detected (" + e.Message + ")"); }
            }
        }

        private object State()
        {
            lock (_lock)
                return new { users = _users, courses = _courses, enrolments = _enrolments, unenrolments = _unenrolments, grades = _grades };
        }

        private IResult SetGrade(GradeRequest body)
        {
            lock (_lock)
            {
                var user = _users.FirstOrDefault(u => u.id == body.userid || (body.username != null && u.username == body.username));
                if (user == null) return Results.NotFound("No such user");
                _grades.RemoveAll(g => g.userid == user.id && g.courseid == body.courseid);
                _grades.Add(new Grade(user.id, body.courseid, body.grade));
                return Results.Ok(new Grade(user.id, body.courseid, body.grade));
            }
        }

        private object CreateUsers(Dictionary<string, string> args)
        {
            var created = new List<object>();
            foreach (var item in Items(args, "users"))
            {
                // Only the username is required in this stub. Moodle's core_user_create_users also
                // requires firstname, lastname and email, and either a password or createpassword.
                var username = Required(item, "username");
                if (_users.Any(u => u.username == username)) throw new ArgumentException("Username already exists: " + username);
                // Ids start at 1 in this stub. In a Moodle site, user ids 1 and 2 already belong
                // to the guest and admin accounts, so created users get higher ids.
                var user = new User { id = _users.Count + 1, username = username };
                Fill(user, item);
                _users.Add(user);
                created.Add(new { user.id, user.username });
            }
            return created;
        }

        private object UpdateUsers(Dictionary<string, string> args)
        {
            foreach (var item in Items(args, "users"))
            {
                var id = int.Parse(Required(item, "id"));
                var user = _users.FirstOrDefault(u => u.id == id) ?? throw new ArgumentException("Invalid user id: " + id);
                if (Value(item, "username") is string username) user.username = username;
                Fill(user, item);
            }
            return new { warnings = Array.Empty<object>() };
        }

        private object GetUsersByField(Dictionary<string, string> args)
        {
            var field = Required(args, "field");
            Func<User, string> read = field switch
            {
                "id" => u => u.id.ToString(),
                "username" => u => u.username,
                "email" => u => u.email,
                "idnumber" => u => u.idnumber,
                _ => throw new ArgumentException("invalid field: " + field)
            };
            var values = Enumerable.Range(0, int.MaxValue).Select(i => Arg(args, $"values[{i}]")).TakeWhile(v => v != null).ToList();
            return _users.Where(u => values.Contains(read(u))).Select(u => new
            {
                u.id, u.username, u.firstname, u.lastname, fullname = u.firstname + " " + u.lastname,
                u.email, u.idnumber, u.institution, u.customfields
            }).ToList();
        }

        private object Enrol(Dictionary<string, string> args, bool enrol)
        {
            foreach (var item in Items(args, "enrolments"))
            {
                var userid = int.Parse(Required(item, "userid"));
                var courseid = int.Parse(Required(item, "courseid"));
                // A missing roleid falls back to 5 in this stub. Moodle's enrol_manual_enrol_users
                // requires roleid and rejects an enrolment without it.
                var roleid = int.Parse(Value(item, "roleid") ?? "5");
                if (!_users.Any(u => u.id == userid)) throw new ArgumentException("Invalid user id: " + userid);
                var current = _enrolments.FirstOrDefault(e => e.userid == userid && e.courseid == courseid);
                if (enrol)
                {
                    if (current == null) _enrolments.Add(new Enrolment(userid, courseid, roleid));
                }
                else
                {
                    if (current == null) throw new ArgumentException($"User {userid} is not enrolled in course {courseid}");
                    _enrolments.Remove(current);
                    _unenrolments.Add(new Enrolment(userid, courseid, roleid));
                }
            }
            return null;
        }

        /// <summary>The users enrolled in the course, each with its role there.</summary>
        private object EnrolledUsers(Dictionary<string, string> args)
        {
            var courseid = int.Parse(Required(args, "courseid"));
            return _enrolments.Where(e => e.courseid == courseid).Join(_users, e => e.userid, u => u.id, (e, u) => new
            {
                u.id, u.username, u.firstname, u.lastname, fullname = u.firstname + " " + u.lastname,
                u.email, u.idnumber, roles = new[] { new { roleid = e.roleid } }
            }).ToList();
        }

        private object CreateCourses(Dictionary<string, string> args)
        {
            var created = new List<object>();
            foreach (var item in Items(args, "courses"))
            {
                var shortname = Required(item, "shortname");
                if (_courses.Any(c => c.shortname == shortname)) throw new ArgumentException("Short name is already used for another course (" + shortname + ")");
                // The category id is taken as sent in this stub. Moodle checks that the category
                // exists, and course id 1 is already the site course there.
                var course = new Course(_courses.Count + 1, Required(item, "fullname"), shortname,
                    int.Parse(Required(item, "categoryid")), Value(item, "summary"));
                _courses.Add(course);
                created.Add(new { course.id, course.shortname });
            }
            return created;
        }

        /// <summary>Every course the user is enrolled or graded in; an ungraded course has a null grade.</summary>
        private object CourseGrades(Dictionary<string, string> args)
        {
            // Here userid is required and the grade is a bare number. In Moodle,
            // gradereport_overview_get_course_grades may omit userid to mean the calling user, and
            // it returns the grade as formatted text next to rawgrade.
            var userid = int.Parse(Required(args, "userid"));
            var courses = _enrolments.Where(e => e.userid == userid).Select(e => e.courseid)
                .Union(_grades.Where(g => g.userid == userid).Select(g => g.courseid));
            return new
            {
                grades = courses.Select(c => new
                {
                    courseid = c,
                    grade = _grades.FirstOrDefault(g => g.userid == userid && g.courseid == c)?.grade
                }).ToList(),
                warnings = Array.Empty<object>()
            };
        }

        private static void Fill(User user, Dictionary<string, string> item)
        {
            user.firstname = Value(item, "firstname") ?? user.firstname;
            user.lastname = Value(item, "lastname") ?? user.lastname;
            user.email = Value(item, "email") ?? user.email;
            user.idnumber = Value(item, "idnumber") ?? user.idnumber;
            user.institution = Value(item, "institution") ?? user.institution;
            foreach (var field in Items(item, "[customfields]"))
            {
                var type = Required(field, "type");
                user.customfields.RemoveAll(c => c.type == type);
                user.customfields.Add(new CustomField(type, Value(field, "value")));
            }
        }

        /// <summary>The entries name[0], name[1], ... each as its keys after the index ("[username]").</summary>
        private static List<Dictionary<string, string>> Items(Dictionary<string, string> args, string name)
        {
            var items = new List<Dictionary<string, string>>();
            for (var i = 0; ; i++)
            {
                var prefix = $"{name}[{i}]";
                var item = args.Where(x => x.Key.StartsWith(prefix)).ToDictionary(x => x.Key.Substring(prefix.Length), x => x.Value);
                if (item.Count == 0) return items;
                items.Add(item);
            }
        }

        private static string Arg(Dictionary<string, string> args, string key) => args.TryGetValue(key, out var v) ? v : null;
        private static string Value(Dictionary<string, string> item, string key) => Arg(item, "[" + key + "]");
        private static string Required(Dictionary<string, string> item, string key)
            => (Value(item, key) ?? Arg(item, key)) is string v && v != "" ? v : throw new ArgumentException("Missing required key in single structure: " + key);

        private static object Error(string exception, string errorcode, string message) => new { exception, errorcode, message };
    }
}
