using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Application
{
    public class PagedList<T> : IReadOnlyList<T>
    {
        private readonly IList<T> subset;
        public PagedList(IEnumerable<T> items, int count, int pageNumber, int pageSize)
        {
            TotalPages = (int) Math.Ceiling(count / (double) pageSize);
            PageNumber = pageNumber;
            subset = items as IList<T> ?? new List<T>(items);
        }
        public int PageNumber { get; set; }
        public int TotalPages { get; set; }
        public bool IsFirstPage => PageNumber == 1;
        public bool IsLastPage => PageNumber == TotalPages;
        public int Count => subset.Count;
        public T this[int index] => subset[index];
        public IEnumerator<T> GetEnumerator() => subset.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => subset.GetEnumerator();
    }

    public static class PagedListQueryableExtensions
    {
        public static async Task<PagedList<T>> ToPagedListAsync<T>(
            this IQueryable<T> source,
            int page,
            int pageSize,
            CancellationToken token = default)
        {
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
