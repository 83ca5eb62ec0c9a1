using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;

namespace VelraTro.Identity
{
    /// <summary>
    /// 基于 ASP.NET Core Identity 的密码哈希 / Password hasher handing on to ASP.NET Core Identity
    /// </summary>
    public class PasswordHasher : IPasswordHasher
    {
        private readonly PasswordHasher<object> _hasher;

        /// <summary>
        /// 构造函数 / Constructor
        /// </summary>
        /// <param name="optionsAccessor">哈希选项，为空时使用默认值 / Options; null takes the defaults</param>
        public PasswordHasher(IOptions<PasswordHasherOptions> optionsAccessor)
        {
            _hasher = new PasswordHasher<object>(optionsAccessor);
        }

        /// <inheritdoc />
        public bool VerifyHashedPassword(string hashedPassword, string providedPassword)
        {
            return _hasher.VerifyHashedPassword(null, hashedPassword, providedPassword) != PasswordVerificationResult.Failed;
        }
    }
}
