namespace VelraTro.Model.Extentions
{
    /// <summary>
    /// 请求参数位置 / Where a request parameter is read
    /// </summary>
    public enum ParameterType
    {
        /// <summary>
        /// 查询字符串 / Query string
        /// </summary>
        QueryString,
    }
}
