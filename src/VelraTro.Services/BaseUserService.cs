/*
 * Issues sign-in tokens for users keyed by TKey. SignInAsync resets the user's failure count and
 * login time, then saves through the overridable UpdateBySignInAsync hook. It builds a claims
 * identity with SignInManager and passes it to Context.GetToken, along with a callback that makes
 * the refresh token. A refresh token carries the decimal id * 100 + account-type code, so
 * GetRefreshTokenAsync and GetUserKeyByRefreshTokenAsync undo each other only while
 * AccountTypeToByte and AccountTypeToStringe agree. RefreshSecurityStamp separately rewrites the
 * stamp claim in the ticket stored under the caller's bearer token.
 */
using VelraTro.Common;
using VelraTro.Identity;
using VelraTro.IdentityModel.Tokens;
using VelraTro.Model;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace VelraTro.Services
{
    public abstract class BaseUserService<TKey> : BaseService
    {
        protected const int _AccessFailedMaxCount = 5;

        public BaseUserService(IServiceContext context) : base(context)
        {
        }

        protected virtual async Task<TResult> SignInAsync<TUserData, TResult>(TUserData user, string accountType, bool isPersistent = true, CancellationToken cancellationToken = default)
            where TResult : BaseTokenResponse
        {
            // Only values implementing IUser<TKey> get their counters reset and saved; other types
            // go straight to identity creation.
            if (user is IUser<TKey> data)
            {
                data.AccessFailedCount = 0;
                // SystemClock gives UTC, and LocalDateTime turns it into the server's local time
                // before it is stored.
                data.LastLoginDate = new SystemClock().UtcNow.LocalDateTime;
                // An exception thrown by an override stops sign-in before any token is issued; a
                // false result is ignored.
                await UpdateBySignInAsync(user, cancellationToken).ConfigureAwait(false);
            }
            var identity = SignInManager.CreateMemberIdentity(user, accountType);
            // Keys compare without case. Each key is added only when its value is non-blank, so an
            // empty accountType leaves no roleId.
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var id = identity.GetUserId();
            if (!string.IsNullOrWhiteSpace(accountType))
            {
                properties.Add("roleId", accountType);
            }
            if (!string.IsNullOrWhiteSpace(id))
            {
                properties.Add("userId", id);
            }
            var authenticationProperties = new AuthenticationProperties(properties)
            {
                IsPersistent = isPersistent,
            };
            // GetToken gets a callback that turns a user id string into a refresh token. The
            // callback pairs the id, converted to TKey, with accountType and blocks on
            // GetRefreshTokenAsync, which the base version completes at once.
            return Context.GetToken<TResult>(identity, authenticationProperties, id => GetRefreshTokenAsync(new UserKey<TKey> { Id = id.ChangeType<TKey>(), AccocuntType = accountType }).GetAwaiter().GetResult());
        }

        protected virtual Task<UserKey<TKey>> GetUserKeyByRefreshTokenAsync(string refreshToken, CancellationToken cancellationToken = default)
        {
            decimal code = RandomUtil.GetUserId(refreshToken);

            long id = (code / 100).ToLong();
            // Example: 1234520 / 100 is 12345.2, which ToLong turns into id 12345; 1234520 -
            // 1234500 leaves 20, read back as MEMBER.
            byte accountType = Convert.ToByte(code - (decimal)id * 100);

            return Task.FromResult(new UserKey<TKey>
            {
                Id = id.ChangeType<TKey>(),
                AccocuntType = AccountTypeToStringe(accountType),
            });
        }

        protected virtual Task<string> GetRefreshTokenAsync(UserKey<TKey> userKey)
        {
            // The key must convert to a 64-bit integer. Codes stay below 100, so the type fills
            // the last two digits: id 12345 with MEMBER packs to 1234520, and an unknown type adds
            // 0.
            decimal code = (decimal)Convert.ToInt64(userKey.Id) * 100 + AccountTypeToByte(userKey.AccocuntType);
            return Task.FromResult(RandomUtil.GenerateRefreshToken(code));
        }

        /// <summary>
        /// Returns true only for an authenticated request whose Bearer token is non-blank and has a
        /// stored ticket with an identity; otherwise nothing changes.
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
                    var identity = (ClaimsIdentity)ticket?.Principal?.Identity;
                    if (identity is not null)
                    {
                        var claims = identity.Claims.ToList();
                        // Removing every existing stamp claim before adding the new one leaves
                        // exactly one stamp.
                        claims.RemoveAll(c => c.Type.Equals("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/securitystamp"));
                        claims.Add(new Claim("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/securitystamp", securityStamp, "http://www.w3.org/2001/XMLSchema#string"));
                        // The identity is rebuilt from the edited list with its old authentication
                        // type and the standard name and role claim types; the ticket keeps its
                        // old properties and scheme.
                        identity = new ClaimsIdentity(claims, identity.AuthenticationType, "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name", "http://schemas.microsoft.com/ws/2008/06/identity/claims/role");
                        ticket = new AuthenticationTicket(new ClaimsPrincipal(identity), ticket.Properties, ticket.AuthenticationScheme);
                        securityToken.StoreAuthenticationTicket(authorization, ticket);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Matches without regard to case or surrounding spaces; blank or unlisted names map to 0.
        /// </summary>
        protected virtual byte AccountTypeToByte(string accountType)
        {
            if (!string.IsNullOrWhiteSpace(accountType))
            {
                accountType = accountType.ToUpper().Trim();
                return accountType switch
                {
                    "MEMBER" => 20,
                    "EMPLOYEE" => 30,
                    "SENESCHAL" => 40,
                    "STORE" => 50,
                    "MERCHANT" => 60,
                    "ENTERPRISE" => 70,
                    "AGENT" => 80,
                    "PLATFORM_ACCOUNT" => 99,
                    _ => 0,
                };
            }
            return 0;
        }

        /// <summary>
        /// Inverse of AccountTypeToByte: 0 and any unlisted code give an empty string, so " member"
        /// comes back as "MEMBER".
        /// </summary>
        protected virtual string AccountTypeToStringe(byte accountType)
        {
            if (accountType is 0)
            {
                return string.Empty;
            }
            return accountType switch
            {
                20 => "MEMBER",
                30 => "EMPLOYEE",
                40 => "SENESCHAL",
                50 => "STORE",
                60 => "MERCHANT",
                70 => "ENTERPRISE",
                80 => "AGENT",
                99 => "PLATFORM_ACCOUNT",
                _ => string.Empty,
            };
        }

        protected virtual IPasswordHasher CurrentPasswordHasher => new PasswordHasher(null);

        /// <summary>
        /// The default hook saves nothing and reports true; derived services can override it to
        /// persist the sign-in fields.
        /// </summary>
        protected virtual Task<bool> UpdateBySignInAsync<TUserData>(TUserData user, CancellationToken cancellationToken = default) => Task.FromResult(true);
    }
}
