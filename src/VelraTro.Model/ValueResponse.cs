namespace VelraTro.Model
{
    /// <summary>
    /// 单值响应 / Single value response
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ValueResponse<T>
    {
        /// <summary>
        /// 值 / Value
        /// </summary>
        public T Value { get; set; }
    }
}
