using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using VelraTro.Model;

namespace System
{
    /// <summary>
    /// 通用扩展方法 / General extension methods
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// 是否有值：非空、非默认值、非空白字符串、非空集合 /
        /// Not null, not default, not a blank string, not an empty collection
        /// </summary>
        public static bool HasVal<T>(this T value)
        {
            return value switch
            {
                null => false,
                string text => !string.IsNullOrWhiteSpace(text),
                IEnumerable items => items.GetEnumerator().MoveNext(),
                _ => !EqualityComparer<T>.Default.Equals(value, default),
            };
        }

        /// <summary>
        /// 是否无值 / The opposite of <see cref="HasVal{T}(T)"/>
        /// </summary>
        public static bool IsEmpty<T>(this T value) => !value.HasVal();

        /// <summary>
        /// 截断为长整型 / Truncate to long, like a cast
        /// </summary>
        public static long ToLong(this decimal value) => (long)value;

        /// <summary>
        /// 转换为指定类型 / Change to the given type
        /// </summary>
        public static T ChangeType<T>(this object value) => (T)Convert.ChangeType(value, typeof(T));

        /// <summary>
        /// JSON 反序列化 / Deserialize JSON
        /// </summary>
        public static T ToObject<T>(this string json, DeserializerFormat format)
        {
            return JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = format == DeserializerFormat.Ignore,
            });
        }
    }
}
