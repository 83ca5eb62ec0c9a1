/*
 * Extension methods on IBaseService that resolve the current account and personnel ids. Each one
 * reads a shared cache first and falls back to the internal HTTP API on a miss. Any id argument
 * that is zero or negative is replaced by a value from the caller's claims, the request's project
 * id or the user id. HTTP calls use the "INTERNAL" named client, pointed at the incoming request's
 * address and carrying its forwardable headers. StoreCurrentAccountAsync and
 * RemoveCurrentAccountAsync build the same key as GetPersonnelInfoAsync, so they write and evict
 * the entry it reads.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;
using VelraTro.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;

namespace VelraTro.Services;

public static class BaseServiceExtentions
{
    /// <summary>
    /// Placeholders are owner id, project id and personnel id. For example, owner 3, project 7 and
    /// personnel 42 give "CURRENT_ACCOUNT_INFO_3:7:42". Three methods format keys with this, so the
    /// values they pass must resolve the same way.
    /// </summary>
    private const string CACHE_KEY_FORMAT = "CURRENT_ACCOUNT_INFO_{0}:{1}:{2}";
    /// <summary>
    /// Placeholders are the numeric card type and the id number string.
    /// </summary>
    private const string PERSONNELID_CACHE_KEY_FORMAT = "VelraTro.Labor.Service:IdCardService:{0}:{1}";

    /// <summary>
    /// Async GetCurrentAccount
    /// </summary>
    /// <param name="service"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public static Task<CurrentAccount> GetCurrentAccountAsync(this IBaseService service, CancellationToken cancellationToken = default)
        => service.GetPersonnelInfoAsync(cancellationToken: cancellationToken);

    /// <summary>
    /// GetPersonnelIdOrDefaultAsync
    /// </summary>
    /// <param name="service"></param>
    /// <param name="type"></param>
    /// <param name="idNum"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public static async Task<long> GetPersonnelIdAsync(
        this IBaseService service,
        CardType type,
        string idNum,
        CancellationToken cancellationToken = default)
    {
        // build cache key
        // from cache
        var cache = service.Service.GetService<Microsoft.Extensions.Caching.ICache>();
        // Casting to sbyte writes the enum's numeric value rather than its name, and the same
        // number goes into the query string below.
        var cacheKey = string.Format(PERSONNELID_CACHE_KEY_FORMAT, (sbyte)type, idNum);

        // get data
        var personnelId = await cache.RetrieveAsync<long>(cacheKey, cancellationToken).ConfigureAwait(false);
        // When the cached value passes HasVal, the method returns it without an HTTP call.
        if (personnelId.HasVal())
        {
            return personnelId;
        }

        var factory = service.Service.GetService<IHttpClientFactory>();
        // The client is disposed when the method returns, because of the using declaration.
        using var client = factory.CreateClient("INTERNAL");

        // set header
        var ctx = service.Service.GetService<IHttpContextAccessor>()?.HttpContext;
        // Without an HttpContext, no base address or forwarded headers are set here, so the
        // relative path relies on how the INTERNAL client is registered.
        if (ctx != null)
        {
            client.BaseAddress = ctx.Request.Url();
            // Incoming headers are copied so the internal endpoint receives the caller's request
            // headers, minus the names in _unsupportedHeaders.
            foreach (var header in ctx.Request.Headers.Where(x => IsSupportedHeader(x)))
            {
                // TryAddWithoutValidation skips header format checks and keeps every value of a
                // multi-valued header.
                client.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value.ToArray());
            }
        }

        // call API
        var jsonResult = await client
            .GetStringAsync(string.Format("/Labor/Account/GetPersonnelIdByIdCard?type={0}&idNum={1}", (sbyte)type, idNum))
            .ConfigureAwait(false);

        // analysis result
        var result = jsonResult.ToObject<ApiResult<ValueResponse<long>>>(DeserializerFormat.Ignore);
        // The looked-up value is replaced only when the call succeeded and returned data.
        // Otherwise the value from the cache lookup is returned unchanged.
        if (result.HasVal() && result.IsSuccessful && result.Data.HasVal())
        {
            personnelId = result.Data.Value;
        }
        // The id fetched from the API is returned but not written to the cache in this method.
        return personnelId;
    }

    /// <summary>
    /// Async GetPersonnelIdOrDefaultAsync
    /// </summary>
    /// <param name="service"></param>
    /// <param name="personnelId"></param>
    /// <param name="teamId"></param>
    /// <param name="corpId"></param>
    /// <param name="projectId"></param>
    /// <param name="ownerId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public static async Task<CurrentAccount> GetPersonnelInfoAsync(
        this IBaseService service,
        long personnelId = 0,
        long teamId = 0,
        long corpId = 0,
        long projectId = 0,
        long ownerId = 0,
        CancellationToken cancellationToken = default)
    {
        // Stays null and is returned as such when no personnel id can be resolved.
        CurrentAccount? info = null;

        // get info from input
        ownerId = ownerId > 0 ? ownerId : service.GetClaimValue<long>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/ownerid");
        projectId = projectId > 0 ? projectId : service.GetProjectId();
        corpId = corpId > 0 ? corpId : service.GetClaimValue<long>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/corpid");
        teamId = teamId > 0 ? teamId : service.GetClaimValue<long>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/teamid");
        // Argument order does not matter: each id falls back on its own, so passing only
        // personnelId still fills the others from the caller's claims.
        personnelId = personnelId > 0 ? personnelId : service.GetUserId<long>();

        // not valid personnel info
        if (personnelId <= 0)
        {
            // The result is null when neither the argument nor the current user id is positive.
            return info;
        }

        // get info by personnel Id
        var cache = service.Service.GetService<Microsoft.Extensions.Caching.ICache>();
        var key = string.Format(CACHE_KEY_FORMAT, ownerId, projectId, personnelId);
        info = await cache.RetrieveAsync<CurrentAccount>(key, cancellationToken).ConfigureAwait(false);
        // A cached entry with an empty AccountName counts as a miss and is fetched again.
        if (info is null || info.AccountName.IsEmpty())
        {
            var factory = service.Service.GetService<IHttpClientFactory>();
            using var client = factory.CreateClient("INTERNAL");

            var ctx = service.Service.GetService<IHttpContextAccessor>()?.HttpContext;
            if (ctx != null)
            {
                client.BaseAddress = ctx.Request.Url();
                foreach (var header in ctx.Request.Headers.Where(x => IsSupportedHeader(x)))
                {
                    client.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value.ToArray());
                }
            }

            var jsonResult = await client
                .GetStringAsync(string.Format("/Labor/Account/GetInfo?personnelId={0}&teamId={1}&corpId={2}&projectId={3}&ownerId={4}", personnelId, teamId, corpId, projectId, ownerId))
                .ConfigureAwait(false);
            // DeserializerFormat.Ignore is passed to ToObject here, as in GetPersonnelIdAsync.
            var result = jsonResult.ToObject<ApiResult<CurrentAccount>>(DeserializerFormat.Ignore);
            if (result.HasVal() && result.IsSuccessful && result.Data.HasVal())
            {
                info = result.Data;
            }

            // Only accounts with a name are cached, matching the check above, so an incomplete
            // result is retried on the next call instead of being served from the cache.
            if (info.HasVal() && info.AccountName.HasVal())
            {
                await cache.StoreAsync(key, info, cancellationToken: cancellationToken).ConfigureAwait(false);
            }
        }
        return info;
    }

    /// <summary>
    /// Store Current Account
    /// </summary>
    /// <param name="service"></param>
    /// <param name="func"></param>
    /// <param name="personnelId"></param>
    /// <param name="projectId"></param>
    /// <param name="ownerId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public static Task<bool> StoreCurrentAccountAsync(
        this IBaseService service,
        Func<CurrentAccount?> func,
        long personnelId = 0,
        long projectId = 0,
        long ownerId = 0,
        CancellationToken cancellationToken = default)
    {
        // A null func returns false without reading claims or touching the cache.
        if (func != null)
        {
            ownerId = ownerId > 0 ? ownerId : service.GetClaimValue<long>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/ownerid");
            projectId = projectId > 0 ? projectId : service.GetProjectId();
            personnelId = personnelId > 0 ? personnelId : service.GetUserId<long>();
            var key = string.Format(CACHE_KEY_FORMAT, ownerId, projectId, personnelId);
            var cache = service.Service.GetService<Microsoft.Extensions.Caching.ICache>();

            // func runs after the key is built, and only when it is not null.
            var account = func();

            // A null account stores nothing and yields false.
            if (account != null)
            {
                return cache.StoreAsync(key, account, cancellationToken: cancellationToken);
            }
        }
        return Task.FromResult(false);
    }

    /// <summary>
    /// personnelId is required, but zero still falls back to the current user id, like in the other
    /// methods.
    /// </summary>
    public static Task<bool> RemoveCurrentAccountAsync(
        this IBaseService service,
        long personnelId,
        long projectId = 0,
        long ownerId = 0,
        CancellationToken cancellationToken = default)
    {
        ownerId = ownerId > 0 ? ownerId : service.GetClaimValue<long>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/ownerid");
        projectId = projectId > 0 ? projectId : service.GetProjectId();
        personnelId = personnelId > 0 ? personnelId : service.GetUserId<long>();
        var key = string.Format(CACHE_KEY_FORMAT, ownerId, projectId, personnelId);

        var cache = service.Service.GetService<Microsoft.Extensions.Caching.ICache>();
        // Evicting the entry makes the next GetPersonnelInfoAsync call for the same key go to the
        // API.
        return cache.RemoveAsync(key, cancellationToken);
    }

    /// <summary>
    /// The header name is lowercased before the lookup, so "Host" and "HOST" both match the
    /// lowercase entries.
    /// </summary>
    private static bool IsSupportedHeader(KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues> header)
        => !_unsupportedHeaders.Contains(header.Key.ToLower());

    /// <summary>
    /// These name the incoming connection or its transfer, not the caller, so they are left for
    /// HttpClient to set on the new request.
    /// </summary>
    private static readonly string[] _unsupportedHeaders = ["host", "accept-encoding", "connection", "keep-alive", "proxy-connection", "te", "trailer", "transfer-encoding", "upgrade", "expect"];
}
