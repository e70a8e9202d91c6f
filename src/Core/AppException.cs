/*
 * Carries a status code, a message and optional details as plain settable data.
 */
namespace Application.Core
{
    public class AppException
    {
        /// <summary>
        /// Details defaults to null when omitted.
        /// </summary>
        public AppException(int statusCode, string message, string details = null)
        {
            StatusCode = statusCode;
            Message = message;
            Details = details;
        }

        public int StatusCode { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }
    }
}
