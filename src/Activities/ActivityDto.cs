namespace Application.Activities
{
    public class ActivityDto
    {
        /// <summary>
        /// Carries only the host's username.
        /// </summary>
        public string HostUsername { get; set; }
    }
}
