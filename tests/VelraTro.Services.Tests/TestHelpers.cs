/*
 * Supplies the fakes and sample types that the service tests build on. ClaimsServiceContext
 * answers claim and parameter lookups from two dictionaries and records what GetToken receives.
 * OrderRepository keeps orders in a list and logs the calls that matter, while TestCache and
 * TicketStore hold cache entries and authentication tickets in memory. OrderService and
 * GeneralOrderService are thin subclasses that let tests construct the library's base services
 * over these fakes.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Linq.Expressions;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Caching;
using Microsoft.Extensions.DependencyInjection;
using VelraTro.DataAccess;
using VelraTro.Identity;
using VelraTro.IdentityModel.Tokens;
using VelraTro.Model;
using VelraTro.Model.Extentions;

namespace VelraTro.Services.Tests;

/// <summary>
/// Claim types that the library reads.
/// </summary>
public static class ClaimNames
{
    /// <summary>
    /// Prefix shared by the account claims below; ManageTeamIds is built from a separate path and
    /// does not use it.
    /// </summary>
    private const string Account = "http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/";
    public const string RealName = Account + "realname";
    public const string NickName = Account + "nickname";
    public const string AccountType = Account + "type";
    public const string ProjectId = Account + "projectid";
    public const string CorpId = Account + "corpid";
    public const string TeamId = Account + "teamid";
    public const string OwnerId = Account + "ownerid";
    public const string SecurityStamp = Account + "securitystamp";
    public const string ManageTeamIds = "http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/manage/teamids";
}

/// <summary>
/// Entity that the repository fake stores; Id is the value that lookups, updates and deletes match
/// on.
/// </summary>
public class Order
{
    public long Id { get; set; }
    public string Name { get; set; }
    public decimal Amount { get; set; }
}

public class OrderResponse
{
    public long Id { get; set; }
    public string Name { get; set; }
}

public class OrderRequest : IUpdateRequest<long>
{
    public long Id { get; set; }
    public string Name { get; set; }
}

/// <summary>
/// User entity for the sign-in tests; AccessFailedCount, LastLoginDate and PasswordHash are the
/// fields those tests expect sign-in to read and change.
/// </summary>
public class Member : IDataEntity<long>, IUser<long>
{
    public long Id { get; set; }
    public int AccessFailedCount { get; set; }
    public DateTime LastLoginDate { get; set; }
    public string PasswordHash { get; set; }
}

public class TokenResponse : BaseTokenResponse
{
}

/// <summary>
/// Service context over claims and request parameters; values other than strings are read as JSON.
/// </summary>
public sealed class ClaimsServiceContext : IServiceContext
{
    /// <summary>
    /// A null provider is replaced by an empty one, so Service is never null, but resolving any
    /// service from the empty provider finds nothing.
    /// </summary>
    public ClaimsServiceContext(IServiceProvider service = null)
    {
        Service = service ?? new ServiceCollection().BuildServiceProvider();
    }

    public IServiceProvider Service { get; }
    public Dictionary<string, string> Claims { get; } = new();
    public Dictionary<string, string> Parameters { get; } = new();
    /// <summary>
    /// True as soon as a NameIdentifier claim is present, whatever its value; GetUserId reads the
    /// same key.
    /// </summary>
    public bool IsAuthenticated => Claims.ContainsKey(ClaimTypes.NameIdentifier);
    /// <summary>
    /// Created once per instance, so every read during one test sees the same value.
    /// </summary>
    public Guid RequestBatchNo { get; } = Guid.NewGuid();
    public AuthenticationHeaderValue Authentication { get; set; }

    /// <summary>
    /// What the last GetToken call was given.
    /// </summary>
    public (ClaimsIdentity Identity, AuthenticationProperties Properties, Func<string, string> RefreshToken) Token { get; private set; }

    public TValue GetUserId<TValue>() where TValue : IConvertible => Read<TValue>(Claims, ClaimTypes.NameIdentifier);
    public TValue GetParameterValue<TValue>(string name) => Read<TValue>(Parameters, name);
    /// <summary>
    /// The ParameterType argument is ignored; this overload reads the same dictionary in the same
    /// way as the overload above.
    /// </summary>
    public TValue GetParameterValue<TValue>(string name, ParameterType type) => Read<TValue>(Parameters, name);
    public TValue GetClaimValue<TValue>(string claimType) => Read<TValue>(Claims, claimType);

    /// <summary>
    /// Stores the three arguments in Token, replacing those of any earlier call, and returns a
    /// fresh TResult with no properties set. TResult needs a public parameterless constructor, or
    /// Activator throws MissingMethodException.
    /// </summary>
    public TResult GetToken<TResult>(ClaimsIdentity identity, AuthenticationProperties properties, Func<string, string> refreshToken)
        where TResult : BaseTokenResponse
    {
        Token = (identity, properties, refreshToken);
        return Activator.CreateInstance<TResult>();
    }

    /// <summary>
    /// A missing key gives default(TValue). When TValue is string, the stored text is returned as
    /// it is. Any other type parses the text as JSON, so 42 reads as the number 42 for long and
    /// true reads as true for bool. Text that is not valid JSON for the type, such as abc for an
    /// int, makes JsonSerializer throw.
    /// </summary>
    private static TValue Read<TValue>(Dictionary<string, string> values, string key)
    {
        if (!values.TryGetValue(key, out var value))
        {
            return default;
        }
        return typeof(TValue) == typeof(string) ? (TValue)(object)value : JsonSerializer.Deserialize<TValue>(value);
    }
}

/// <summary>
/// Repository over an in-memory list of orders that records each call with the argument that matters to it.
/// </summary>
public sealed class OrderRepository : IBaseRepository<long, Order>
{
    /// <summary>
    /// Tests seed Items directly and read Calls afterwards to see which method ran and with what
    /// argument.
    /// </summary>
    public List<Order> Items { get; } = new();
    /// <summary>
    /// Holds one entry per recorded call: the method name and the argument most relevant to it,
    /// such as the id, the orderBy text or the userId.
    /// </summary>
    public List<(string Method, object Argument)> Calls { get; } = new();

    /// <summary>
    /// Records the call and passes the result through unchanged, so each method can both log and
    /// return in one expression.
    /// </summary>
    private TResult Seen<TResult>(TResult result, string method, object argument)
    {
        Calls.Add((method, argument));
        return result;
    }

    /// <summary>
    /// Copies the first size items in list order. A size of zero or less yields an empty list.
    /// </summary>
    private List<Order> Take(int size) => Items.Take(size).ToList();

    /// <summary>
    /// pageIndex starts at 1. With pageSize 10, page 2 skips 10 items and takes the next 10, and
    /// page 1 skips none. TotalCount is the full list size whichever page is asked for. A pageIndex
    /// of 0 or less gives a skip count of zero or below, which Skip treats as zero.
    /// </summary>
    private PagedList<Order> Page(int pageSize, int pageIndex) => new PagedList<Order>
    {
        Items = Items.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList(),
        PageIndex = pageIndex,
        PageSize = pageSize,
        TotalCount = Items.Count,
    };

    public Order Get(long id) => Seen(Items.FirstOrDefault(i => i.Id == id), nameof(Get), id);
    /// <summary>
    /// Ignores the query and returns the first item, or null on an empty list, recording the SQL
    /// text.
    /// </summary>
    public Order Get(string sql, object param, int? commandTimeout, CommandType? commandType) => Seen(Items.FirstOrDefault(), nameof(Get), sql);
    /// <summary>
    /// The three size-based overloads behave alike: they ignore any conditions and record only
    /// orderBy.
    /// </summary>
    public IEnumerable<Order> GetList(int size, string orderBy) => Seen(Take(size), nameof(GetList), orderBy);
    public IEnumerable<Order> GetList(int size, string conditions, object parameters, string orderBy) => Seen(Take(size), nameof(GetList), orderBy);
    public IEnumerable<Order> GetList(int size, object whereConditions, string orderBy) => Seen(Take(size), nameof(GetList), orderBy);
    /// <summary>
    /// The only list query that filters, by compiling the expression and running it over Items.
    /// </summary>
    public IEnumerable<Order> GetList(Expression<Func<Order, bool>> predicate, string orderBy) => Seen(Items.Where(predicate.Compile()).ToList(), nameof(GetList), orderBy);
    public IEnumerable<Order> GetAll() => Seen(Items.ToList(), nameof(GetAll), null);
    /// <summary>
    /// Condition overloads still return every item; only the conditions are recorded.
    /// </summary>
    public IEnumerable<Order> GetAll(string conditions, object parameters) => Seen(Items.ToList(), nameof(GetAll), conditions);
    public IEnumerable<Order> GetAll(object whereConditions) => Seen(Items.ToList(), nameof(GetAll), whereConditions);

    /// <summary>
    /// Appends without assigning an Id and returns the Id the entity already carries. The recorded
    /// argument is userId.
    /// </summary>
    public long Add(Order entity, object userId)
    {
        Items.Add(entity);
        return Seen(entity.Id, nameof(Add), userId);
    }

    /// <summary>
    /// The batch overload records one call for the whole array.
    /// </summary>
    public void Add(Order[] entities, object userId)
    {
        Items.AddRange(entities);
        Seen(true, nameof(Add), userId);
    }

    /// <summary>
    /// Expects an order with the same Id to be present, because FindIndex returns -1 otherwise and
    /// the indexer then throws ArgumentOutOfRangeException. The stored object is replaced by the
    /// given one.
    /// </summary>
    public bool Update(Order entity, object userId)
    {
        Items[Items.FindIndex(i => i.Id == entity.Id)] = entity;
        return Seen(true, nameof(Update), userId);
    }

    /// <summary>
    /// Removes every item with the id and returns true when at least one was removed. The entity
    /// overload routes here by Id, so both forms record Delete with the id.
    /// </summary>
    public bool Delete(long id) => Seen(Items.RemoveAll(i => i.Id == id) > 0, nameof(Delete), id);
    public bool Delete(Order entity) => Delete(entity.Id);
    /// <summary>
    /// Leaves Items unchanged and only reports whether the id exists, recording userId.
    /// </summary>
    public bool LogicDelete(long id, object userId) => Seen(Items.Any(i => i.Id == id), nameof(LogicDelete), userId);
    public bool LogicDelete(Order entity, object userId) => LogicDelete(entity.Id, userId);
    public PagedList<Order> GetPaged(int pageSize, int pageIndex, string conditions, string orderby, object parameters) => Seen(Page(pageSize, pageIndex), nameof(GetPaged), orderby);
    public PagedList<Order> GetPaged(int pageSize, int pageIndex, object whereConditions, string orderby) => Seen(Page(pageSize, pageIndex), nameof(GetPaged), orderby);
    /// <summary>
    /// Count and Exists ignore their conditions and are not recorded in Calls. The condition forms
    /// of Exists are true whenever the list is non-empty.
    /// </summary>
    public int Count(string conditions, object parameters) => Items.Count;
    public int Count(object whereConditions) => Items.Count;
    public bool Exists(long id) => Items.Any(i => i.Id == id);
    public bool Exists(object whereConditions) => Items.Count > 0;
    public bool Exists(string conditions, object parameters) => Items.Count > 0;
    /// <summary>
    /// Writes each key followed by the name of its OrderType value, in dictionary order, and
    /// separates the pairs with a comma and a space.
    /// </summary>
    public string GetSort<TResponse>(IDictionary<string, OrderType> sort) => string.Join(", ", sort.Select(s => $"{s.Key} {s.Value}"));

    /// <summary>
    /// The async forms run the matching synchronous method and wrap its result in a completed task.
    /// They therefore record the same calls, and none of them checks the cancellation token.
    /// </summary>
    public Task<Order> GetAsync(long id, CancellationToken cancellationToken = default) => Task.FromResult(Get(id));
    public Task<Order> GetAsync(string sql, object param, int? commandTimeout, CommandType? commandType, CancellationToken cancellationToken = default) => Task.FromResult(Get(sql, param, commandTimeout, commandType));
    public Task<IEnumerable<Order>> GetListAsync(int size, string orderBy, CancellationToken cancellationToken = default) => Task.FromResult(GetList(size, orderBy));
    public Task<IEnumerable<Order>> GetListAsync(int size, string conditions, object parameters, string orderBy, CancellationToken cancellationToken = default) => Task.FromResult(GetList(size, conditions, parameters, orderBy));
    public Task<IEnumerable<Order>> GetListAsync(int size, object whereConditions, string orderBy, CancellationToken cancellationToken = default) => Task.FromResult(GetList(size, whereConditions, orderBy));
    public Task<IEnumerable<Order>> GetListAsync(Expression<Func<Order, bool>> predicate, string orderBy, CancellationToken cancellationToken = default) => Task.FromResult(GetList(predicate, orderBy));
    public Task<IEnumerable<Order>> GetAllAsync(CancellationToken cancellationToken = default) => Task.FromResult(GetAll());
    public Task<IEnumerable<Order>> GetAllAsync(string conditions, object parameters, CancellationToken cancellationToken = default) => Task.FromResult(GetAll(conditions, parameters));
    public Task<IEnumerable<Order>> GetAllAsync(object whereConditions, CancellationToken cancellationToken = default) => Task.FromResult(GetAll(whereConditions));
    public Task<PagedList<Order>> GetPagedAsync(int pageSize, int pageIndex, string conditions, string orderby, object parameters, CancellationToken cancellationToken = default) => Task.FromResult(GetPaged(pageSize, pageIndex, conditions, orderby, parameters));
    public Task<PagedList<Order>> GetPagedAsync(int pageSize, int pageIndex, object whereConditions, string orderby, CancellationToken cancellationToken = default) => Task.FromResult(GetPaged(pageSize, pageIndex, whereConditions, orderby));
    public Task<long> AddAsync(Order entity, object userId, CancellationToken cancellationToken = default) => Task.FromResult(Add(entity, userId));

    public Task AddAsync(Order[] entities, object userId, CancellationToken cancellationToken = default)
    {
        Add(entities, userId);
        return Task.CompletedTask;
    }

    public Task<bool> UpdateAsync(Order entity, object userId, CancellationToken cancellationToken = default) => Task.FromResult(Update(entity, userId));
    public Task<bool> DeleteAsync(long id, CancellationToken cancellationToken = default) => Task.FromResult(Delete(id));
    public Task<bool> DeleteAsync(Order entity, CancellationToken cancellationToken = default) => Task.FromResult(Delete(entity));
    /// <summary>
    /// Has no synchronous counterpart. It ignores the conditions, clears the whole list, returns
    /// whether anything was removed and is not recorded.
    /// </summary>
    public Task<bool> DeleteAsync(string conditions, object parameters, CancellationToken cancellationToken = default) => Task.FromResult(Items.RemoveAll(_ => true) > 0);
    public Task<bool> LogicDeleteAsync(long id, object userId, CancellationToken cancellationToken = default) => Task.FromResult(LogicDelete(id, userId));
    public Task<bool> LogicDeleteAsync(Order entity, object userId, CancellationToken cancellationToken = default) => Task.FromResult(LogicDelete(entity, userId));
    public Task<int> CountAsync(string conditions, object parameters, CancellationToken cancellationToken = default) => Task.FromResult(Count(conditions, parameters));
    public Task<int> CountAsync(object whereConditions, CancellationToken cancellationToken = default) => Task.FromResult(Count(whereConditions));
    public Task<bool> ExistsAsync(long id, CancellationToken cancellationToken = default) => Task.FromResult(Exists(id));
    public Task<bool> ExistsAsync(object whereConditions, CancellationToken cancellationToken = default) => Task.FromResult(Exists(whereConditions));
    public Task<bool> ExistsAsync(string conditions, object parameters, CancellationToken cancellationToken = default) => Task.FromResult(Exists(conditions, parameters));
}

/// <summary>
/// Cache over a concurrent dictionary; tests can seed or inspect Entries directly.
/// </summary>
public sealed class TestCache : ICache
{
    public ConcurrentDictionary<string, object> Entries { get; } = new();

    /// <summary>
    /// A missing key gives default(T), while a stored value of another type makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public Task<T> RetrieveAsync<T>(string key, CancellationToken cancellationToken = default)
        => Task.FromResult(Entries.TryGetValue(key, out var value) ? (T)value : default);

    /// <summary>
    /// Overwrites any existing entry and always reports success.
    /// </summary>
    public Task<bool> StoreAsync<T>(string key, T value, CancellationToken cancellationToken = default)
    {
        Entries[key] = value;
        return Task.FromResult(true);
    }

    /// <summary>
    /// True only when the key was present to remove.
    /// </summary>
    public Task<bool> RemoveAsync(string key, CancellationToken cancellationToken = default)
        => Task.FromResult(Entries.TryRemove(key, out _));
}

/// <summary>
/// Holds tickets keyed by bearer token text. An unknown token returns null, and storing under an
/// existing token replaces its ticket.
/// </summary>
public sealed class TicketStore : ISecurityToken
{
    public Dictionary<string, AuthenticationTicket> Tickets { get; } = new();
    public AuthenticationTicket RetrieveAuthenticationTicket(string token) => Tickets.GetValueOrDefault(token);
    public void StoreAuthenticationTicket(string token, AuthenticationTicket ticket) => Tickets[token] = ticket;
}

/// <summary>
/// Passes the context and repository straight to the base service. Team exposes the base's CorpId,
/// TeamId and ManageTeamIds together as one tuple.
/// </summary>
public class OrderService : BaseService<long, Order>
{
    public OrderService(IServiceContext context, IBaseRepository<long, Order> repository) : base(context, repository)
    {
    }

    public (long CorpId, long TeamId, IEnumerable<long> ManageTeamIds) Team => (CorpId, TeamId, ManageTeamIds);
}

/// <summary>
/// Takes a service provider rather than a context, matching the GeneralService base constructor.
/// </summary>
public class GeneralOrderService : GeneralService<long, Order>
{
    public GeneralOrderService(IServiceProvider provider, IBaseRepository<long, Order> repository) : base(provider, repository)
    {
    }
}
