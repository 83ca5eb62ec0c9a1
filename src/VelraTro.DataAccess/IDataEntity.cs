namespace VelraTro.DataAccess
{
    /// <summary>
    /// 数据实体标记接口 / Data entity marker
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    public interface IDataEntity<TKey>
    {
    }
}
