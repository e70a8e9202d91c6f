/*
 * Two shapes: a user account with name, email and password, and an enrolment that links role, user
 * and course ids as strings.
 */
namespace Application.DTOs
{
    public class MoodleRestDto
    {
        public string userName { get; set; }
        public string email { get; set; }
        public string lastName { get; set; }
        public string firstName { get; set; }
        public string password { get; set; }
    }

    public class EnrollStudentDto
    {
        public string roleId { get; set; }
        public string userId { get; set; }
        public string courseId { get; set; }
    }
}
