using System;
using System.Collections.Generic;
using System.Data;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using VelraTro.DataAccess;
using VelraTro.Model;

namespace VelraTro.Services;

/// <summary>
/// 通用服务实现 / General service implementation
/// </summary>
public abstract class GeneralService<TKey, T> : GeneralService, IGeneralService<TKey, T>
{
	/// <summary>
	/// The repository is set once in the constructor, and every operation in this class delegates
	/// to it. The converting overloads call the virtual untyped members, so a subclass that
	/// overrides an untyped member also changes the converted form.
	/// </summary>
	private readonly IBaseRepository<TKey, T> _repository;

	/// <summary>
	/// 构造函数 / Constructor
	/// </summary>
	public GeneralService(IServiceProvider provider, IBaseRepository<TKey, T> repository) : base(provider)
	{
		// Stored as given, without a null check.
		_repository = repository;
	}

	#region 同步方法 / Synchronous Methods

	#region Get

	/// <summary>
	/// 根据ID获取实体 / Get entity by ID
	/// </summary>
	public virtual T Get(TKey id)
	{
		return _repository.Get(id);
	}

	/// <summary>
	/// 根据ID获取实体并转换类型 / Get entity by ID and convert type
	/// </summary>
	public virtual TResponse Get<TResponse>(TKey id)
	{
		// This calls the virtual Get(TKey), so an override in a subclass also governs the
		// converted result. Conversion is applied to whatever that returns, including null.
		return Get(id).Convert<TResponse>();
	}

	/// <summary>
	/// 根据SQL查询获取实体 / Get entity by SQL query
	/// </summary>
	public virtual T Get(string sql, object param = null, int? commandTimeout = null, CommandType? commandType = null)
	{
		return _repository.Get(sql, param, commandTimeout, commandType);
	}

	/// <summary>
	/// 根据SQL查询获取实体并转换类型 / Get entity by SQL query and convert type
	/// </summary>
	public virtual TResponse Get<TResponse>(string sql, object param = null, int? commandTimeout = null, CommandType? commandType = null)
	{
		// This goes through the virtual SQL Get, and the result is converted as returned.
		return Get(sql, param, commandTimeout, commandType).Convert<TResponse>();
	}

	#endregion

	#region GetList

	/// <summary>
	/// 获取指定数量的列表 / Get list with specified size
	/// </summary>
	public virtual IEnumerable<T> GetList(int size, string orderBy = null)
	{
		return _repository.GetList(size, orderBy);
	}

	/// <summary>
	/// 获取指定数量的列表并转换类型 / Get list with specified size and convert type
	/// </summary>
	public virtual IEnumerable<TResponse> GetList<TResponse>(int size, string orderBy = null)
	{
		// The null-conditional operator means a null list from the repository yields null, not an
		// empty sequence. This holds for every converting list, all and paged overload below.
		return GetList(size, orderBy)?.ConvertAll<T, TResponse>();
	}

	/// <summary>
	/// 带条件筛选的列表获取 / Get list with conditions
	/// </summary>
	public virtual IEnumerable<T> GetList(int size, string conditions, object paramters = null, string orderBy = null)
	{
		return _repository.GetList(size, conditions, paramters, orderBy);
	}

	/// <summary>
	/// 带条件筛选的列表获取并转换类型 / Get list with conditions and convert type
	/// </summary>
	public virtual IEnumerable<TResponse> GetList<TResponse>(int size, string conditions, object paramters = null, string orderBy = null)
	{
		return GetList(size, conditions, paramters, orderBy)?.ConvertAll<T, TResponse>();
	}

	/// <summary>
	/// 带匿名对象条件的列表获取 / Get list with anonymous object conditions
	/// </summary>
	public virtual IEnumerable<T> GetList(int size, object whereConditions, string orderBy = null)
	{
		return _repository.GetList(size, whereConditions, orderBy);
	}

	/// <summary>
	/// 带匿名对象条件的列表获取并转换类型 / Get list with anonymous object conditions and convert type
	/// </summary>
	public virtual IEnumerable<TResponse> GetList<TResponse>(int size, object whereConditions, string orderBy = null)
	{
		return GetList(size, whereConditions, orderBy)?.ConvertAll<T, TResponse>();
	}

	/// <summary>
	/// 带排序的列表获取 / Get list with sorting
	/// </summary>
	public virtual IEnumerable<T> GetList(int size, IDictionary<string, OrderType> sort)
	{
		return _repository.GetList(size, GetSort<T>(sort));
	}

	/// <summary>
	/// 带排序的列表获取并转换类型 / Get list with sorting and convert type
	/// </summary>
	public virtual IEnumerable<TResponse> GetList<TResponse>(int size, IDictionary<string, OrderType> sort)
	{
		// GetSort<TResponse> turns the dictionary into an order string using the response type.
		// Because that string is passed on, this call binds to GetList(int, string) and not to the
		// dictionary overload. That keeps GetSort<T> from being applied a second time.
		return GetList(size, GetSort<TResponse>(sort))?.ConvertAll<T, TResponse>();
	}

