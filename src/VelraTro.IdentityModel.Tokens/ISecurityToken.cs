using Microsoft.AspNetCore.Authentication;

namespace VelraTro.IdentityModel.Tokens
{
    /// <summary>
    /// 令牌存储，由服务的调用方提供 / Security-token store, handed in by the service's caller
    /// </summary>
    public interface ISecurityToken
    {
        /// <summary>
        /// 读取令牌对应的认证票据 / The ticket stored under a token
        /// </summary>
        AuthenticationTicket RetrieveAuthenticationTicket(string token);

        /// <summary>
        /// 保存令牌对应的认证票据 / Store the ticket under a token
        /// </summary>
        void StoreAuthenticationTicket(string token, AuthenticationTicket ticket);
    }
}
