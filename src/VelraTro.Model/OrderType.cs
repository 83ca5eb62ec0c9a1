namespace VelraTro.Model
{
    /// <summary>
    /// 排序方式 / Sort order
    /// </summary>
    public enum OrderType
    {
        /// <summary>
        /// 升序 / Ascending
        /// </summary>
        Asc,

        /// <summary>
        /// 降序 / Descending
        /// </summary>
        Desc,
    }
}