	/// <summary>
	/// 带排序和条件的列表获取 / Get list with sorting and conditions
	/// </summary>
	public virtual IEnumerable<T> GetList(int size, string conditions, IDictionary<string, OrderType> sort, object paramters = null)
	{
		return _repository.GetList(size, conditions, paramters, GetSort<T>(sort));
	}

	/// <summary>
	/// 带排序和条件的列表获取并转换类型 / Get list with sorting and conditions and convert type
	/// </summary>
	public virtual IEnumerable<TResponse> GetList<TResponse>(int size, string conditions, IDictionary<string, OrderType> sort, object paramters = null)
	{
		// The sort is resolved against TResponse. The resulting string binds to GetList(int,
		// string, object, string), so the argument order differs from this method's signature:
		// parameters come before the order string.
		return GetList(size, conditions, paramters, GetSort<TResponse>(sort))?.ConvertAll<T, TResponse>();
	}

	/// <summary>
	/// 带匿名对象和排序的列表获取 / Get list with anonymous object and sorting
	/// </summary>
	public virtual IEnumerable<T> GetList(int size, object whereConditions, IDictionary<string, OrderType> sort)
	{
		return _repository.GetList(size, whereConditions, GetSort<T>(sort));
	}

	/// <summary>
	/// 带匿名对象和排序的列表获取并转换类型 / Get list with anonymous object and sorting and convert type
	/// </summary>
	public virtual IEnumerable<TResponse> GetList<TResponse>(int size, object whereConditions, IDictionary<string, OrderType> sort)
	{
		// The sort is resolved against TResponse, and the resulting string binds to GetList(int,
		// object, string).
		return GetList(size, whereConditions, GetSort<TResponse>(sort))?.ConvertAll<T, TResponse>();
	}

	/// <summary>
	/// 按表达式条件获取列表 / Get list by expression predicate
	/// </summary>
	public virtual IEnumerable<T> GetList(Expression<Func<T, bool>> predicate)
	{
		// The second repository argument is always an empty string on this path. Callers cannot
		// pass an order.
		return _repository.GetList(predicate, "");
	}

	/// <summary>
	/// 按表达式条件获取列表并转换类型 / Get list by expression predicate and convert type
	/// </summary>
	public virtual IEnumerable<TResponse> GetList<TResponse>(Expression<Func<T, bool>> predicate)
	{
		// This goes through the virtual predicate overload before converting.
		return GetList(predicate)?.ConvertAll<T, TResponse>();
	}

	#endregion

	#region GetAll

	/// <summary>
	/// 获取所有实体 / Get all entities
	/// </summary>
	public virtual IEnumerable<T> GetAll()
	{
		return _repository.GetAll();
	}

	/// <summary>
	/// 获取所有实体并转换类型 / Get all entities and convert type
	/// </summary>
	public virtual IEnumerable<TResponse> GetAll<TResponse>()
	{
		return GetAll()?.ConvertAll<T, TResponse>();
	}

	/// <summary>
	/// 按条件获取所有实体 / Get all entities by conditions
	/// </summary>
	public virtual IEnumerable<T> GetAll(string conditions, object paramters = null)
	{
		// Conditions and parameters are forwarded unchanged to the repository.
		return _repository?.GetAll(conditions, paramters);
	}

	/// <summary>
	/// 按条件获取所有实体并转换类型 / Get all entities by conditions and convert type
	/// </summary>
	public virtual IEnumerable<TResponse> GetAll<TResponse>(string conditions, object paramters = null)
	{
		return GetAll(conditions, paramters)?.ConvertAll<T, TResponse>();
	}

	/// <summary>
	/// 按匿名对象条件获取所有实体 / Get all entities by anonymous object conditions
	/// </summary>
	public virtual IEnumerable<T> GetAll(object whereConditions)
	{
		return _repository.GetAll(whereConditions);
	}

	/// <summary>
	/// 按匿名对象条件获取所有实体并转换类型 / Get all entities by anonymous object conditions and convert type
	/// </summary>
	public virtual IEnumerable<TResponse> GetAll<TResponse>(object whereConditions)
	{
		return GetAll(whereConditions)?.ConvertAll<T, TResponse>();
	}

	#endregion

	#region Add

	/// <summary>
	/// 添加实体 / Add entity
	/// </summary>
	public virtual TKey Add(T entity, object userId)
	{
		// Only the single-entity path checks for null. The batch and async entity overloads
		// forward their arguments unchecked.
		if (entity is null)
		{
			throw new ArgumentNullException(paramName: nameof(entity));
		}
		return _repository.Add(entity: entity, userId: userId);
	}

