/*
 * Pages EF Core queries. ToPagedListAsync counts the rows, fetches one page with Skip and Take,
 * and wraps it in a read-only PagedList that holds the page number and total pages. CreateAsync
 * first adds a text filter and a sort, built as expression trees, so both run in the database.
 */
using Application.DTOs;
using Application.Pagination;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Application
{
    public class PagedList<T> : IReadOnlyList<T>
    {
        private readonly IList<T> subset;
        public PagedList(IEnumerable<T> items, int count, int pageNumber, int pageSize)
        {
            // For example, 25 rows at 10 per page give Ceiling(2.5) = 3 pages.
            TotalPages = (int) Math.Ceiling(count / (double) pageSize);
            PageNumber = pageNumber;
            // A list passed in is kept without copying; any other sequence is copied into a new
            // List.
            subset = items as IList<T> ?? new List<T>(items);
        }
        public int PageNumber { get; set; }
        public int TotalPages { get; set; }
        public bool IsFirstPage => PageNumber == 1;
        /// <summary>
        /// On the empty page, PageNumber and TotalPages are both 0, so IsLastPage is true and
        /// IsFirstPage is false.
        /// </summary>
        public bool IsLastPage => PageNumber == TotalPages;
        public int Count => subset.Count;
        public T this[int index] => subset[index];
        public IEnumerator<T> GetEnumerator() => subset.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => subset.GetEnumerator();

        /// <summary>
        /// One page of the query: the rows where any text property contains Search (all rows when
        /// it is empty), sorted by SortField in SortDirection.
        /// </summary>
        public static Task<PagedList<T>> CreateAsync(IQueryable<T> query, PaginationRequest request)
        {
            var row = Expression.Parameter(typeof(T), "x");
            if (!string.IsNullOrEmpty(request.Search))
            {
                var contains = typeof(string).GetMethod(nameof(string.Contains), new[] { typeof(string) });
                // Read from a closure, so that the text goes to the database as a parameter.
                Expression<Func<string>> search = () => request.Search;
                // Each string property becomes x.Prop.Contains(search), and the results are joined
                // with OR; a T with no string property leaves Aggregate nothing to join, and it
                // throws.
                var match = typeof(T).GetProperties().Where(p => p.PropertyType == typeof(string))
                    .Select(p => (Expression)Expression.Call(Expression.Property(row, p), contains, search.Body))
                    .Aggregate(Expression.OrElse);
                query = query.Where(Expression.Lambda<Func<T, bool>>(match, row));
            }
            if (!string.IsNullOrEmpty(request.SortField))
            {
                // SortField must name a property of T, or Expression.Property throws; a
                // SortDirection of "desc" in any case sorts descending, and any other value or
                // null sorts ascending.
                var key = Expression.Property(row, request.SortField);
                var sort = request.SortDirection?.ToUpper() == "DESC" ? nameof(Queryable.OrderByDescending) : nameof(Queryable.OrderBy);
                // The key type of OrderBy is known only at run time, so the call is built by name
                // with T and key.Type.
                query = query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), sort, new[] { typeof(T), key.Type },
                    query.Expression, Expression.Quote(Expression.Lambda(key, row))));
            }
            return query.ToPagedListAsync(request.Page, request.Size);
        }

        public PaginationDto<T> ToDto() => new PaginationDto<T> { TotalPages = TotalPages, Records = this };
    }

    public static class PagedListQueryableExtensions
    {
        public static async Task<PagedList<T>> ToPagedListAsync<T>(
            this IQueryable<T> source,
            int page,
            int pageSize,
            CancellationToken token = default)
        {
            // The count runs first; with no rows, the page query is skipped and an empty list with
            // page 0 is returned.
            var count = await source.CountAsync(token);
            if (count > 0) return new PagedList<T>(items: await source
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .ToListAsync(token),
            count: count,
            pageNumber: page,
            pageSize: pageSize);
            else
                return new PagedList<T>(Enumerable.Empty<T>(), 0, 0, 0);
        }
    }
}
