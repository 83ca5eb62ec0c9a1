namespace VelraTro.Model
{
    /// <summary>
    /// 用户标识 / User key: id and account type
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    public class UserKey<TKey>
    {
        /// <summary>
        /// 用户Id / User id
        /// </summary>
        public TKey Id { get; set; }

        /// <summary>
        /// 账户类型 / Account type
        /// </summary>
        public string AccocuntType { get; set; }
    }
}
