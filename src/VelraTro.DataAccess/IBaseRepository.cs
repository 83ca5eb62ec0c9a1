/*
 * Declares the data-access contract that services work against: reading one entity, lists, pages,
 * counts and existence checks, plus adding, updating, deleting and logically deleting entities of
 * type T keyed by TKey. Most operations have a synchronous member and an async twin. Filters come
 * as SQL condition text with a parameter object, as a where-conditions object, or for lists as an
 * expression. The one-parameter interface fixes TKey to Guid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using VelraTro.Model;

namespace VelraTro.DataAccess
{
    /// <summary>
    /// 仓储接口，由服务的调用方提供 / Repository, handed in by the service's caller
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="T"></typeparam>
    public interface IBaseRepository<TKey, T>
    {
        T Get(TKey id);
        /// <summary>
        /// Takes raw SQL with its parameter object; timeout and command type are nullable so the
        /// caller may leave them unset.
        /// </summary>
        T Get(string sql, object param, int? commandTimeout, CommandType? commandType);
        /// <summary>
        /// These four differ only in how rows are filtered: none, condition text with parameters, a
        /// where-conditions object, or an expression; the expression form takes no size.
        /// </summary>
        IEnumerable<T> GetList(int size, string orderBy);
        IEnumerable<T> GetList(int size, string conditions, object parameters, string orderBy);
        IEnumerable<T> GetList(int size, object whereConditions, string orderBy);
        IEnumerable<T> GetList(Expression<Func<T, bool>> predicate, string orderBy);
        IEnumerable<T> GetAll();
        IEnumerable<T> GetAll(string conditions, object parameters);
        IEnumerable<T> GetAll(object whereConditions);
        /// <summary>
        /// Returns the new entity's key; userId is typed object so any key type of the acting user
        /// fits.
        /// </summary>
        TKey Add(T entity, object userId);
        void Add(T[] entities, object userId);
        bool Update(T entity, object userId);
        bool Delete(TKey id);
        bool Delete(T entity);
        /// <summary>
        /// Unlike Delete, the logical delete takes the acting user's id, as Add and Update do.
        /// </summary>
        bool LogicDelete(TKey id, object userId);
        bool LogicDelete(T entity, object userId);
        /// <summary>
        /// Note the argument order: conditions, then orderby, then parameters, unlike Count and
        /// GetAll, where parameters follows conditions directly.
        /// </summary>
        PagedList<T> GetPaged(int pageSize, int pageIndex, string conditions, string orderby, object parameters);
        PagedList<T> GetPaged(int pageSize, int pageIndex, object whereConditions, string orderby);
        int Count(string conditions, object parameters);
        int Count(object whereConditions);
        bool Exists(TKey id);
        bool Exists(object whereConditions);
        bool Exists(string conditions, object parameters);

        /// <summary>
        /// 由排序字典生成排序语句 / Order-by text of a sort dictionary
        /// </summary>
        string GetSort<TResponse>(IDictionary<string, OrderType> sort);

        /// <summary>
        /// Async members from here on take an optional CancellationToken as their last parameter.
        /// </summary>
        Task<T> GetAsync(TKey id, CancellationToken cancellationToken = default);
        Task<T> GetAsync(string sql, object param, int? commandTimeout, CommandType? commandType, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetListAsync(int size, string orderBy, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetListAsync(int size, string conditions, object parameters, string orderBy, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetListAsync(int size, object whereConditions, string orderBy, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetListAsync(Expression<Func<T, bool>> predicate, string orderBy, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetAllAsync(CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetAllAsync(string conditions, object parameters, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetAllAsync(object whereConditions, CancellationToken cancellationToken = default);
        Task<PagedList<T>> GetPagedAsync(int pageSize, int pageIndex, string conditions, string orderby, object parameters, CancellationToken cancellationToken = default);
        Task<PagedList<T>> GetPagedAsync(int pageSize, int pageIndex, object whereConditions, string orderby, CancellationToken cancellationToken = default);
        /// <summary>
        /// Keys come back only from the single-entity form; the batch form is a bare Task.
        /// </summary>
        Task<TKey> AddAsync(T entity, object userId, CancellationToken cancellationToken = default);
        Task AddAsync(T[] entities, object userId, CancellationToken cancellationToken = default);
        Task<bool> UpdateAsync(T entity, object userId, CancellationToken cancellationToken = default);
        Task<bool> DeleteAsync(TKey id, CancellationToken cancellationToken = default);
        Task<bool> DeleteAsync(T entity, CancellationToken cancellationToken = default);
        /// <summary>
        /// Deleting by condition text exists only in async form; there is no synchronous
        /// counterpart.
        /// </summary>
        Task<bool> DeleteAsync(string conditions, object parameters, CancellationToken cancellationToken = default);
        Task<bool> LogicDeleteAsync(TKey id, object userId, CancellationToken cancellationToken = default);
        Task<bool> LogicDeleteAsync(T entity, object userId, CancellationToken cancellationToken = default);
        Task<int> CountAsync(string conditions, object parameters, CancellationToken cancellationToken = default);
        Task<int> CountAsync(object whereConditions, CancellationToken cancellationToken = default);
        Task<bool> ExistsAsync(TKey id, CancellationToken cancellationToken = default);
        Task<bool> ExistsAsync(object whereConditions, CancellationToken cancellationToken = default);
        Task<bool> ExistsAsync(string conditions, object parameters, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// 以 Guid 为主键的仓储接口 / Repository keyed by Guid
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IBaseRepository<T> : IBaseRepository<Guid, T>
    {
    }
}
