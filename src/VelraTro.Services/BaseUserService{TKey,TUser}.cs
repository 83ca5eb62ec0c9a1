/*
 * Signs users in, with or without a password check, and returns a token response built from a
 * claims identity. The password overloads refuse users already at five failed attempts. A wrong
 * password is counted and saved through UpdateBySignInAsync; a right one falls through to the
 * password-free overload. That overload resets the failure count, stamps the login time, saves,
 * builds the identity and its properties, and asks Context.GetToken for the token. It passes
 * GetToken a callback that makes the refresh token from the user id.
 */
using VelraTro.Common;
using VelraTro.DataAccess;
using VelraTro.Identity;
using VelraTro.IdentityModel.Tokens;
using VelraTro.Model;
using Microsoft.AspNetCore.Authentication;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace VelraTro.Services
{
    public abstract partial class BaseUserService<TKey, TUser> : BaseService<TKey, TUser>
        where TKey : IConvertible
        where TUser : IDataEntity<TKey>
    {
        private const int _AccessFailedMaxCount = 5;

        public BaseUserService(IServiceContext context, IBaseRepository<TKey, TUser> repository) : base(context, repository)
        {
        }

        /// <summary>
        /// Shorthand overloads for the case where the user value is TUser itself.
        /// </summary>
        protected virtual Task<TResult> SignInAsync<TResult>(TUser user, string password, string accountType, bool isPersistent = true, CancellationToken cancellationToken = default) where TResult : BaseTokenResponse
        {
            return SignInAsync<TUser, TResult>(user, password, accountType, isPersistent, cancellationToken);
        }

        protected virtual Task<TResult> SignInAsync<TResult>(TUser user, string accountType, bool isPersistent = true, CancellationToken cancellationToken = default) where TResult : BaseTokenResponse
        {
            return SignInAsync<TUser, TResult>(user, accountType, isPersistent, cancellationToken);
        }

        protected virtual async Task<TResult> SignInAsync<TUserData, TResult>(TUserData user, string password, string accountType, bool isPersistent = true, CancellationToken cancellationToken = default)
            where TResult : BaseTokenResponse
        {
            // Null means refused: the value is not an IUser<TKey>, or it is locked. A count of 5
            // is refused before the password is checked, so even a correct password fails until
            // the password-free overload resets the count.
            if (user is not IUser<TKey> data || data.AccessFailedCount >= _AccessFailedMaxCount)
            {
                return null;
            }
            if (!CurrentPasswordHasher.VerifyHashedPassword(data.PasswordHash, password))
            {
                // The counter rises only on a wrong password: with count 4, one more miss makes it
                // 5 and locks the account.
                data.AccessFailedCount++;
                await UpdateBySignInAsync(user, cancellationToken).ConfigureAwait(false);
                return null;
            }
            // A correct password continues to the password-free overload, which sets the counter
            // back to zero.
            return await SignInAsync<TUserData, TResult>(user, accountType, isPersistent, cancellationToken).ConfigureAwait(false);
        }

        protected virtual async Task<TResult> SignInAsync<TUserData, TResult>(TUserData user, string accountType, bool isPersistent = true, CancellationToken cancellationToken = default)
            where TResult : BaseTokenResponse
        {
            if (user is IUser<TKey> data)
            {
                data.AccessFailedCount = 0;
                // The UTC time from SystemClock is converted to the server's local time before it
                // is stored.
                data.LastLoginDate = new SystemClock().UtcNow.LocalDateTime;
                await UpdateBySignInAsync(user, cancellationToken).ConfigureAwait(false);
            }
            var identity = SignInManager.CreateMemberIdentity(user, accountType);
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var id = identity.GetUserId();
            if (!string.IsNullOrWhiteSpace(accountType))
            {
                // Each key is added only when its value is non-blank, so the properties may hold
                // neither.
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
            // The callback receives the user id as a string, converts it to TKey and waits
            // synchronously on GetRefreshTokenAsync for the token text.
            return Context.GetToken<TResult>(identity, authenticationProperties, id => GetRefreshTokenAsync(new UserKey<TKey> { Id = id.ChangeType<TKey>(), AccocuntType = accountType }, cancellationToken).ConfigureAwait(false).GetAwaiter().GetResult());
        }

        /// <summary>
        /// Case and surrounding spaces are ignored; blank or unlisted names give 0, which packs as
        /// no account type.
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
        /// Only the listed codes produce names; 0 or any other value gives an empty string.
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
        /// The base hook saves nothing and returns true; the sign-in methods never check its
        /// result.
        /// </summary>
        protected virtual Task<bool> UpdateBySignInAsync<TUserData>(TUserData user, CancellationToken cancellationToken = default) => Task.FromResult(true);
    }
}
