namespace Application.DTOs
{
    /// <summary>
    /// Total page count along with one page of records.
    /// </summary>
    public class PaginationDto<T>
    {
        public int TotalPages { get; set; }
        public PagedList<T> Records { get; set; }
    }
}
