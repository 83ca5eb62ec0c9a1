using System.Collections.Generic;

namespace VelraTro.Model
{
    /// <summary>
    /// 分页列表 / One page of items
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PagedList<T>
    {
        /// <summary>
        /// 当前页记录 / Items of the page
        /// </summary>
        public IEnumerable<T> Items { get; set; }

        /// <summary>
        /// 页码 / Page index
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// 每页记录数 / Page size
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// 总记录数 / Total count
        /// </summary>
        public long TotalCount { get; set; }
    }
}
