namespace Application.Notifications
{
    /// <summary>
    /// The number of the user's unseen notifications.
    /// </summary>
    public class CountNotifications
    {
        public int total { get; set; }
    }
}
