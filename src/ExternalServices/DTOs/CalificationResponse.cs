namespace Application.ExternalServices.DTOs
{
    /// <summary>
    /// The grading service's answer: "evaluation-student-grade" in one text.
    /// </summary>
    public class CalificationResponse
    {
        public string response { get; set; }
    }
}
