namespace VelraTro.Model
{
    /// <summary>
    /// 接口返回结果 / API result
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ApiResult<T>
    {
        /// <summary>
        /// 是否成功 / Whether the call succeeded
        /// </summary>
        public bool IsSuccessful { get; set; }

        /// <summary>
        /// 返回数据 / Data
        /// </summary>
        public T Data { get; set; }
    }
}
