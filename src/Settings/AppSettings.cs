namespace Application.Settings
{
    /// <summary>
    /// The Moodle site and its web-service token, and the grading service's address and token,
    /// filled from the "AppSettings" section at start.
    /// </summary>
    public class AppSettings
    {
        public static AppSettings Current { get; set; }
        public string SiteUrl { get; set; }
        public string TokenMoodle { get; set; }
        public string GradesUrl { get; set; }
        public string GradesToken { get; set; }
    }
}
