namespace VelraTro.Model
{
    /// <summary>
    /// 更新请求 / Update request
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    public interface IUpdateRequest<TKey>
    {
        /// <summary>
        /// 主键 / Primary key
        /// </summary>
        TKey Id { get; }
    }
}