	/// <summary>
	/// 从请求对象添加实体 / Add entity from request object
	/// </summary>
	public virtual TKey Add<TRequest>(TRequest request, Action action = null)
	{
		if (request is null)
		{
			throw new ArgumentNullException(paramName: nameof(request));
		}
		// The action runs before the request is converted. If it throws, nothing is converted or
		// added.
		action?.Invoke();
		// The named userId argument selects Add(T, object) and not this generic overload. The
		// converted entity therefore passes the null check in Add, which reports the parameter as
		// "entity". No user id is ever recorded on this path.
		return Add(entity: request.Convert<T>(), userId: null);
	}

	/// <summary>
	/// 批量添加实体 / Batch add entities
	/// </summary>
	public virtual void Add(T[] entities, object userId)
	{
		// The array is forwarded as given, without null or empty checks.
		_repository.Add(entities: entities, userId: userId);
	}

	#endregion

	#region Update

	/// <summary>
	/// 更新实体 / Update entity
	/// </summary>
	public virtual bool Update(T entity, object userId)
	{
		return _repository.Update(entity: entity, userId: userId);
	}

	/// <summary>
	/// 从请求对象更新实体 / Update entity from request object
	/// </summary>
	public virtual bool Update<TRequest>(TRequest request, object userId, Action action = null) where TRequest : IUpdateRequest<TKey>
	{
		if (request is null)
		{
			throw new ArgumentNullException(paramName: nameof(request));
		}
		// The action runs after the null check and before the row is read. If it throws, nothing
		// is read or written.
		action?.Invoke();
		// The current row is read through the repository directly, so an override of Get(TKey) in
		// a subclass is not used here. The async variant reads through the virtual GetAsync
		// instead.
		var exist = _repository.Get(request.Id);
		// The request is applied onto the loaded entity, and the result replaces it. Whatever
		// Convert returns is what gets written, not the entity as loaded.
		exist = request.Convert(exist);
		// This goes through the virtual Update, so an override in a subclass also applies to
		// request-based updates.
		return Update(exist, userId);
	}

	#endregion

	#region Delete

	/// <summary>
	/// 根据ID物理删除实体 / Physically delete entity by ID
	/// </summary>
	public virtual bool Delete(TKey id)
	{
		// Delegates directly, so no existence check happens before the delete.
		return _repository.Delete(id);
	}

	/// <summary>
	/// 物理删除实体 / Physically delete entity
	/// </summary>
	public virtual bool Delete(T entity)
	{
		// Delegates directly, so no null check is made on the entity.
		return _repository.Delete(entity);
	}

	#endregion

	#region LogicDelete

	/// <summary>
	/// 根据ID逻辑删除实体 / Logically delete entity by ID
	/// </summary>
	public virtual bool LogicDelete(TKey id, object userId)
	{
		// The user id is forwarded for the logical delete. Physical Delete takes none.
		return _repository.LogicDelete(id, userId);
	}

	/// <summary>
	/// 逻辑删除实体 / Logically delete entity
	/// </summary>
	public virtual bool LogicDelete(T entity, object userId)
	{
		return _repository.LogicDelete(entity, userId);
	}

	#endregion

	#region GetPaged - 无排序 / Without sorting

	/// <summary>
	/// 分页获取数据 / Get paged data
	/// </summary>
	public virtual PagedList<T> GetPaged(int pageSize, int pageIndex, string conditions, string orderby, object paramters = null)
	{
		return _repository.GetPaged(pageSize, pageIndex, conditions, orderby, paramters);
	}

	/// <summary>
	/// 分页获取数据并转换类型 / Get paged data and convert type
	/// </summary>
	public virtual PagedList<TResponse> GetPaged<TResponse>(int pageSize, int pageIndex, string conditions, string orderby, object paramters = null)
	{
		// A null page stays null. Otherwise PagedList.Convert maps the items to TResponse.
		return GetPaged(pageSize, pageIndex, conditions, orderby, paramters)?.Convert<T, TResponse>();
	}

	/// <summary>
	/// 按匿名对象条件分页获取 / Get paged data by anonymous object conditions
	/// </summary>
	public virtual PagedList<T> GetPaged(int pageSize, int pageIndex, object whereConditions, string orderby)
	{
		return _repository.GetPaged(pageSize, pageIndex, whereConditions, orderby);
	}

	/// <summary>
	/// 按匿名对象条件分页获取并转换类型 / Get paged data by anonymous object conditions and convert type
	/// </summary>
	public virtual PagedList<TResponse> GetPaged<TResponse>(int pageSize, int pageIndex, object whereConditions, string orderby)
	{
		return GetPaged(pageSize, pageIndex, whereConditions, orderby)?.Convert<T, TResponse>();
	}

