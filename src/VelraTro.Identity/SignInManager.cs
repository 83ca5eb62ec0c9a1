using System.Security.Claims;

namespace VelraTro.Identity
{
    /// <summary>
    /// 登录身份 / Sign-in identities
    /// </summary>
    public static class SignInManager
    {
        /// <summary>
        /// 账户类型声明 / Account type claim
        /// </summary>
        private const string AccountTypeClaimType = "http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/type";

        /// <summary>
        /// 创建会员身份：用户Id与账户类型 / A member identity: the user's Id and the account type
        /// </summary>
        /// <param name="user">用户 / User</param>
        /// <param name="accountType">账户类型 / Account type</param>
        /// <returns></returns>
        public static ClaimsIdentity CreateMemberIdentity<TUser>(TUser user, string accountType)
        {
            var id = user.GetType().GetProperty("Id")?.GetValue(user)?.ToString();

            return new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.NameIdentifier, id ?? string.Empty),
                new Claim(AccountTypeClaimType, accountType ?? string.Empty),
            }, "Bearer");
        }

        /// <summary>
        /// 获取身份中的用户Id / The user id of an identity
        /// </summary>
        public static string GetUserId(this ClaimsIdentity identity)
        {
            return identity.FindFirst(ClaimTypes.NameIdentifier)?.Value;
        }
    }
}
