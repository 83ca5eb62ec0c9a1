/*
 * Converts between refresh tokens and user keys, and updates the security stamp in the ticket
 * stored for the current bearer token. A refresh token wraps the decimal id * 100 + account-type
 * code. GetUserKeyByRefreshTokenAsync splits that number again, using the maps AccountTypeToByte
 * and AccountTypeToStringe.
 */
using VelraTro.Common;
using VelraTro.DataAccess;
using VelraTro.Identity;
using VelraTro.IdentityModel.Tokens;
using VelraTro.Model;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace VelraTro.Services
{
    public abstract partial class BaseUserService<TKey, TUser> : BaseService<TKey, TUser>
           where TKey : IConvertible
           where TUser : IDataEntity<TKey>
    {
        /// <summary>
        /// Reverses GetRefreshTokenAsync: the whole hundreds become the id, converted to TKey, and
        /// the remainder becomes the account type name.
        /// </summary>
        protected virtual Task<UserKey<TKey>> GetUserKeyByRefreshTokenAsync(string refreshToken, CancellationToken cancellationToken = default)
        {
            decimal code = RandomUtil.GetUserId(refreshToken);

            long id = (code / 100).ToLong();
            // Example: id 7 with EMPLOYEE is 730; 730 / 100 gives 7, and 730 - 700 leaves 30, read
            // as EMPLOYEE.
            byte accountType = Convert.ToByte(code - (decimal)id * 100);

            return Task.FromResult(new UserKey<TKey>
            {
                Id = id.ChangeType<TKey>(),
                AccocuntType = AccountTypeToStringe(accountType),
            });
        }

        protected virtual Task<string> GetRefreshTokenAsync(UserKey<TKey> userKey, CancellationToken cancellationToken = default)
        {
            // The IConvertible constraint lets Convert.ToInt64 compile, but a key that cannot be
            // read as a long, such as a non-numeric string, throws here.
            decimal code = (decimal)Convert.ToInt64(userKey.Id) * 100 + AccountTypeToByte(userKey.AccocuntType);
            return Task.FromResult(RandomUtil.GenerateRefreshToken(code));
        }

        /// <summary>
        /// Rewrites the stamp claim in the ticket stored for the caller's Bearer token and returns
        /// true. If the request is not authenticated, uses another scheme, has a blank token or no
        /// ticket or identity, it returns false and stores nothing.
        /// </summary>
        protected virtual bool RefreshSecurityStamp(string securityStamp)
        {
            if (IsAuthenticated)
            {
                var authorization = string.Empty;
                var authentication = Context.Authentication;
                if (authentication is not null
                    && authentication.Scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase)
                    && !string.IsNullOrWhiteSpace(authentication.Parameter))
                {
                    authorization = authentication.Parameter.Trim();
                }

                if (!string.IsNullOrWhiteSpace(authorization))
                {
                    var securityToken = Context.Service.GetRequiredService<ISecurityToken>();
                    var ticket = securityToken.RetrieveAuthenticationTicket(authorization);
                    // A missing ticket or principal gives null through the ?. chain, which leads
                    // to the false result.
                    var identity = (ClaimsIdentity)ticket?.Principal?.Identity;
                    if (identity is not null)
                    {
                        var claims = identity.Claims.ToList();
                        // Every old stamp claim is dropped before the new one is added, so the
                        // rebuilt identity holds a single stamp.
                        claims.RemoveAll(c => c.Type.Equals("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/securitystamp"));
                        claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/securitystamp", securityStamp, "http://www.w3.org/2001/XMLSchema#string"));
                        identity = new ClaimsIdentity(claims, identity.AuthenticationType, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", "http://schemas.microsoft.com/ws/2008/06/identity/claims/role");
                        ticket = new AuthenticationTicket(new ClaimsPrincipal(identity), ticket.Properties, ticket.AuthenticationScheme);
                        securityToken.StoreAuthenticationTicket(authorization, ticket);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
