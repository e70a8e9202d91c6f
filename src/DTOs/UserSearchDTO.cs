/*
 * Search input that, when no values are given, defaults to page 1 with 12 records.
 */
namespace Application.DTOs
{
    public class UserSearchDTO
    {
        public string Keyword { get; set; }
        public int Page { get; set; } = 1;
        public int Records { get; set; } = 12;
    }
}
