/*
 * Assigns a user id to a course id.
 */
using System;

namespace Domain
{
    public class UsersCourses
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public int CATCursosId { get; set; }
    }
}