	#endregion

	#region GetPaged - 有排序 / With sorting

	/// <summary>
	/// 分页获取数据（带排序） / Get paged data with sorting
	/// </summary>
	public virtual PagedList<T> GetPaged(int pageSize, int pageIndex, string conditions, IDictionary<string, OrderType> sort, object paramters = null)
	{
		return _repository.GetPaged(pageSize, pageIndex, conditions, GetSort<T>(sort), paramters);
	}

	/// <summary>
	/// 分页获取数据（带排序）并转换类型 / Get paged data with sorting and convert type
	/// </summary>
	public virtual PagedList<TResponse> GetPaged<TResponse>(int pageSize, int pageIndex, string conditions, IDictionary<string, OrderType> sort, object paramters = null)
	{
		// The order string is built from TResponse's members and passed to the string-orderby
		// overload. Parameters are forwarded in the same position.
		return GetPaged(pageSize, pageIndex, conditions, GetSort<TResponse>(sort), paramters)?.Convert<T, TResponse>();
	}

	/// <summary>
	/// 按匿名对象条件分页获取（带排序） / Get paged data by anonymous object conditions with sorting
	/// </summary>
	public virtual PagedList<T> GetPaged(int pageSize, int pageIndex, object whereConditions, IDictionary<string, OrderType> sort)
	{
		return _repository.GetPaged(pageSize, pageIndex, whereConditions, GetSort<T>(sort));
	}

	/// <summary>
	/// 按匿名对象条件分页获取（带排序）并转换类型 / Get paged data by anonymous object conditions with sorting and convert type
	/// </summary>
	public virtual PagedList<TResponse> GetPaged<TResponse>(int pageSize, int pageIndex, object whereConditions, IDictionary<string, OrderType> sort)
	{
		// The sort is resolved against TResponse, and the string-orderby overload is used.
		return GetPaged(pageSize, pageIndex, whereConditions, GetSort<TResponse>(sort))?.Convert<T, TResponse>();
	}

	#endregion

	#region Count

	/// <summary>
	/// 按条件统计数量 / Count entities by conditions
	/// </summary>
	public virtual int Count(string conditions, object parameters = null)
	{
		return _repository.Count(conditions, parameters);
	}

	/// <summary>
	/// 按匿名对象条件统计数量 / Count entities by anonymous object conditions
	/// </summary>
	public virtual int Count(object whereConditions)
	{
		return _repository.Count(whereConditions);
	}

	#endregion

	#region Exists

	/// <summary>
	/// 根据ID判断是否存在 / Check existence by ID
	/// </summary>
	public virtual bool Exists(TKey id)
	{
		return _repository.Exists(id);
	}

	/// <summary>
	/// 按匿名对象条件判断是否存在 / Check existence by anonymous object conditions
	/// </summary>
	public virtual bool Exists(object whereConditions)
	{
		return _repository.Exists(whereConditions);
	}

	/// <summary>
	/// 按条件判断是否存在 / Check existence by conditions
	/// </summary>
	public virtual bool Exists(string conditions, object parameters = null)
	{
		return _repository.Exists(conditions, parameters);
	}

	#endregion

	#region GetSort

	/// <summary>
	/// 解析排序规则 / Parse sort rules
	/// </summary>
	protected string GetSort<TResponse>(IDictionary<string, OrderType> sort)
	{
		// The type argument passed to the repository decides which type the sort keys are resolved
		// against. Converting overloads pass TResponse, and entity overloads pass T.
		return _repository.GetSort<TResponse>(sort);
	}

	#endregion

	#endregion

	#region 异步方法 / Asynchronous Methods

	#region Get

	/// <summary>
	/// 异步根据ID获取实体 / Async get entity by ID
	/// </summary>
	public virtual Task<T> GetAsync(TKey id, CancellationToken cancellationToken = default)
	{
		return _repository.GetAsync(id, cancellationToken);
	}

	/// <summary>
	/// 异步根据ID获取实体并转换类型 / Async get entity by ID and convert type
	/// </summary>
	public virtual async Task<TResponse> GetAsync<TResponse>(TKey id, CancellationToken cancellationToken = default)
	{
		// ConfigureAwait(false) lets the conversion run without returning to the caller's
		// synchronization context. Every awaited call in this class does the same.
		return (await GetAsync(id, cancellationToken).ConfigureAwait(false)).Convert<TResponse>();
	}

	/// <summary>
	/// 异步根据SQL查询获取实体 / Async get entity by SQL query
	/// </summary>
	public virtual Task<T> GetAsync(string sql, object param = null, int? commandTimeout = null, CommandType? commandType = null, CancellationToken cancellationToken = default)
	{
		return _repository.GetAsync(sql, param, commandTimeout, commandType, cancellationToken);
	}

