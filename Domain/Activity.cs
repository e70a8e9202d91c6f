/*
 * Holds an activity's attendees in a list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace Domain
{
    public class Activity
    {
        public ICollection<ActivityAttendee> Attendees { get; set; } = new List<ActivityAttendee>();
    }
}
