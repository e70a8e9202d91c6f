/*
 * Wraps a single Information string, which stays null until set.
 */
namespace Application.DTOs
{
    public class ResponseDto
    {
        public string Information { get; set; }
    }
}
