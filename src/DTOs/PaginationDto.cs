namespace Application.DTOs
{
    /// <summary>
    /// Total page count along with one page of records.
    /// </summary>
    public class PaginationDto<T>
    {
        public PaginationDto() { }

        /// <summary>One page of records, queried with this page number and size.</summary>
        public PaginationDto(PagedList<T> records, int page, int size)
        {
            TotalPages = records.TotalPages;
            Records = records;
        }

        public int TotalPages { get; set; }
        public PagedList<T> Records { get; set; }
    }
}
