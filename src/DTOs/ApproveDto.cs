/*
 * Pairs a record Id with an integer Estado, and both default to zero.
 */
namespace Application.DTOs
{
    public class ApproveDto
    {
        public int Id { get; set; }
        public int Estado { get; set; }
    }
}
