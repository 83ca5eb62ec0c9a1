namespace VelraTro.Identity
{
    /// <summary>
    /// 密码哈希 / Password hasher
    /// </summary>
    public interface IPasswordHasher
    {
        /// <summary>
        /// 校验密码 / Verify a password against its hash
        /// </summary>
        /// <param name="hashedPassword">密码哈希 / Hash</param>
        /// <param name="providedPassword">密码 / Password</param>
        /// <returns></returns>
        bool VerifyHashedPassword(string hashedPassword, string providedPassword);
    }
}
