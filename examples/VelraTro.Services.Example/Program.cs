// What a consuming service does with VelraTro.Services: it hands in its own service context and cache,
// registers the INTERNAL client at the Labor account service (stubs/LaborAccount here) and derives a
// user service from BaseUserService<long>.
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Caching;
using Microsoft.Extensions.DependencyInjection;
using VelraTro.Common;
using VelraTro.Model;
using VelraTro.Model.Extentions;
using VelraTro.Services;

// Registered as a singleton, so every ICache from this provider is one instance whose entries last
// as long as the provider.
var services = new ServiceCollection().AddSingleton<ICache, DictionaryCache>();
// Environment variables are added before appsettings.json, so the file's LaborAccountUri wins;
// with neither set, the loopback default is used.
services.AddHttpClient("INTERNAL", client => client.BaseAddress = new Uri(ConfigHelper.GetConfigString("LaborAccountUri", "http://127.0.0.1:5080")));
// Built after both registrations; anything added to services later is not in this provider.
var context = new MemberContext(services.BuildServiceProvider(), new Dictionary<string, string>
{
    [ClaimTypes.NameIdentifier] = "1001",
    ["http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/ownerid"] = "3",
    ["http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/projectid"] = "9",
    ["http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/type"] = "MEMBER",
});
var memberService = new MemberService(context);

var account = await memberService.GetCurrentAccountAsync();
Console.WriteLine($"Current account: {account?.AccountName ?? "(none)"}");

// Reads back a token created just before, through the same context.
var refreshToken = await memberService.CreateRefreshTokenAsync();
var userKey = await memberService.ReadRefreshTokenAsync(refreshToken);
Console.WriteLine($"Refresh token: {refreshToken} -> user {userKey.Id}, {userKey.AccocuntType}");

/// <summary>
/// The member service of this example.
/// </summary>
class MemberService : BaseUserService<long>
{
    public MemberService(IServiceContext context) : base(context)
    {
    }

    public Task<string> CreateRefreshTokenAsync() => GetRefreshTokenAsync(new UserKey<long> { Id = GetUserId<long>(), AccocuntType = CurrentAccountType });

    public Task<UserKey<long>> ReadRefreshTokenAsync(string refreshToken) => GetUserKeyByRefreshTokenAsync(refreshToken);
}

/// <summary>
/// A signed-in member's claims, as the consuming service's context.
/// </summary>
class MemberContext : IServiceContext
{
    /// <summary>
    /// Held by reference, not copied, so later changes by the caller show up on every read.
    /// </summary>
    private readonly IDictionary<string, string> _claims;

    public MemberContext(IServiceProvider service, IDictionary<string, string> claims)
    {
        Service = service;
        _claims = claims;
    }

    public IServiceProvider Service { get; }
    /// <summary>
    /// True whatever claims were passed, even none.
    /// </summary>
    public bool IsAuthenticated => true;
    /// <summary>
    /// Set once per instance, at construction.
    /// </summary>
    public Guid RequestBatchNo { get; } = Guid.NewGuid();
    public AuthenticationHeaderValue Authentication => null;
    /// <summary>
    /// With the claims above, GetUserId&lt;long&gt;() converts "1001" to 1001.
    /// </summary>
    public TValue GetUserId<TValue>() where TValue : IConvertible => GetClaimValue<TValue>(ClaimTypes.NameIdentifier);
    /// <summary>
    /// Both overloads ignore the name and return default.
    /// </summary>
    public TValue GetParameterValue<TValue>(string name) => default;
    public TValue GetParameterValue<TValue>(string name, ParameterType type) => default;
    /// <summary>
    /// A missing claim gives default (0 for long); a present one goes through Convert.ChangeType,
    /// so MEMBER read as a number throws FormatException.
    /// </summary>
    public TValue GetClaimValue<TValue>(string claimType) => _claims.TryGetValue(claimType, out var value) ? value.ChangeType<TValue>() : default;

    public TResult GetToken<TResult>(ClaimsIdentity identity, AuthenticationProperties properties, Func<string, string> refreshToken)
        where TResult : BaseTokenResponse => throw new NotSupportedException("This example issues no access token.");
}

/// <summary>
/// An in-process cache.
/// </summary>
class DictionaryCache : ICache
{
    private readonly ConcurrentDictionary<string, object> _entries = new();

    /// <summary>
    /// A missing key gives default; a stored value of another type fails the cast with
    /// InvalidCastException, as with an int read back as long.
    /// </summary>
    public Task<T> RetrieveAsync<T>(string key, CancellationToken cancellationToken = default)
        => Task.FromResult(_entries.TryGetValue(key, out var value) ? (T)value : default);

    /// <summary>
    /// Overwrites any entry under the same key and always reports success; entries never expire.
    /// </summary>
    public Task<bool> StoreAsync<T>(string key, T value, CancellationToken cancellationToken = default)
    {
        _entries[key] = value;
        return Task.FromResult(true);
    }

    /// <summary>
    /// True only when the key was present.
    /// </summary>
    public Task<bool> RemoveAsync(string key, CancellationToken cancellationToken = default)
        => Task.FromResult(_entries.TryRemove(key, out _));
}
