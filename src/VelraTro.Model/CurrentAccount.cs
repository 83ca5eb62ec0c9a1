namespace VelraTro.Model
{
    /// <summary>
    /// 当前账户信息 / Current account
    /// </summary>
    public class CurrentAccount
    {
        /// <summary>
        /// 账户名称 / Account name
        /// </summary>
        public string AccountName { get; set; }
    }
}
