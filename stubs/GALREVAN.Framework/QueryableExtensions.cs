// Stand-in for the maker's framework (GALREVAN.Framework.*), which can't be had.
using System.Linq.Dynamic.Core;
using GALREVAN.Framework.Common;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Framework.DB.Extensions
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// One page of the query; <paramref name="order"/> is a member name, descending with a leading '-', or empty to keep the query's order.
        /// </summary>
        public static async Task<Pagination<T>> GetPagedAsync<T>(this IQueryable<T> query, int page, int pageSize, string order)
        {
            var total = await query.CountAsync();
            if (!string.IsNullOrWhiteSpace(order))
                query = query.OrderBy(order.StartsWith('-') ? order[1..] + " descending" : order);
            var content = await query.Skip((page - 1) * pageSize).Take(pageSize).ToListAsync();
            return new Pagination<T> { Content = content, CurrentPage = page, PageSize = pageSize, TotalRecords = total };
        }
    }
}
