namespace Application.Settings
{
    /// <summary>
    /// The Moodle site and its web-service token, filled from the "AppSettings" section at start.
    /// </summary>
    public class AppSettings
    {
        public static AppSettings Current { get; set; }
        public string SiteUrl { get; set; }
        public string TokenMoodle { get; set; }
    }
}