	/// <summary>
	/// 异步根据SQL查询获取实体并转换类型 / Async get entity by SQL query and convert type
	/// </summary>
	public virtual async Task<TResponse> GetAsync<TResponse>(string sql, object param = null, int? commandTimeout = null, CommandType? commandType = null, CancellationToken cancellationToken = default)
	{
		return (await GetAsync(sql, param, commandTimeout, commandType, cancellationToken).ConfigureAwait(false)).Convert<TResponse>();
	}

	#endregion

	#region GetList

	/// <summary>
	/// 异步获取指定数量的列表 / Async get list with specified size
	/// </summary>
	public virtual Task<IEnumerable<T>> GetListAsync(int size, string orderBy = null, CancellationToken cancellationToken = default)
	{
		return _repository.GetListAsync(size, orderBy, cancellationToken);
	}

	/// <summary>
	/// 异步获取指定数量的列表并转换类型 / Async get list with specified size and convert type
	/// </summary>
	public virtual async Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size, string orderBy = null, CancellationToken cancellationToken = default)
	{
		// A null result from the awaited call yields null, not an empty sequence.
		return (await GetListAsync(size, orderBy, cancellationToken).ConfigureAwait(false))?.ConvertAll<T, TResponse>();
	}

	/// <summary>
	/// 异步带条件筛选的列表获取 / Async get list with conditions
	/// </summary>
	public virtual Task<IEnumerable<T>> GetListAsync(int size, string conditions, object parameters = null, string orderBy = null, CancellationToken cancellationToken = default)
	{
		return _repository.GetListAsync(size, conditions, parameters, orderBy, cancellationToken);
	}

	/// <summary>
	/// 异步带条件筛选的列表获取并转换类型 / Async get list with conditions and convert type
	/// </summary>
	public virtual async Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size, string conditions, object parameters = null, string orderBy = null, CancellationToken cancellationToken = default)
	{
		return (await GetListAsync(size, conditions, parameters, orderBy, cancellationToken).ConfigureAwait(false))?.ConvertAll<T, TResponse>();
	}

	/// <summary>
	/// 异步带匿名对象条件的列表获取 / Async get list with anonymous object conditions
	/// </summary>
	public virtual Task<IEnumerable<T>> GetListAsync(int size, object whereConditions, string orderBy, CancellationToken cancellationToken = default)
	{
		return _repository.GetListAsync(size, whereConditions, orderBy, cancellationToken);
	}

	/// <summary>
	/// 异步带匿名对象条件的列表获取并转换类型 / Async get list with anonymous object conditions and convert type
	/// </summary>
	public virtual async Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size, object whereConditions, string orderBy, CancellationToken cancellationToken = default)
	{
		return (await GetListAsync(size, whereConditions, orderBy, cancellationToken).ConfigureAwait(false))?.ConvertAll<T, TResponse>();
	}

	/// <summary>
	/// 异步带排序的列表获取 / Async get list with sorting
	/// </summary>
	public virtual Task<IEnumerable<T>> GetListAsync(int size, IDictionary<string, OrderType> sort, CancellationToken cancellationToken = default)
	{
		return _repository.GetListAsync(size, GetSort<T>(sort), cancellationToken);
	}

	/// <summary>
	/// 异步带排序的列表获取并转换类型 / Async get list with sorting and convert type
	/// </summary>
	public virtual async Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size, IDictionary<string, OrderType> sort, CancellationToken cancellationToken = default)
	{
		// The dictionary is passed through to the untyped overload, so the sort keys are resolved
		// with GetSort<T>, against T. The synchronous GetList<TResponse>(size, sort) resolves them
		// against TResponse instead.
		return (await GetListAsync(size, sort, cancellationToken).ConfigureAwait(false))?.ConvertAll<T, TResponse>();
	}

	/// <summary>
	/// 异步带排序和条件的列表获取 / Async get list with sorting and conditions
	/// </summary>
	public virtual Task<IEnumerable<T>> GetListAsync(int size, string conditions, IDictionary<string, OrderType> sort, object parameters = null, CancellationToken cancellationToken = default)
	{
		return _repository.GetListAsync(size, conditions, parameters, GetSort<T>(sort), cancellationToken);
	}

	/// <summary>
	/// 异步带排序和条件的列表获取并转换类型 / Async get list with sorting and conditions and convert type
	/// </summary>
	public virtual async Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size, string conditions, IDictionary<string, OrderType> sort, object parameters = null, CancellationToken cancellationToken = default)
	{
		// As in the overload above, the sort keys are resolved against T, because the dictionary
		// itself is forwarded to the non-generic GetListAsync.
		return (await GetListAsync(size, conditions, sort, parameters, cancellationToken).ConfigureAwait(false))?.ConvertAll<T, TResponse>();
	}

	/// <summary>
	/// 异步带匿名对象和排序的列表获取 / Async get list with anonymous object and sorting
	/// </summary>
	public virtual Task<IEnumerable<T>> GetListAsync(int size, object whereConditions, IDictionary<string, OrderType> sort, CancellationToken cancellationToken = default)
	{
		return _repository.GetListAsync(size, whereConditions, GetSort<T>(sort), cancellationToken);
	}

	/// <summary>
	/// 异步带匿名对象和排序的列表获取并转换类型 / Async get list with anonymous object and sorting and convert type
	/// </summary>
	public virtual async Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size, object whereConditions, IDictionary<string, OrderType> sort, CancellationToken cancellationToken = default)
	{
		// The sort keys are resolved against T here as well, not against TResponse.
		return (await GetListAsync(size, whereConditions, sort, cancellationToken).ConfigureAwait(false))?.ConvertAll<T, TResponse>();
	}

	/// <summary>
	/// 异步按表达式条件获取列表 / Async get list by expression predicate
	/// </summary>
	public virtual Task<IEnumerable<T>> GetListAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default)
	{
		// This matches the synchronous predicate overload: the second repository argument is
		// always an empty string.
		return _repository.GetListAsync(predicate, "", cancellationToken);
	}

	/// <summary>
	/// 异步按表达式条件获取列表并转换类型 / Async get list by expression predicate and convert type
	/// </summary>
	public virtual async Task<IEnumerable<TResponse>> GetListAsync<TResponse>(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default)
	{
		return (await GetListAsync(predicate, cancellationToken).ConfigureAwait(false))?.ConvertAll<T, TResponse>();
	}

	#endregion

	#region GetAll

	/// <summary>
	/// 异步按条件获取所有实体 / Async get all entities by conditions
	/// </summary>
	public virtual Task<IEnumerable<T>> GetAllAsync(string conditions, object parameters = null, CancellationToken cancellationToken = default)
	{
		return _repository.GetAllAsync(conditions, parameters, cancellationToken);
	}

	/// <summary>
	/// 异步按条件获取所有实体并转换类型 / Async get all entities by conditions and convert type
	/// </summary>
	public virtual async Task<IEnumerable<TResponse>> GetAllAsync<TResponse>(string conditions, object parameters = null, CancellationToken cancellationToken = default)
	{
		return (await GetAllAsync(conditions, parameters, cancellationToken).ConfigureAwait(false))?.ConvertAll<T, TResponse>();
	}

	/// <summary>
	/// 异步按匿名对象条件获取所有实体 / Async get all entities by anonymous object conditions
	/// </summary>
	public virtual Task<IEnumerable<T>> GetAllAsync(object whereConditions, CancellationToken cancellationToken = default)
	{
		return _repository.GetAllAsync(whereConditions, cancellationToken);
	}

	/// <summary>
	/// 异步按匿名对象条件获取所有实体并转换类型 / Async get all entities by anonymous object conditions and convert type
	/// </summary>
	public virtual async Task<IEnumerable<TResponse>> GetAllAsync<TResponse>(object whereConditions, CancellationToken cancellationToken = default)
	{
		return (await GetAllAsync(whereConditions, cancellationToken).ConfigureAwait(false))?.ConvertAll<T, TResponse>();
	}

	/// <summary>
	/// 异步获取所有实体 / Async get all entities
	/// </summary>
	public virtual Task<IEnumerable<T>> GetAllAsync(CancellationToken cancellationToken = default)
	{
		return _repository.GetAllAsync(cancellationToken);
	}

	/// <summary>
	/// 异步获取所有实体并转换类型 / Async get all entities and convert type
	/// </summary>
	public virtual async Task<IEnumerable<TResponse>> GetAllAsync<TResponse>(CancellationToken cancellationToken = default)
	{
		return (await GetAllAsync(cancellationToken).ConfigureAwait(false))?.ConvertAll<T, TResponse>();
	}

	#endregion

	#region GetPaged - 无排序 / Without sorting

	/// <summary>
	/// 异步分页获取数据 / Async get paged data
	/// </summary>
	public virtual Task<PagedList<T>> GetPagedAsync(int pageSize, int pageIndex, string conditions, string orderby, object paramters = null, CancellationToken cancellationToken = default)
	{
		return _repository.GetPagedAsync(pageSize, pageIndex, conditions, orderby, paramters, cancellationToken);
	}

	/// <summary>
	/// 异步分页获取数据并转换类型 / Async get paged data and convert type
	/// </summary>
	public virtual async Task<PagedList<TResponse>> GetPagedAsync<TResponse>(int pageSize, int pageIndex, string conditions, string orderby, object paramters = null, CancellationToken cancellationToken = default)
	{
		return (await GetPagedAsync(pageSize, pageIndex, conditions, orderby, paramters, cancellationToken).ConfigureAwait(false))?.Convert<T, TResponse>();
	}

	/// <summary>
	/// 异步按匿名对象条件分页获取 / Async get paged data by anonymous object conditions
	/// </summary>
	public virtual Task<PagedList<T>> GetPagedAsync(int pageSize, int pageIndex, object whereConditions, string orderby, CancellationToken cancellationToken = default)
	{
		return _repository.GetPagedAsync(pageSize, pageIndex, whereConditions, orderby, cancellationToken);
	}

	/// <summary>
	/// 异步按匿名对象条件分页获取并转换类型 / Async get paged data by anonymous object conditions and convert type
	/// </summary>
	public virtual async Task<PagedList<TResponse>> GetPagedAsync<TResponse>(int pageSize, int pageIndex, object whereConditions, string orderby, CancellationToken cancellationToken = default)
	{
		return (await GetPagedAsync(pageSize, pageIndex, whereConditions, orderby, cancellationToken).ConfigureAwait(false))?.Convert<T, TResponse>();
	}

	#endregion

	#region GetPaged - 有排序 / With sorting

	/// <summary>
	/// 异步分页获取数据（带排序） / Async get paged data with sorting
	/// </summary>
	public virtual Task<PagedList<T>> GetPagedAsync(int pageSize, int pageIndex, string conditions, IDictionary<string, OrderType> sort, object paramters = null, CancellationToken cancellationToken = default)
	{
		return _repository.GetPagedAsync(pageSize, pageIndex, conditions, GetSort<T>(sort), paramters, cancellationToken);
	}

	/// <summary>
	/// 异步分页获取数据（带排序）并转换类型 / Async get paged data with sorting and convert type
	/// </summary>
	public virtual async Task<PagedList<TResponse>> GetPagedAsync<TResponse>(int pageSize, int pageIndex, string conditions, IDictionary<string, OrderType> sort, object paramters = null, CancellationToken cancellationToken = default)
	{
		// The sort is resolved against TResponse before the call, so the string-orderby overload
		// runs and the result is then converted.
		return (await GetPagedAsync(pageSize, pageIndex, conditions, GetSort<TResponse>(sort), paramters, cancellationToken).ConfigureAwait(false))?.Convert<T, TResponse>();
	}

	/// <summary>
	/// 异步按匿名对象条件分页获取（带排序） / Async get paged data by anonymous object conditions with sorting
	/// </summary>
	public virtual Task<PagedList<T>> GetPagedAsync(int pageSize, int pageIndex, object whereConditions, IDictionary<string, OrderType> sort, CancellationToken cancellationToken = default)
	{
		return _repository.GetPagedAsync(pageSize, pageIndex, whereConditions, GetSort<T>(sort), cancellationToken);
	}

	/// <summary>
	/// 异步按匿名对象条件分页获取（带排序）并转换类型 / Async get paged data by anonymous object conditions with sorting and convert type
	/// </summary>
	public virtual async Task<PagedList<TResponse>> GetPagedAsync<TResponse>(int pageSize, int pageIndex, object whereConditions, IDictionary<string, OrderType> sort, CancellationToken cancellationToken = default)
	{
		// The sort is resolved against TResponse, and the resulting string selects the
		// string-orderby paged overload.
		return (await GetPagedAsync(pageSize, pageIndex, whereConditions, GetSort<TResponse>(sort), cancellationToken).ConfigureAwait(false))?.Convert<T, TResponse>();
	}

	#endregion

	#region Add

	/// <summary>
	/// 异步添加实体 / Async add entity
	/// </summary>
	public virtual Task<TKey> AddAsync(T entity, object userId, CancellationToken cancellationToken = default)
	{
		// Unlike the synchronous Add, this does not check for a null entity before delegating.
		return _repository.AddAsync(entity, userId, cancellationToken);
	}

	/// <summary>
	/// 异步从请求对象添加实体 / Async add entity from request object
	/// </summary>
	public virtual Task<TKey> AddAsync<TRequest>(TRequest request, Action action = null, CancellationToken cancellationToken = default)
	{
		// This method is not async, so a null request throws ArgumentNullException at the call
		// site instead of being stored in the returned Task. UpdateAsync<TRequest> below is async,
		// so the same check surfaces there only when the task is awaited.
		if (request is null)
		{
			throw new ArgumentNullException(paramName: nameof(request));
		}
		// The action runs before conversion. If it throws, no entity is created.
		action?.Invoke();
		// The cast to object is required. With a bare null, AddAsync<TRequest>(T, Action,
		// CancellationToken) is also applicable, and null converts better to Action than to
		// object. The call would then bind back to this method with TRequest = T and recurse
		// without end. The cast leaves only AddAsync(T, object, CancellationToken) applicable. The
		// user id passed is always null here.
		return AddAsync(request.Convert<T>(), (object)null, cancellationToken);
	}

	/// <summary>
	/// 异步批量添加实体 / Async batch add entities
	/// </summary>
	public virtual Task AddAsync(T[] entities, object userId, CancellationToken cancellationToken = default)
	{
		// The array is forwarded without null or empty checks.
		return _repository.AddAsync(entities: entities, userId: userId, cancellationToken: cancellationToken);
	}

	#endregion

	#region Update

	/// <summary>
	/// 异步更新实体 / Async update entity
	/// </summary>
	public virtual Task<bool> UpdateAsync(T entity, object userId, CancellationToken cancellationToken = default)
	{
		// Delegates directly, so no null check is made on the entity.
		return _repository.UpdateAsync(entity, userId, cancellationToken);
	}

	/// <summary>
	/// 异步从请求对象更新实体 / Async update entity from request object
	/// </summary>
	public virtual async Task<bool> UpdateAsync<TRequest>(TRequest request, object userId, Action action = null, CancellationToken cancellationToken = default) where TRequest : IUpdateRequest<TKey>
	{
		if (request is null)
		{
			throw new ArgumentNullException(paramName: nameof(request));
		}
		action?.Invoke();
		// The same token is used for the read and the write. A cancellation after the read still
		// stops the update.
		var exist = await GetAsync(request.Id, cancellationToken).ConfigureAwait(false);
		exist = request.Convert(exist);
		// Awaited so that the result and any exception flow through this method's task.
		return await UpdateAsync(exist, userId, cancellationToken).ConfigureAwait(false);
	}

	#endregion

	#region Delete

	/// <summary>
	/// 异步根据ID物理删除实体 / Async physically delete entity by ID
	/// </summary>
	public virtual Task<bool> DeleteAsync(TKey id, CancellationToken cancellationToken = default)
	{
		return _repository.DeleteAsync(id, cancellationToken);
	}

	/// <summary>
	/// 异步物理删除实体 / Async physically delete entity
	/// </summary>
	public virtual Task<bool> DeleteAsync(T entity, CancellationToken cancellationToken = default)
	{
		return _repository.DeleteAsync(entity, cancellationToken);
	}

	/// <summary>
	/// 异步按条件物理删除实体 / Async physically delete entity by conditions
	/// </summary>
	public virtual Task<bool> DeleteAsync(string conditions, object parameters = null, CancellationToken cancellationToken = default)
	{
		// Removes every row matching the conditions. Both the conditions and the parameters are
		// forwarded unchanged.
		return _repository.DeleteAsync(conditions, parameters, cancellationToken);
	}

	#endregion

	#region LogicDelete

	/// <summary>
	/// 异步根据ID逻辑删除实体 / Async logically delete entity by ID
	/// </summary>
	public virtual Task<bool> LogicDeleteAsync(TKey id, object userId, CancellationToken cancellationToken = default)
	{
		return _repository.LogicDeleteAsync(id, userId, cancellationToken);
	}

	/// <summary>
	/// 异步逻辑删除实体 / Async logically delete entity
	/// </summary>
	public virtual Task<bool> LogicDeleteAsync(T entity, object userId, CancellationToken cancellationToken = default)
	{
		return _repository.LogicDeleteAsync(entity, userId, cancellationToken);
	}

	#endregion

	#region Count

	/// <summary>
	/// 异步按条件统计数量 / Async count entities by conditions
	/// </summary>
	public virtual Task<int> CountAsync(string conditions, object parameters = null, CancellationToken cancellationToken = default)
	{
		return _repository.CountAsync(conditions, parameters, cancellationToken);
	}

	/// <summary>
	/// 异步按匿名对象条件统计数量 / Async count entities by anonymous object conditions
	/// </summary>
	public virtual Task<int> CountAsync(object whereConditions, CancellationToken cancellationToken = default)
	{
		return _repository.CountAsync(whereConditions, cancellationToken);
	}

	#endregion

	#region Exists

	/// <summary>
	/// 异步根据ID判断是否存在 / Async check existence by ID
	/// </summary>
	public virtual Task<bool> ExistsAsync(TKey id, CancellationToken cancellationToken = default)
	{
		return _repository.ExistsAsync(id, cancellationToken);
	}

	/// <summary>
	/// 异步按匿名对象条件判断是否存在 / Async check existence by anonymous object conditions
	/// </summary>
	public virtual Task<bool> ExistsAsync(object whereConditions, CancellationToken cancellationToken = default)
	{
		return _repository.ExistsAsync(whereConditions, cancellationToken);
	}

	/// <summary>
	/// 异步按条件判断是否存在 / Async check existence by conditions
	/// </summary>
	public virtual Task<bool> ExistsAsync(string conditions, object parameters = null, CancellationToken cancellationToken = default)
	{
		return _repository.ExistsAsync(conditions, parameters, cancellationToken);
	}

	#endregion

	#endregion
}
