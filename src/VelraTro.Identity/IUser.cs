using System;

namespace VelraTro.Identity
{
    /// <summary>
    /// 登录用户 / A user that signs in
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    public interface IUser<TKey>
    {
        /// <summary>
        /// 登录失败次数 / Failed sign-in count
        /// </summary>
        int AccessFailedCount { get; set; }

        /// <summary>
        /// 最后登录时间 / Last sign-in date
        /// </summary>
        DateTime LastLoginDate { get; set; }

        /// <summary>
        /// 密码哈希 / Password hash
        /// </summary>
        string PasswordHash { get; }
    }
}
