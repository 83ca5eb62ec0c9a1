namespace VelraTro.Model
{
    /// <summary>
    /// 反序列化格式 / Deserializer format
    /// </summary>
    public enum DeserializerFormat
    {
        /// <summary>
        /// 忽略名称大小写 / JSON names matched ignoring case
        /// </summary>
        Ignore,
    }
}
