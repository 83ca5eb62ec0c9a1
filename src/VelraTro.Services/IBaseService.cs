/*
 * Declares two service contracts. The base contract exposes a service provider, an authentication
 * flag, the user and project identifiers and claim values. The generic contract adds get, list,
 * paging, add, update, delete, logic-delete, count and exists operations over a key type and an
 * entity type. Every Get, GetList, GetAll and GetPaged overload comes in a pair: one returns T and
 * one returns a caller-chosen TResponse. Filters take three shapes: a conditions string with a
 * parameters object, a where-conditions object, or a LINQ expression over T. Each synchronous
 * member has an async twin with a cancellation token, and DeleteAsync adds one condition-string
 * form of its own.
 */
using DotNetCore.CAP;
using VelraTro.DataAccess;
using VelraTro.IdentityModel.Tokens;
using VelraTro.Model;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace VelraTro.Services
{
    /// <summary>
    /// Carries request-context accessors but no entity type. This lets code that needs only the
    /// caller's identity or project depend on this interface rather than on a keyed service.
    /// </summary>
    public interface IBaseService : IDependency
    {
        IServiceProvider Service { get; }
        bool IsAuthenticated { get; }
        /// <summary>
        /// TValue is restricted to IConvertible, so the user id can be asked for as a numeric or
        /// string type. GetProjectId&lt;TValue&gt; and GetClaimValue&lt;TValue&gt; below carry no
        /// such constraint.
        /// </summary>
        TValue GetUserId<TValue>() where TValue : IConvertible;
        /// <summary>
        /// The non-generic overload fixes the project identifier to long. The generic overload
        /// beside it leaves the type to the caller.
        /// </summary>
        long GetProjectId();
        TValue GetProjectId<TValue>();
        /// <summary>
        /// claimType picks the claim to read. Because TValue is unconstrained, how the value
        /// becomes TValue is decided entirely by the implementing class.
        /// </summary>
        TValue GetClaimValue<TValue>(string claimType);
    }

    /// <summary>
    /// TKey is the type that Add returns and that Get, Delete, LogicDelete and Exists accept. T is
    /// the entity type that predicates and non-generic results are written against. Neither type
    /// parameter is constrained.
    /// </summary>
    public interface IBaseService<TKey, T> : IBaseService
    {
        T Get(TKey id);
        /// <summary>
        /// Same lookup as Get(TKey) but typed as TResponse, so callers can ask for a projection or
        /// mapped shape instead of the entity itself.
        /// </summary>
        TResponse Get<TResponse>(TKey id);
        /// <summary>
        /// Takes raw SQL with an optional parameters object, command timeout and
        /// System.Data.CommandType, such as Text or StoredProcedure. Nullable timeout and command
        /// type mean "not specified" rather than a value.
        /// </summary>
        T Get(string sql, object param = null, int? commandTimeout = null, System.Data.CommandType? commandType = null);
        TResponse Get<TResponse>(string sql, object param = null, int? commandTimeout = null, System.Data.CommandType? commandType = null);
        /// <summary>
        /// Takes size and an optional orderBy string. The overloads that follow add a filter in
        /// string or object form, or swap orderBy for a column-to-OrderType dictionary.
        /// </summary>
        IEnumerable<T> GetList(int size, string orderBy = null);
        IEnumerable<TResponse> GetList<TResponse>(int size, string orderBy = null);
        IEnumerable<T> GetList(int size, string conditions, object paramters = null, string orderBy = null);
        IEnumerable<TResponse> GetList<TResponse>(int size, string conditions, object paramters = null, string orderBy = null);
        IEnumerable<T> GetList(int size, object whereConditions, string orderBy = null);
        IEnumerable<TResponse> GetList<TResponse>(int size, object whereConditions, string orderBy = null);
        /// <summary>
        /// The sort dictionary maps column names to OrderType values. IDictionary does not promise
        /// enumeration order, so with two or more keys the sort precedence depends on the
        /// dictionary instance passed in.
        /// </summary>
        IEnumerable<T> GetList(int size, IDictionary<string, OrderType> sort);
        IEnumerable<TResponse> GetList<TResponse>(int size, IDictionary<string, OrderType> sort);
        IEnumerable<T> GetList(int size, string conditions, IDictionary<string, OrderType> sort, object paramters = null);
        IEnumerable<TResponse> GetList<TResponse>(int size, string conditions, IDictionary<string, OrderType> sort, object paramters = null);
        IEnumerable<T> GetList(int size, object whereConditions, IDictionary<string, OrderType> sort);
        IEnumerable<TResponse> GetList<TResponse>(int size, object whereConditions, IDictionary<string, OrderType> sort);
        /// <summary>
        /// Unlike the other GetList overloads, the expression form takes no size or sort arguments.
        /// </summary>
        IEnumerable<T> GetList(Expression<Func<T, bool>> predicate);
        IEnumerable<TResponse> GetList<TResponse>(Expression<Func<T, bool>> predicate);
        /// <summary>
        /// GetAll overloads take no size, sort or paging arguments, only an optional filter in
        /// string or object form.
        /// </summary>
        IEnumerable<T> GetAll();
        IEnumerable<TResponse> GetAll<TResponse>();
        IEnumerable<T> GetAll(string conditions, object paramters = null);
        IEnumerable<TResponse> GetAll<TResponse>(string conditions, object paramters = null);
        IEnumerable<T> GetAll(object whereConditions);
        IEnumerable<TResponse> GetAll<TResponse>(object whereConditions);
        TKey Add(T entity);
        /// <summary>
        /// Add&lt;TRequest&gt; accepts any request type, while Update&lt;TRequest&gt; requires
        /// IUpdateRequest&lt;TKey&gt;. The optional Action takes no arguments, so it cannot receive
        /// the request, the entity or the new key.
        /// </summary>
        TKey Add<TRequest>(TRequest request, Action action = null);
        /// <summary>
        /// The array overload returns void, so callers get no keys back for the entities passed in.
        /// </summary>
        void Add(T[] entities);
        bool Update(T entity);
        /// <summary>
        /// The IUpdateRequest&lt;TKey&gt; constraint ties the request to this service's key type. A
        /// request built for a long key therefore cannot be passed to a service keyed by Guid.
        /// </summary>
        bool Update<TRequest>(TRequest request, Action action = null) where TRequest : IUpdateRequest<TKey>;
        bool Delete(TKey id);
        bool Delete(T entity);
        /// <summary>
        /// LogicDelete mirrors Delete's entity and key forms as a separate operation; its effect is
        /// left to the implementing class.
        /// </summary>
        bool LogicDelete(T entity);
        bool LogicDelete(TKey id);
        /// <summary>
        /// Unlike the GetList overloads, orderby has no default here and must always be passed,
        /// though null fits the string type. The signature does not say whether pageIndex counts
        /// from 0 or 1.
        /// </summary>
        PagedList<T> GetPaged(int pageSize, int pageIndex, string conditions, string orderby, object paramters = null);
        PagedList<TResponse> GetPaged<TResponse>(int pageSize, int pageIndex, string conditions, string orderby, object paramters = null);
        PagedList<T> GetPaged(int pageSize, int pageIndex, object whereConditions, string orderby);
        PagedList<TResponse> GetPaged<TResponse>(int pageSize, int pageIndex, object whereConditions, string orderby);
        PagedList<T> GetPaged(int pageSize, int pageIndex, string conditions, IDictionary<string, OrderType> sort, object paramters = null);
        PagedList<TResponse> GetPaged<TResponse>(int pageSize, int pageIndex, string conditions, IDictionary<string, OrderType> sort, object paramters = null);
        PagedList<T> GetPaged(int pageSize, int pageIndex, object whereConditions, IDictionary<string, OrderType> sort);
        PagedList<TResponse> GetPaged<TResponse>(int pageSize, int pageIndex, object whereConditions, IDictionary<string, OrderType> sort);
        /// <summary>
        /// Count and Exists take filters but no sort. Exists also offers a lookup by TKey, which
        /// Count does not.
        /// </summary>
        int Count(string conditions, object parameters = null);
        int Count(object whereConditions);
        bool Exists(TKey id);
        bool Exists(object whereConditions);
        bool Exists(string conditions, object parameters = null);
        /// <summary>
        /// Each async member mirrors the synchronous member of the same shape and adds an optional
        /// CancellationToken as its last parameter.
        /// </summary>
        Task<T> GetAsync(TKey id, CancellationToken cancellationToken = default);
        Task<TResponse> GetAsync<TResponse>(TKey id, CancellationToken cancellationToken = default);
        Task<T> GetAsync(string sql, object param = null, int? commandTimeout = null, System.Data.CommandType? commandType = null, CancellationToken cancellationToken = default);
        Task<TResponse> GetAsync<TResponse>(string sql, object param = null, int? commandTimeout = null, System.Data.CommandType? commandType = null, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetListAsync(int size, string orderBy = null, CancellationToken cancellationToken = default);
        Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size, string orderBy = null, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetListAsync(int size, string conditions, object parameters = null, string orderBy = null, CancellationToken cancellationToken = default);
        Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size, string conditions, object parameters = null, string orderBy = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Unlike the synchronous GetList(size, whereConditions, orderBy), orderBy has no default
        /// here. Callers must supply it, null included, before any token.
        /// </summary>
        Task<IEnumerable<T>> GetListAsync(int size, object whereConditions, string orderBy, CancellationToken cancellationToken = default);
        Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size, object whereConditions, string orderBy, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetListAsync(int size, IDictionary<string, OrderType> sort, CancellationToken cancellationToken = default);
        Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size, IDictionary<string, OrderType> sort, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetListAsync(int size, string conditions, IDictionary<string, OrderType> sort, object parameters = null, CancellationToken cancellationToken = default);
        Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size, string conditions, IDictionary<string, OrderType> sort, object parameters = null, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetListAsync(int size, object whereConditions, IDictionary<string, OrderType> sort, CancellationToken cancellationToken = default);
        Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size, object whereConditions, IDictionary<string, OrderType> sort, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetListAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default);
        Task<IEnumerable<TResponse>> GetListAsync<TResponse>(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetAllAsync(CancellationToken cancellationToken = default);
        Task<IEnumerable<TResponse>> GetAllAsync<TResponse>(CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetAllAsync(string conditions, object parameters = null, CancellationToken cancellationToken = default);
        Task<IEnumerable<TResponse>> GetAllAsync<TResponse>(string conditions, object parameters = null, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetAllAsync(object whereConditions, CancellationToken cancellationToken = default);
        Task<IEnumerable<TResponse>> GetAllAsync<TResponse>(object whereConditions, CancellationToken cancellationToken = default);
        Task<PagedList<T>> GetPagedAsync(int pageSize, int pageIndex, string conditions, string orderby, object parameters = null, CancellationToken cancellationToken = default);
        Task<PagedList<TResponse>> GetPagedAsync<TResponse>(int pageSize, int pageIndex, string conditions, string orderby, object parameters = null, CancellationToken cancellationToken = default);
        Task<PagedList<T>> GetPagedAsync(int pageSize, int pageIndex, object whereConditions, string orderby, CancellationToken cancellationToken = default);
        Task<PagedList<TResponse>> GetPagedAsync<TResponse>(int pageSize, int pageIndex, object whereConditions, string orderby, CancellationToken cancellationToken = default);
        Task<PagedList<T>> GetPagedAsync(int pageSize, int pageIndex, string conditions, IDictionary<string, OrderType> sort, object parameters = null, CancellationToken cancellationToken = default);
        Task<PagedList<TResponse>> GetPagedAsync<TResponse>(int pageSize, int pageIndex, string conditions, IDictionary<string, OrderType> sort, object parameters = null, CancellationToken cancellationToken = default);
        Task<PagedList<T>> GetPagedAsync(int pageSize, int pageIndex, object whereConditions, IDictionary<string, OrderType> sort, CancellationToken cancellationToken = default);
        Task<PagedList<TResponse>> GetPagedAsync<TResponse>(int pageSize, int pageIndex, object whereConditions, IDictionary<string, OrderType> sort, CancellationToken cancellationToken = default);
        Task<TKey> AddAsync(T entity, CancellationToken cancellationToken = default);
        /// <summary>
        /// The Action sits before the token. Passing a token therefore needs an explicit action
        /// argument, which may be null, or a named cancellationToken argument.
        /// </summary>
        Task<TKey> AddAsync<TRequest>(TRequest request, Action action = null, CancellationToken cancellationToken = default);
        Task AddAsync(T[] entities, CancellationToken cancellationToken = default);
        Task<bool> UpdateAsync(T entity, CancellationToken cancellationToken = default);
        Task<bool> UpdateAsync<TRequest>(TRequest request, Action action = null, CancellationToken cancellationToken = default) where TRequest : IUpdateRequest<TKey>;
        Task<bool> DeleteAsync(TKey id, CancellationToken cancellationToken = default);
        Task<bool> DeleteAsync(T entity, CancellationToken cancellationToken = default);
        /// <summary>
        /// This condition-string delete exists only in async form. Its bool result follows the same
        /// pattern as the key and entity DeleteAsync overloads.
        /// </summary>
        Task<bool> DeleteAsync(string conditions, object parameters = null, CancellationToken cancellationToken = default);
        Task<bool> LogicDeleteAsync(T entity, CancellationToken cancellationToken = default);
        Task<bool> LogicDeleteAsync(TKey id, CancellationToken cancellationToken = default);
        /// <summary>
        /// The parameters object is optional, as in the other string-condition overloads, so a
        /// conditions string without placeholders can be passed alone.
        /// </summary>
        Task<int> CountAsync(string conditions, object parameters = null, CancellationToken cancellationToken = default);
        Task<int> CountAsync(object whereConditions, CancellationToken cancellationToken = default);
        Task<bool> ExistsAsync(TKey id, CancellationToken cancellationToken = default);
        Task<bool> ExistsAsync(object whereConditions, CancellationToken cancellationToken = default);
        Task<bool> ExistsAsync(string conditions, object parameters = null, CancellationToken cancellationToken = default);
    }
}
