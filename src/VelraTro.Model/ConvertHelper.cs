using System.Collections.Generic;
using System.Linq;
using Mapster;

namespace VelraTro.Model
{
    /// <summary>
    /// 对象转换帮助类 / Object conversion helper
    /// </summary>
    public static class ConvertHelper
    {
        /// <summary>
        /// 转换为指定类型，源为空时返回默认值 / Convert to the given type; null gives default
        /// </summary>
        public static TResponse Convert<TResponse>(this object source)
        {
            return source == null ? default : source.Adapt<TResponse>();
        }

        /// <summary>
        /// 将同名属性复制到目标对象 / Copy same-named properties onto the destination
        /// </summary>
        public static TDestination Convert<TSource, TDestination>(this TSource source, TDestination destination)
        {
            return source.Adapt(destination);
        }

        /// <summary>
        /// 转换列表 / Convert a list
        /// </summary>
        public static IEnumerable<TResponse> ConvertAll<T, TResponse>(this IEnumerable<T> source)
        {
            return source.Select(item => item.Convert<TResponse>()).ToList();
        }

        /// <summary>
        /// 转换分页列表，保留分页信息 / Convert a page, keeping its paging figures
        /// </summary>
        public static PagedList<TResponse> Convert<T, TResponse>(this PagedList<T> source)
        {
            return new PagedList<TResponse>
            {
                Items = source.Items?.ConvertAll<T, TResponse>(),
                PageIndex = source.PageIndex,
                PageSize = source.PageSize,
                TotalCount = source.TotalCount,
            };
        }
    }
}
