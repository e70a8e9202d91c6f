/*
 * Ties a user to an activity's attendance and records whether that user is the host.
 */
namespace Domain
{
    public class ActivityAttendee
    {
        public AppUser AppUser { get; set; }
        public bool IsHost { get; set; }
    }
}
