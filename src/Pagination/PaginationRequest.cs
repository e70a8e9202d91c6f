namespace Application.Pagination
{
    /// <summary>
    /// A page of a query: the text to look for, the page number and size, and the property to sort
    /// by with its direction ("ASC" or "DESC").
    /// </summary>
    public class PaginationRequest
    {
        public string Search { get; set; }
        public int Page { get; set; }
        public int Size { get; set; }
        public string SortField { get; set; }
        public string SortDirection { get; set; }
    }
}
