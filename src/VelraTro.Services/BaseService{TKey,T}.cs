using System.Data;
using System.Linq.Expressions;
using VelraTro.Model;
using VelraTro.DataAccess;

namespace VelraTro.Services
{
    /// <summary>
    /// 基础服务组件实现类
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="T"></typeparam>
    public abstract class BaseService<TKey, T> : BaseService, IBaseService<TKey, T>, IDependency
    {
        /// <summary>
        /// 仓储对象
        /// </summary>
        private readonly IBaseRepository<TKey, T> _repository;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="context"></param>
        /// <param name="repository"></param>
        public BaseService(IServiceContext context, IBaseRepository<TKey, T> repository)
            : base(context)
        {
            // The repository is stored without a null check. Every member below delegates to it.
            _repository = repository;
        }

        /// <summary>
        ///     根据主键查询领域对象。
        /// </summary>
        /// <param name="id">
        ///     The primary key.
        /// </param>
        /// <returns>
        ///     领域对象 <see cref="T"/> 。
        /// </returns>
        public virtual T Get(TKey id)
        {
            return _repository.Get(id);
        }

        /// <summary>
        ///     根据主键查询领域对象。
        /// </summary>
        /// <param name="id">
        ///     The primary key.
        /// </param>
        /// <typeparam name="TResponse">
        ///     输出参数类型。
        /// </typeparam>
        /// <returns>
        ///     领域对象 <see cref="T"/> 。
        /// </returns>
        public virtual TResponse Get<TResponse>(TKey id)
        {
            var data = Get(id);

            // The row is handed to ConvertHelper without a null check, so a missing row reaches
            // the conversion unchanged.
            return ConvertHelper.Convert<TResponse>(data);
        }

        /// <summary>
        ///     根据特定SQL及参数查询领域对象。
        /// </summary>
        /// <param name="sql">
        ///     SQL语句。
        /// </param>
        /// <param name="param">
        /// SQL参数，默认为NULL。
        /// </param>
        /// <param name="commandTimeout">
        /// SQL执行命令超时时间，默认为NULL。
        /// </param>
        /// <param name="commandType">
        /// SQL类型，默认为NULL。
        /// </param>
        /// <returns>
        ///     领域对象 <see cref="T"/> 。
        /// </returns>
        public virtual T Get(string sql, object param = null, int? commandTimeout = null, CommandType? commandType = null)
        {
            return _repository.Get(sql, param, commandTimeout, commandType);
        }

        /// <summary>
        ///     根据特定SQL和参数查询领域对象
        /// </summary>
        /// <param name="sql">
        ///     SQL语句。
        /// </param>
        /// <param name="param">
        /// SQL参数，默认为NULL。
        /// </param>
        /// <param name="commandTimeout">
        /// SQL执行命令超时时间，默认为NULL。
        /// </param>
        /// <param name="commandType">
        /// SQL类型，默认为NULL。
        /// </param>
        /// <typeparam name="TResponse">
        ///     输出参数类型。
        /// </typeparam>
        /// <returns>
        ///     领域对象 <see cref="T"/> 。
        /// </returns>
        public virtual TResponse Get<TResponse>(string sql, object param = null, int? commandTimeout = null, CommandType? commandType = null)
        {
            var data = Get(sql, param, commandTimeout, commandType);

            return ConvertHelper.Convert<TResponse>(data);
        }

        /// <summary>
        ///     按记录主键升序排序，根据指定记录数量取得记录列表。
        /// </summary>
        /// <param name="size">
        ///     The record limit count.
        /// </param>
        /// <param name="orderBy">
        ///     Order by clause.
        /// </param>
        /// <returns>
        ///     The <see cref="IEnumerable{T}"/>.
        /// </returns>
        /// <remarks>
        ///     该方法将根据传入的指定记录数量取得记录。
        /// </remarks>
        public virtual IEnumerable<T> GetList(int size, string? orderBy = null)
        {
            // orderBy is passed through as raw text. The IDictionary overloads build it through
            // GetSort instead.
            return _repository.GetList(size, orderBy);
        }

        /// <summary>
        ///     按记录主键升序排序，根据指定记录数量取得记录列表。
        /// </summary>
        /// <param name="size">
        ///     The record limit count.
        /// </param>
        /// <param name="orderBy">
        ///     Order by clause.
        /// </param>
        /// <typeparam name="TResponse">
        ///     The return record type.
        /// </typeparam>
        /// <returns>
        ///     The <see cref="IEnumerable{T}" />.
        /// </returns>
        /// <remarks>
        ///     该方法将根据传入的指定记录数量取得记录。
        /// </remarks>
        public virtual IEnumerable<TResponse> GetList<TResponse>(int size, string? orderBy = null)
        {
            // In every synchronous list and paged overload, a null result from the repository is
            // returned as null, not as an empty sequence.
            var list = GetList(size, orderBy);
            if (list == null)
            {
                return default;
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list);
        }

        /// <summary>
        ///     按指定条件和记录数量取得记录列表。
        /// </summary>
        /// <param name="size">
        ///     The record limit count.
        /// </param>
        /// <param name="conditions">
        ///     Where conditions.
        /// </param>
        /// <param name="paramters">
        ///     Query parameters.
        /// </param>
        /// <param name="orderBy">
        ///     Order by clause.
        /// </param>
        /// <returns>
        ///     符合条件的记录列表。
        /// </returns>
        /// <remarks>
        ///     该方法将根据传入的指定记录数量取得记录，如果指定了排序，则采用指定排序。
        /// </remarks>
        public virtual IEnumerable<T> GetList(int size, string conditions, object? paramters = null,
            string? orderBy = null)
        {
            // paramters carries the values for placeholders in conditions. Both are passed on
            // unchanged.
            return _repository.GetList(size, conditions, paramters, orderBy);
        }

        /// <summary>
        ///     按指定条件和记录数量取得记录列表。
        /// </summary>
        /// <param name="size">
        ///     The record limit count.
        /// </param>
        /// <param name="conditions">
        ///     Where conditions.
        /// </param>
        /// <param name="paramters">
        ///     Query parameters.
        /// </param>
        /// <param name="orderBy">
        ///     Order by clause.
        /// </param>
        /// <typeparam name="TResponse">
        ///     The return record type.
        /// </typeparam>
        /// <returns>
        ///     The <see cref="IEnumerable{T}" />.
        /// </returns>
        /// <remarks>
        ///     该方法将根据传入的指定记录数量取得记录，如果指定了排序，则采用指定排序。
        /// </remarks>
        public virtual IEnumerable<TResponse> GetList<TResponse>(int size, string conditions, object? paramters = null,
            string? orderBy = null)
        {
            var list = GetList(size, conditions, paramters, orderBy);
            if (list == null)
            {
                return default;
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list);
        }

        /// <summary>
        ///     按指定条件和记录数量取得记录列表。
        /// </summary>
        /// <param name="size">
        ///     The record limit count.
        /// </param>
        /// <param name="whereConditions">
        ///     The where conditions.
        /// </param>
        /// <param name="orderBy">
        ///     Order by clause.
        /// </param>
        /// <returns>
        ///     符合条件的记录列表。
        /// </returns>
        /// <remarks>
        ///     该方法将根据传入的指定记录数量取得记录，如果指定了排序，则采用指定排序。
        /// </remarks>
        public virtual IEnumerable<T> GetList(int size, object whereConditions, string? orderBy = null)
        {
            return _repository.GetList(size, whereConditions, orderBy);
        }

        /// <summary>
        ///     按指定条件和记录数量取得记录列表。
        /// </summary>
        /// <param name="size">
        ///     The record limit count.
        /// </param>
        /// <param name="whereConditions">
        ///     The where conditions.
        /// </param>
        /// <param name="orderBy">
        ///     Order by clause.
        /// </param>
        /// <typeparam name="TResponse">
        ///     The return record type.
        /// </typeparam>
        /// <returns>
        ///     The <see cref="IEnumerable{T}" />.
        /// </returns>
        /// <remarks>
        ///     该方法将根据传入的指定记录数量取得记录，如果指定了排序，则采用指定排序。
        /// </remarks>
        public virtual IEnumerable<TResponse> GetList<TResponse>(int size, object whereConditions,
            string? orderBy = null)
        {
            var list = GetList(size, whereConditions, orderBy);
            if (list == null)
            {
                return default;
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list);
        }

        /// <summary>
        ///     按指定条件和记录数量取得记录列表。
        /// </summary>
        /// <param name="size">
        ///     The record limit count.
        /// </param>
        /// <param name="sort">
        ///     The sorting.
        /// </param>
        /// <returns>
        ///     符合条件的记录列表。
        /// </returns>
        /// <remarks>
        ///     该方法将根据传入的指定记录数量取得记录，如果指定了排序，则采用指定排序。
        /// </remarks>
        public virtual IEnumerable<T> GetList(int size, IDictionary<string, OrderType>? sort)
        {
            // The sort dictionary becomes an order-by string through GetSort<T>, so its keys are
            // resolved against the entity type.
            return _repository.GetList(size, GetSort<T>(sort));
        }

        /// <summary>
        ///     按指定条件和记录数量取得记录列表。
        /// </summary>
        /// <param name="size">
        ///     The record limit count.
        /// </param>
        /// <param name="sort">
        ///     The sorting.
        /// </param>
        /// <typeparam name="TResponse">
        ///     The return record type.
        /// </typeparam>
        /// <returns>
        ///     The <see cref="IEnumerable{T}" />.
        /// </returns>
        /// <remarks>
        ///     该方法将根据传入的指定记录数量取得记录，如果指定了排序，则采用指定排序。
        /// </remarks>
        public virtual IEnumerable<TResponse> GetList<TResponse>(int size, IDictionary<string, OrderType>? sort)
        {
            // GetSort<TResponse> is used here, so sort keys are resolved against the response
            // type, not T. The resulting string goes to the orderBy overload, so an override of
            // GetList(int, IDictionary) is not reached from this method.
            var list = GetList(size, GetSort<TResponse>(sort));
            if (list == null)
            {
                return default;
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list);
        }

        /// <summary>
        ///     按指定条件和记录数量取得记录列表。
        /// </summary>
        /// <param name="size">
        ///     The record limit count.
        /// </param>
        /// <param name="conditions">
        ///     Where conditions.
        /// </param>
        /// <param name="sort">
        ///     The sorting.
        /// </param>
        /// <param name="paramters">
        ///     Query parameters.
        /// </param>
        /// <returns>
        ///     符合条件的记录列表。
        /// </returns>
        /// <remarks>
        ///     该方法将根据传入的指定记录数量取得记录，如果指定了排序，则采用指定排序。
        /// </remarks>
        public virtual IEnumerable<T> GetList(int size, string conditions, IDictionary<string, OrderType>? sort,
            object? paramters = null)
        {
            // Sort keys are resolved against T. Note that sort comes before paramters in this
            // signature but after them in the repository call.
            return _repository.GetList(size, conditions, paramters, GetSort<T>(sort));
        }

        /// <summary>
        ///     按指定条件和记录数量取得记录列表。
        /// </summary>
        /// <param name="size">
        ///     The record limit count.
        /// </param>
        /// <param name="conditions">
        ///     Where conditions.
        /// </param>
        /// <param name="sort">
        ///     The sorting.
        /// </param>
        /// <param name="paramters">
        ///     Query parameters.
        /// </param>
        /// <typeparam name="TResponse">
        ///     The return record type.
        /// </typeparam>
        /// <returns>
        ///     The <see cref="IEnumerable{T}" />.
        /// </returns>
        /// <remarks>
        ///     该方法将根据传入的指定记录数量取得记录，如果指定了排序，则采用指定排序。
        /// </remarks>
        public virtual IEnumerable<TResponse> GetList<TResponse>(int size, string conditions,
            IDictionary<string, OrderType>? sort, object? paramters = null)
        {
            // Sort keys are resolved against TResponse. The call then lands on the string-orderBy
            // overload GetList(int, string, object, string).
            var list = GetList(size, conditions, paramters, GetSort<TResponse>(sort));
            if (list == null)
            {
                return default;
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list);
        }

        /// <summary>
        ///     按指定条件和记录数量取得记录列表。
        /// </summary>
        /// <param name="size">
        ///     The record limit count.
        /// </param>
        /// <param name="whereConditions">
        ///     The where conditions.
        /// </param>
        /// <param name="sort">
        ///     The sorting.
        /// </param>
        /// <returns>
        ///     符合条件的记录列表。
        /// </returns>
        /// <remarks>
        ///     该方法将根据传入的指定记录数量取得记录，如果指定了排序，则采用指定排序。
        /// </remarks>
        public virtual IEnumerable<T> GetList(int size, object whereConditions, IDictionary<string, OrderType>? sort)
        {
            // Sort keys are resolved against the entity type T.
            return _repository.GetList(size, whereConditions, GetSort<T>(sort));
        }

        /// <summary>
        ///     按指定条件和记录数量取得记录列表。
        /// </summary>
        /// <param name="size">
        ///     The record limit count.
        /// </param>
        /// <param name="whereConditions">
        ///     The where conditions.
        /// </param>
        /// <param name="sort">
        ///     The sorting.
        /// </param>
        /// <typeparam name="TResponse">
        ///     The return record type.
        /// </typeparam>
        /// <returns>
        ///     The <see cref="IEnumerable{T}" />.
        /// </returns>
        /// <remarks>
        ///     该方法将根据传入的指定记录数量取得记录，如果指定了排序，则采用指定排序。
        /// </remarks>
        public virtual IEnumerable<TResponse> GetList<TResponse>(int size, object whereConditions,
            IDictionary<string, OrderType>? sort)
        {
            // Sort keys are resolved against TResponse, and the call lands on GetList(int, object,
            // string).
            var list = GetList(size, whereConditions, GetSort<TResponse>(sort));
            if (list == null)
            {
                return default;
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list);
        }

        /// <summary>
        ///     按指定条件取得记录列表。
        /// </summary>
        /// <param name="predicate">
        ///     The expression tree to evaluate against each element.
        /// </param>
        /// <returns>
        ///     符合条件的记录列表。
        /// </returns>
        /// <remarks>
        ///     该方法将根据传入的指定记录数量取得记录，如果指定了排序，则采用指定排序。
        /// </remarks>
        public virtual IEnumerable<T> GetList(Expression<Func<T, bool>>? predicate)
        {
            // The order-by argument is always an empty string, and predicate is passed on even
            // when null.
            return _repository.GetList(predicate, string.Empty);
        }

        /// <summary>
        ///     按指定条件取得记录列表。
        /// </summary>
        /// <param name="predicate">
        ///     The expression tree to evaluate against each element.
        /// </param>
        /// <typeparam name="TResponse">
        ///     The return record type.
        /// </typeparam>
        /// <returns>
        ///     The <see cref="IEnumerable{T}" />.
        /// </returns>
        /// <remarks>
        ///     该方法将根据传入的指定记录数量取得记录，如果指定了排序，则采用指定排序。
        /// </remarks>
        public virtual IEnumerable<TResponse> GetList<TResponse>(Expression<Func<T, bool>>? predicate)
        {
            var list = GetList(predicate);
            if (list == null)
            {
                return default;
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list);
        }

        /// <summary>
        ///     取得所有记录列表。
        /// </summary>
        /// <returns>
        ///     所有记录列表。
        /// </returns>
        /// <remarks>
        ///     该方法将取得所有记录。
        /// </remarks>
        public virtual IEnumerable<T> GetAll()
        {
            // Unlike GetList, no size limit is passed.
            return _repository.GetAll();
        }

        /// <summary>
        ///     取得所有记录列表。
        /// </summary>
        /// <typeparam name="TResponse">
        ///     The return record type.
        /// </typeparam>
        /// <returns>
        ///     The <see cref="IEnumerable{T}"/>.
        /// </returns>
        public virtual IEnumerable<TResponse> GetAll<TResponse>()
        {
            var list = GetAll();
            if (list == null)
            {
                return default;
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list);
        }

        /// <summary>
        ///     按指定条件取得所有记录列表。
        /// </summary>
        /// <param name="conditions">
        ///     Where conditions.
        /// </param>
        /// <param name="paramters">
        ///     Query parameters.
        /// </param>
        /// <returns>
        ///     所有记录列表。
        /// </returns>
        public virtual IEnumerable<T>? GetAll(string conditions, object? paramters = null)
        {
            // The null-conditional call makes this return null when _repository is null. The
            // generic overload then returns null as well.
            return _repository?.GetAll(conditions, paramters);
        }

        /// <summary>
        ///     按指定条件取得所有记录列表\<see cref="IEnumerable{TResponse}"/ >。
        /// </summary>
        /// <param name="conditions">
        ///     Where conditions.
        /// </param>
        /// <param name="paramters">
        ///     Query parameters.
        /// </param>
        /// <typeparam name="TResponse">
        ///     The return record type.
        /// </typeparam>
        /// <returns>
        ///     所有记录列表。
        /// </returns>
        public virtual IEnumerable<TResponse>? GetAll<TResponse>(string conditions, object? paramters = null)
        {
            var list = GetAll(conditions, paramters);
            if (list == null)
            {
                return default;
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list);
        }

        /// <summary>
        ///     按指定条件取得所有记录列表。
        /// </summary>
        /// <param name="whereConditions">
        ///     The where conditions.
        /// </param>
        /// <returns>
        ///     所有记录列表。
        /// </returns>
        public virtual IEnumerable<T>? GetAll(object whereConditions)
        {
            return _repository.GetAll(whereConditions);
        }

        /// <summary>
        ///     按指定条件取得所有记录列表。
        /// </summary>
        /// <param name="whereConditions">
        ///     The where conditions.
        /// </param>
        /// <typeparam name="TResponse">
        ///     The return record type.
        /// </typeparam>
        /// <returns>
        ///     所有记录列表。
        /// </returns>
        public virtual IEnumerable<TResponse>? GetAll<TResponse>(object whereConditions)
        {
            var list = GetAll(whereConditions);
            if (list == null)
            {
                return default;
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list);
        }

        /// <summary>
        ///     添加记录。
        /// </summary>
        /// <param name="entity">
        ///     The entity.
        /// </param>
        /// <returns>
        ///     返回主键 <see cref="TKey"/> 值。
        /// </returns>
        public virtual TKey Add(T entity)
        {
            // The check uses `is null`, so an overloaded == on T cannot bypass it.
            if (entity is null)
            {
                throw new ArgumentNullException(nameof(entity));
            }

            // UserId from the base class goes with every add, update and logical delete. Physical
            // deletes and reads do not take it.
            return _repository.Add(entity, UserId);
        }

        /// <summary>
        ///     添加记录。
        /// </summary>
        /// <param name="request">
        ///     The entity object.
        /// </param>
        /// <param name="action">
        ///     The action.
        /// </param>
        /// <typeparam name="TRequest">
        ///     The request type.
        /// </typeparam>
        /// <returns>
        ///     返回主键 <see cref="TKey"/> 值。
        /// </returns>
        public virtual TKey Add<TRequest>(TRequest request, Action? action = null)
        {
            // For a value-type TRequest this comparison is always false, so only reference-type
            // requests can throw here.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The callback runs after the null check and before conversion and the insert. If it
            // throws, nothing is written.
            action?.Invoke();

            var dbEntity = ConvertHelper.Convert<T>(request);

            // Going through the virtual Add(T) keeps its null check and any override. A conversion
            // that yields null throws ArgumentNullException naming entity, not request.
            return Add(dbEntity);
        }

        /// <summary>
        ///     批量添加多条记录。
        /// </summary>
        /// <param name="entities">
        ///     The entity array.
        /// </param>
        public virtual void Add(T[] entities)
        {
            // Neither the array nor its elements are checked here. A null or empty array goes
            // straight to the repository.
            _repository.Add(entities, UserId);
        }

        /// <summary>
        ///     更新记录。
        /// </summary>
        /// <param name="entity">
        ///     The entity.
        /// </param>
        /// <returns>
        ///     更新成功则返回 <c>True</c> 值，否则返回 <c>False</c> 值。
        /// </returns>
        public virtual bool Update(T entity)
        {
            // There is no null check on entity here, unlike Add(T).
            return _repository.Update(entity, UserId);
        }

        /// <summary>
        ///     添加记录。
        /// </summary>
        /// <param name="request">
        ///     The entity object.
        /// </param>
        /// <param name="action">
        ///     The action.
        /// </param>
        /// <typeparam name="TRequest">
        ///     The request type.
        /// </typeparam>
        /// <returns>
        ///     返回主键 <see cref="TKey"/> 值。
        /// </returns>
        public virtual bool Update<TRequest>(TRequest request, Action? action = null) where TRequest : IUpdateRequest<TKey>
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The callback runs before the stored entity is loaded. If it throws, nothing is read
            // or saved.
            action?.Invoke();

            // This reads through the repository directly, not through the virtual Get or GetAsync.
            // Neither an override of Get nor the default-key check of GetAsync applies to the
            // synchronous update.
            var dbEntity = _repository.Get(request.Id);
            // The stored entity and the request both go to ConvertHelper. What Update saves is the
            // returned object, not necessarily the instance that was loaded.
            dbEntity = ConvertHelper.Convert(request, dbEntity);

            // This goes through the virtual Update(T), so overrides of the single-entity update
            // apply.
            return Update(dbEntity);
        }

        /// <summary>
        ///     根据主键删除记录。
        /// </summary>
        /// <param name="id">
        ///     The ID key.
        /// </param>
        /// <returns>
        ///     删除成功则返回 <c>True</c> 值，否则返回 <c>False</c> 值。
        /// </returns>
        public virtual bool Delete(TKey id)
        {
            // This is a physical delete by key. Unlike LogicDelete, no UserId is passed.
            return _repository.Delete(id);
        }

        /// <summary>
        ///     删除记录。
        /// </summary>
        /// <param name="entity">
        ///     The entity.
        /// </param>
        /// <returns>
        ///     删除成功则返回 <c>True</c> 值，否则返回 <c>False</c> 值。
        /// </returns>
        public virtual bool Delete(T entity)
        {
            return _repository.Delete(entity);
        }

        /// <summary>
        ///     根据主键列表执行逻辑删除操作。
        /// </summary>
        /// <param name="id">主键值。</param>
        /// <returns>
        ///     删除成功则返回 <c>True</c> 值，否则返回 <c>False</c> 值。
        /// </returns>
        public virtual bool LogicDelete(TKey id)
        {
            // The logical delete passes UserId together with the key.
            return _repository.LogicDelete(id, UserId);
        }

        /// <summary>
        ///     根据主键列表执行逻辑删除操作。
        /// </summary>
        /// <param name="entity">
        ///     The entity.
        /// </param>
        /// <returns>
        ///     删除成功则返回 <c>True</c> 值，否则返回 <c>False</c> 值。
        /// </returns>
        public virtual bool LogicDelete(T entity)
        {
            return _repository.LogicDelete(entity, UserId);
        }

        /// <summary>
        ///     分页取得记录列表。
        /// </summary>
        /// <param name="pageSize">
        ///     每页记录数。
        /// </param>
        /// <param name="pageIndex">
        ///     当前页数。
        /// </param>
        /// <param name="conditions">
        ///     where条件。
        /// </param>
        /// <param name="orderby">
        ///     排序字段。
        /// </param>
        /// <param name="paramters">
        ///     查询参数。
        /// </param>
        /// <returns>
        ///     分页实体。
        /// </returns>
        public virtual PagedList<T> GetPaged(int pageSize, int pageIndex, string conditions, string orderby,
            object paramters = null!)
        {
            // null! only silences the nullable warning. paramters may still be null at run time.
            return _repository.GetPaged(pageSize, pageIndex, conditions, orderby, paramters);
        }

        /// <summary>
        ///     分页取得记录列表。
        /// </summary>
        /// <param name="pageSize">
        ///     每页记录数。
        /// </param>
        /// <param name="pageIndex">
        ///     当前页数。
        /// </param>
        /// <param name="conditions">
        ///     where条件。
        /// </param>
        /// <param name="orderby">
        ///     排序字段。
        /// </param>
        /// <param name="paramters">
        ///     查询参数。
        /// </param>
        /// <typeparam name="TResponse">
        ///     The return record type.
        /// </typeparam>
        /// <returns>
        ///     分页实体。
        /// </returns>
        public virtual PagedList<TResponse> GetPaged<TResponse>(int pageSize, int pageIndex, string conditions, string orderby,
            object paramters = null!)
        {
            // The whole PagedList, not just Items, is passed to the two-type Convert. A null page
            // gives null.
            var items = GetPaged(pageSize, pageIndex, conditions, orderby, paramters);
            if (items == null)
            {
                return default;
            }

            return ConvertHelper.Convert<T, TResponse>(items);
        }

        /// <summary>
        ///     分页取得记录列表。
        /// </summary>
        /// <param name="pageSize">
        ///     每页记录数。
        /// </param>
        /// <param name="pageIndex">
        ///     当前页数。
        /// </param>
        /// <param name="whereConditions">
        ///     The where conditions.
        /// </param>
        /// <param name="orderby">
        ///     排序字段。
        /// </param>
        /// <returns>
        ///     分页实体。
        /// </returns>
        public virtual PagedList<T>? GetPaged(int pageSize, int pageIndex, object whereConditions, string orderby)
        {
            return _repository.GetPaged(pageSize, pageIndex, whereConditions, orderby);
        }

        /// <summary>
        ///     分页取得记录列表。
        /// </summary>
        /// <param name="pageSize">
        ///     每页记录数。
        /// </param>
        /// <param name="pageIndex">
        ///     当前页数。
        /// </param>
        /// <param name="whereConditions">
        ///     The where conditions.
        /// </param>
        /// <param name="orderby">
        ///     排序字段。
        /// </param>
        /// <typeparam name="TResponse">
        ///     The return record type.
        /// </typeparam>
        /// <returns>
        ///     分页实体。
        /// </returns>
        public virtual PagedList<TResponse>? GetPaged<TResponse>(int pageSize, int pageIndex, object whereConditions, string orderby)
        {
            var items = GetPaged(pageSize, pageIndex, whereConditions, orderby);
            if (items == null)
            {
                return default;
            }

            return ConvertHelper.Convert<T, TResponse>(items);
        }

        /// <summary>
        ///     分页取得记录列表。
        /// </summary>
        /// <param name="pageSize">
        ///     每页记录数。
        /// </param>
        /// <param name="pageIndex">
        ///     当前页数。
        /// </param>
        /// <param name="conditions">
        ///     where条件。
        /// </param>
        /// <param name="sort">
        ///     The sorting.
        /// </param>
        /// <param name="paramters">
        ///     查询参数。
        /// </param>
        /// <returns>
        ///     分页实体。
        /// </returns>
        public virtual PagedList<T> GetPaged(int pageSize, int pageIndex, string conditions,
            IDictionary<string, OrderType>? sort, object paramters = null!)
        {
            // Sort keys are resolved against the entity type T.
            return _repository.GetPaged(pageSize, pageIndex, conditions, GetSort<T>(sort), paramters);
        }

        /// <summary>
        ///     分页取得记录列表。
        /// </summary>
        /// <param name="pageSize">
        ///     每页记录数。
        /// </param>
        /// <param name="pageIndex">
        ///     当前页数。
        /// </param>
        /// <param name="conditions">
        ///     where条件。
        /// </param>
        /// <param name="sort">
        ///     The sorting.
        /// </param>
        /// <param name="paramters">
        ///     查询参数。
        /// </param>
        /// <typeparam name="TResponse">
        ///     The return record type.
        /// </typeparam>
        /// <returns>
        ///     分页实体。
        /// </returns>
        public virtual PagedList<TResponse>? GetPaged<TResponse>(int pageSize, int pageIndex, string conditions,
            IDictionary<string, OrderType>? sort, object paramters = null!)
        {
            // Sort keys are resolved against TResponse, and the call then lands on the
            // string-orderBy GetPaged overload.
            var items = GetPaged(pageSize, pageIndex, conditions, GetSort<TResponse>(sort), paramters);
            if (items == null)
            {
                return default;
            }

            return ConvertHelper.Convert<T, TResponse>(items);
        }

        /// <summary>
        ///     分页取得记录列表。
        /// </summary>
        /// <param name="pageSize">
        ///     每页记录数。
        /// </param>
        /// <param name="pageIndex">
        ///     当前页数。
        /// </param>
        /// <param name="whereConditions">
        ///     The where conditions.
        /// </param>
        /// <param name="sort">
        ///     The sorting.
        /// </param>
        /// <returns>
        ///     分页实体。
        /// </returns>
        public virtual PagedList<T>? GetPaged(int pageSize, int pageIndex, object whereConditions,
            IDictionary<string, OrderType>? sort)
        {
            return _repository.GetPaged(pageSize, pageIndex, whereConditions, GetSort<T>(sort));
        }

        /// <summary>
        ///     分页取得记录列表。
        /// </summary>
        /// <param name="pageSize">
        ///     每页记录数。
        /// </param>
        /// <param name="pageIndex">
        ///     当前页数。
        /// </param>
        /// <param name="whereConditions">
        ///     The where conditions.
        /// </param>
        /// <param name="sort">
        ///     The sorting.
        /// </param>
        /// <typeparam name="TResponse">
        ///     The return record type.
        /// </typeparam>
        /// <returns>
        ///     分页实体。
        /// </returns>
        public virtual PagedList<TResponse>? GetPaged<TResponse>(int pageSize, int pageIndex, object whereConditions,
            IDictionary<string, OrderType>? sort)
        {
            // Sort keys are resolved against TResponse before the string-orderBy overload is
            // called.
            var items = GetPaged(pageSize, pageIndex, whereConditions, GetSort<TResponse>(sort));
            if (items == null)
            {
                return default;
            }

            return ConvertHelper.Convert<T, TResponse>(items);
        }

        /// <summary>
        ///     统计满足当前条件的记录数。
        /// </summary>
        /// <param name="conditions">
        ///     The conditions.
        /// </param>
        /// <param name="parameters">
        ///     The query parameters.
        /// </param>
        /// <returns>
        ///     记录数。
        /// </returns>
        public virtual int Count(string conditions, object? parameters = null)
        {
            // The result is int, so the count is limited to the int range, whereas
            // PagedList.TotalCount is long.
            return _repository.Count(conditions, parameters);
        }

        /// <summary>
        ///     统计满足当前条件的记录数。
        /// </summary>
        /// <param name="whereConditions">
        ///     The where conditions.
        /// </param>
        /// <returns>
        ///     记录数。
        /// </returns>
        public virtual int Count(object whereConditions)
        {
            return _repository.Count(whereConditions);
        }

        /// <summary>
        ///     判断主键记录是否存在。
        /// </summary>
        /// <param name="id">
        ///     主键ID。
        /// </param>
        /// <returns>
        /// 存在则返回 <c>true</c> 值，否则返回 <c>false</c> 值。
        /// </returns>
        public virtual bool Exists(TKey id)
        {
            return _repository.Exists(id);
        }

        /// <summary>
        ///     判断符合当前条件的记录是否存在。
        /// </summary>
        /// <param name="whereConditions">
        ///     The where conditions.
        /// </param>
        /// <returns>
        ///     如果存在返回 <c>True</c> 值，否则返回 <c>False</c> 值。
        /// </returns>
        public virtual bool Exists(object whereConditions)
        {
            return _repository.Exists(whereConditions);
        }

        /// <summary>
        ///     判断符合当前条件的记录是否存在。
        /// </summary>
        /// <param name="conditions">
        ///     The conditions.
        /// </param>
        /// <param name="parameters">
        ///     The query parameters.
        /// </param>
        public virtual bool Exists(string conditions, object? parameters = null)
        {
            return _repository.Exists(conditions, parameters);
        }

        /// <summary>
        /// 获取排序语句
        /// </summary>
        /// <param name="sort"></param>
        /// <typeparam name="TResponse"></typeparam>
        /// <returns></returns>
        protected string? GetSort<TResponse>(IDictionary<string, OrderType>? sort)
        {
            // This is the one place a sort dictionary becomes an order-by string. The type
            // argument each caller picks, T or TResponse, is forwarded to the repository
            // unchanged.
            return _repository.GetSort<TResponse>(sort);
        }

        #region Async implementation of base service API

        /// <summary>
        /// 异步根据主键查询领域对象。
        /// </summary>
        /// <param name="id">主键。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>领域对象 <see cref="T"/>。</returns>
        public virtual Task<T> GetAsync(TKey id, CancellationToken cancellationToken = default)
        {
            // default(TKey) is rejected: 0 for numbers, null for references, Guid.Empty for Guid.
            // The method is not async, so the ArgumentException is thrown at the call and not
            // stored in the returned Task. The synchronous Get has no such check.
            if (EqualityComparer<TKey>.Default.Equals(id, default!))
            {
                throw new ArgumentException("主键不能为默认值", nameof(id));
            }

            return _repository.GetAsync(id, cancellationToken);
        }

        /// <summary>
        /// 异步根据主键查询领域对象，并将结果转换为响应类型。
        /// </summary>
        /// <typeparam name="TResponse">输出参数类型。</typeparam>
        /// <param name="id">主键。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>转换后的响应对象。</returns>
        public virtual async Task<TResponse> GetAsync<TResponse>(TKey id,
            CancellationToken cancellationToken = default)
        {
            // ConfigureAwait(false) lets the conversion run without the caller's synchronization
            // context. An ArgumentException from GetAsync surfaces through this method's Task.
            var data = await GetAsync(id, cancellationToken).ConfigureAwait(false);
            return ConvertHelper.Convert<TResponse>(data);
        }

        /// <summary>
        /// 异步根据特定SQL及参数查询领域对象。
        /// </summary>
        /// <param name="sql">SQL语句。</param>
        /// <param name="param">SQL参数。</param>
        /// <param name="commandTimeout">SQL执行命令超时时间。</param>
        /// <param name="commandType">SQL类型。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>领域对象 <see cref="T"/>。</returns>
        public virtual Task<T> GetAsync(string sql, object? param = null, int? commandTimeout = null,
            CommandType? commandType = null, CancellationToken cancellationToken = default)
        {
            // Unlike GetAsync(TKey), no argument is checked here.
            return _repository.GetAsync(sql, param, commandTimeout, commandType, cancellationToken);
        }

        /// <summary>
        /// 异步根据特定SQL及参数查询领域对象，并将结果转换为响应类型。
        /// </summary>
        /// <typeparam name="TResponse">输出参数类型。</typeparam>
        /// <param name="sql">SQL语句。</param>
        /// <param name="param">SQL参数。</param>
        /// <param name="commandTimeout">SQL执行命令超时时间。</param>
        /// <param name="commandType">SQL类型。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>转换后的响应对象。</returns>
        public virtual async Task<TResponse> GetAsync<TResponse>(string sql, object? param = null,
            int? commandTimeout = null, CommandType? commandType = null, CancellationToken cancellationToken = default)
        {
            var data = await GetAsync(sql, param, commandTimeout, commandType, cancellationToken).ConfigureAwait(false);
            return ConvertHelper.Convert<TResponse>(data);
        }

        /// <summary>
        /// 异步按记录主键升序排序，根据指定记录数量取得记录列表。
        /// </summary>
        /// <param name="size">记录数量限制。</param>
        /// <param name="orderBy">排序条件。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>记录列表。</returns>
        public virtual Task<IEnumerable<T>> GetListAsync(int size, string? orderBy = null,
            CancellationToken cancellationToken = default)
        {
            return _repository.GetListAsync(size, orderBy, cancellationToken);
        }

        /// <summary>
        /// 异步按记录主键升序排序，根据指定记录数量取得记录列表，并将结果转换为响应类型。
        /// </summary>
        /// <typeparam name="TResponse">返回记录类型。</typeparam>
        /// <param name="size">记录数量限制。</param>
        /// <param name="orderBy">排序条件。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>转换后的记录列表。</returns>
        public virtual async Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size, string? orderBy = null,
            CancellationToken cancellationToken = default)
        {
            // A null list gives an empty sequence. Together with the ?? on the conversion result,
            // this overload and the next four generic list overloads never return null.
            var list = await GetListAsync(size, orderBy, cancellationToken).ConfigureAwait(false);
            if (list == null)
            {
                return Enumerable.Empty<TResponse>();
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list) ?? Enumerable.Empty<TResponse>();
        }

        /// <summary>
        /// 异步按指定条件和记录数量取得记录列表。
        /// </summary>
        /// <param name="size">记录数量限制。</param>
        /// <param name="conditions">条件。</param>
        /// <param name="parameters">查询参数。</param>
        /// <param name="orderBy">排序条件。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>记录列表。</returns>
        public virtual Task<IEnumerable<T>> GetListAsync(int size, string conditions, object? parameters = null,
            string? orderBy = null, CancellationToken cancellationToken = default)
        {
            return _repository.GetListAsync(size, conditions, parameters, orderBy, cancellationToken);
        }

        /// <summary>
        /// 异步按指定条件和记录数量取得记录列表，并将结果转换为响应类型。
        /// </summary>
        /// <typeparam name="TResponse">返回记录类型。</typeparam>
        /// <param name="size">记录数量限制。</param>
        /// <param name="conditions">条件。</param>
        /// <param name="parameters">查询参数。</param>
        /// <param name="orderBy">排序条件。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>转换后的记录列表。</returns>
        public virtual async Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size, string conditions,
            object? parameters = null, string? orderBy = null, CancellationToken cancellationToken = default)
        {
            var list = await GetListAsync(size, conditions, parameters, orderBy, cancellationToken).ConfigureAwait(false);
            if (list == null)
            {
                return Enumerable.Empty<TResponse>();
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list) ?? Enumerable.Empty<TResponse>();
        }

        /// <summary>
        /// 异步按指定条件和记录数量取得记录列表。
        /// </summary>
        /// <param name="size">记录数量限制。</param>
        /// <param name="whereConditions">条件。</param>
        /// <param name="orderBy">排序条件。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>记录列表。</returns>
        public virtual Task<IEnumerable<T>> GetListAsync(int size, object whereConditions, string? orderBy,
            CancellationToken cancellationToken = default)
        {
            return _repository.GetListAsync(size, whereConditions, orderBy, cancellationToken);
        }

        /// <summary>
        /// 异步按指定条件和记录数量取得记录列表，并将结果转换为响应类型。
        /// </summary>
        /// <typeparam name="TResponse">返回记录类型。</typeparam>
        /// <param name="size">记录数量限制。</param>
        /// <param name="whereConditions">条件。</param>
        /// <param name="orderBy">排序条件。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>转换后的记录列表。</returns>
        public virtual async Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size, object whereConditions,
            string? orderBy, CancellationToken cancellationToken = default)
        {
            var list = await GetListAsync(size, whereConditions, orderBy, cancellationToken).ConfigureAwait(false);
            if (list == null)
            {
                return Enumerable.Empty<TResponse>();
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list) ?? Enumerable.Empty<TResponse>();
        }

        /// <summary>
        /// 异步按指定条件和记录数量取得记录列表，使用排序字典。
        /// </summary>
        /// <param name="size">记录数量限制。</param>
        /// <param name="sort">排序字典。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>记录列表。</returns>
        public virtual Task<IEnumerable<T>> GetListAsync(int size, IDictionary<string, OrderType>? sort,
            CancellationToken cancellationToken = default)
        {
            // size must be at least 1 and sort must hold at least one entry. Only this overload
            // checks them. It is not async, so the ArgumentException is thrown directly at the
            // call.
            if (size <= 0)
            {
                throw new ArgumentException("记录数量必须大于0", nameof(size));
            }

            if (sort == null || !sort.Any())
            {
                throw new ArgumentException("至少需要指定一个排序字段", nameof(sort));
            }
            // Sort keys are resolved against T.
            return _repository.GetListAsync(size, GetSort<T>(sort), cancellationToken);
        }

        /// <summary>
        /// 异步按指定条件和记录数量取得记录列表，使用排序字典，并将结果转换为响应类型。
        /// </summary>
        /// <typeparam name="TResponse">返回记录类型。</typeparam>
        /// <param name="size">记录数量限制。</param>
        /// <param name="sort">排序字典。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>转换后的记录列表。</returns>
        public virtual async Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size,
            IDictionary<string, OrderType>? sort, CancellationToken cancellationToken = default)
        {
            // The raw dictionary goes through the checked overload above, so the size and sort
            // checks apply. Here they fault the returned Task, because this method is async. Sort
            // keys are resolved against T, whereas the synchronous generic overload resolves them
            // against TResponse.
            var list = await GetListAsync(size, sort, cancellationToken).ConfigureAwait(false);
            if (list == null)
            {
                return Enumerable.Empty<TResponse>();
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list) ?? Enumerable.Empty<TResponse>();
        }

        /// <summary>
        /// 异步按指定条件和记录数量取得记录列表，使用排序字典。
        /// </summary>
        /// <param name="size">记录数量限制。</param>
        /// <param name="conditions">条件。</param>
        /// <param name="sort">排序字典。</param>
        /// <param name="parameters">查询参数。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>记录列表。</returns>
        public virtual Task<IEnumerable<T>> GetListAsync(int size, string conditions,
            IDictionary<string, OrderType>? sort, object? parameters = null,
            CancellationToken cancellationToken = default)
        {
            // Sort keys are resolved against T. Unlike GetListAsync(int, IDictionary), size and
            // sort are not checked here.
            return _repository.GetListAsync(size, conditions, parameters, GetSort<T>(sort), cancellationToken);
        }

        /// <summary>
        /// 异步按指定条件和记录数量取得记录列表，使用排序字典，并将结果转换为响应类型。
        /// </summary>
        /// <typeparam name="TResponse">返回记录类型。</typeparam>
        /// <param name="size">记录数量限制。</param>
        /// <param name="conditions">条件。</param>
        /// <param name="sort">排序字典。</param>
        /// <param name="parameters">查询参数。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>转换后的记录列表。</returns>
        public virtual async Task<IEnumerable<TResponse>> GetListAsync<TResponse>(int size, string conditions,
            IDictionary<string, OrderType>? sort, object? parameters = null,
            CancellationToken cancellationToken = default)
        {
            // The dictionary is passed on unchanged, so keys are resolved against T, not
            // TResponse.
            var list = await GetListAsync(size, conditions, sort, parameters, cancellationToken).ConfigureAwait(false);
            if (list == null)
            {
                return Enumerable.Empty<TResponse>();
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list) ?? Enumerable.Empty<TResponse>();
        }

        /// <summary>
        /// 异步按指定条件和记录数量取得记录列表，使用排序字典。
        /// </summary>
        /// <param name="size">记录数量限制。</param>
        /// <param name="whereConditions">条件。</param>
        /// <param name="sort">排序字典。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>记录列表。</returns>
        public virtual Task<IEnumerable<T>> GetListAsync(int size, object whereConditions,
            IDictionary<string, OrderType>? sort, CancellationToken cancellationToken = default)
        {
            // Sort keys are resolved against the entity type T.
            return _repository.GetListAsync(size, whereConditions, GetSort<T>(sort), cancellationToken);
        }

        /// <summary>
        /// 异步按指定条件和记录数量取得记录列表，使用排序字典，并将结果转换为响应类型。
        /// </summary>
        /// <typeparam name="TResponse">返回记录类型。</typeparam>
        /// <param name="size">记录数量限制。</param>
        /// <param name="whereConditions">条件。</param>
        /// <param name="sort">排序字典。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>转换后的记录列表。</returns>
        public virtual async Task<IEnumerable<TResponse>?> GetListAsync<TResponse>(int size, object whereConditions,
            IDictionary<string, OrderType>? sort, CancellationToken cancellationToken = default)
        {
            // Sort keys are resolved against TResponse, and the string-orderBy overload is called.
            // A null list returns null here, while the generic list overloads above return an
            // empty sequence.
            var list = await GetListAsync(size, whereConditions, GetSort<TResponse>(sort), cancellationToken).ConfigureAwait(false);
            if (list == null)
            {
                return default;
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list);
        }

        /// <summary>
        /// 异步按指定条件取得记录列表。
        /// </summary>
        /// <param name="predicate">用于过滤的表达式。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>记录列表。</returns>
        public virtual Task<IEnumerable<T>> GetListAsync(Expression<Func<T, bool>>? predicate,
            CancellationToken cancellationToken = default)
        {
            // The order-by argument is always an empty string.
            return _repository.GetListAsync(predicate, string.Empty, cancellationToken);
        }

        /// <summary>
        /// 异步按指定条件取得记录列表，并将结果转换为响应类型。
        /// </summary>
        /// <typeparam name="TResponse">返回记录类型。</typeparam>
        /// <param name="predicate">用于过滤的表达式。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>转换后的记录列表。</returns>
        public virtual async Task<IEnumerable<TResponse>?> GetListAsync<TResponse>(Expression<Func<T, bool>>? predicate,
            CancellationToken cancellationToken = default)
        {
            // A null list returns null, not an empty sequence.
            var list = await GetListAsync(predicate, cancellationToken).ConfigureAwait(false);
            if (list == null)
            {
                return default;
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list);
        }

        /// <summary>
        /// 异步按指定条件取得所有记录列表。
        /// </summary>
        /// <param name="conditions">条件。</param>
        /// <param name="parameters">查询参数。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>记录列表。</returns>
        public virtual Task<IEnumerable<T>?> GetAllAsync(string conditions, object? parameters = null,
            CancellationToken cancellationToken = default)
        {
            return _repository.GetAllAsync(conditions, parameters, cancellationToken);
        }

        /// <summary>
        /// 异步按指定条件取得所有记录列表，并将结果转换为响应类型。
        /// </summary>
        /// <typeparam name="TResponse">返回记录类型。</typeparam>
        /// <param name="conditions">条件。</param>
        /// <param name="parameters">查询参数。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>转换后的记录列表。</returns>
        public virtual async Task<IEnumerable<TResponse>?> GetAllAsync<TResponse>(string conditions,
            object? parameters = null, CancellationToken cancellationToken = default)
        {
            // A null list returns null, not an empty sequence.
            var list = await GetAllAsync(conditions, parameters, cancellationToken).ConfigureAwait(false);
            if (list == null)
            {
                return default;
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list);
        }

        /// <summary>
        /// 异步按指定条件取得所有记录列表。
        /// </summary>
        /// <param name="whereConditions">条件。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>记录列表。</returns>
        public virtual Task<IEnumerable<T>?> GetAllAsync(object whereConditions, CancellationToken cancellationToken = default)
        {
            return _repository.GetAllAsync(whereConditions, cancellationToken);
        }

        /// <summary>
        /// 异步按指定条件取得所有记录列表，并将结果转换为响应类型。
        /// </summary>
        /// <typeparam name="TResponse">返回记录类型。</typeparam>
        /// <param name="whereConditions">条件。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>转换后的记录列表。</returns>
        public virtual async Task<IEnumerable<TResponse>?> GetAllAsync<TResponse>(object whereConditions, CancellationToken cancellationToken = default)
        {
            var list = await GetAllAsync(whereConditions, cancellationToken).ConfigureAwait(false);
            if (list == null)
            {
                return default;
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list);
        }

        /// <summary>
        /// 异步取得所有记录列表。
        /// </summary>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>记录列表。</returns>
        public virtual Task<IEnumerable<T>?> GetAllAsync(CancellationToken cancellationToken = default)
        {
            return _repository.GetAllAsync(cancellationToken);
        }

        /// <summary>
        /// 异步取得所有记录列表，并将结果转换为响应类型。
        /// </summary>
        /// <typeparam name="TResponse">返回记录类型。</typeparam>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>转换后的记录列表。</returns>
        public virtual async Task<IEnumerable<TResponse>?> GetAllAsync<TResponse>(CancellationToken cancellationToken = default)
        {
            var list = await GetAllAsync(cancellationToken).ConfigureAwait(false);
            if (list == null)
            {
                return default;
            }

            return ConvertHelper.ConvertAll<T, TResponse>(list);
        }

        /// <summary>
        /// 异步分页取得记录列表。
        /// </summary>
        /// <param name="pageSize">每页记录数。</param>
        /// <param name="pageIndex">当前页数。</param>
        /// <param name="conditions">where条件。</param>
        /// <param name="orderby">排序字段。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>分页实体 <see cref="PagedList{T}"/>。</returns>
        public virtual Task<PagedList<T>?> GetPagedAsync(int pageSize, int pageIndex, string conditions, string orderby,
            object? paramters = null, CancellationToken cancellationToken = default)
        {
            return _repository.GetPagedAsync(pageSize, pageIndex, conditions, orderby, paramters, cancellationToken);
        }

        /// <summary>
        /// 异步分页取得记录列表，并将结果转换为响应类型。
        /// </summary>
        /// <typeparam name="TResponse">返回记录类型。</typeparam>
        /// <param name="pageSize">每页记录数。</param>
        /// <param name="pageIndex">当前页数。</param>
        /// <param name="conditions">where条件。</param>
        /// <param name="orderby">排序字段。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>转换后的分页实体。</returns>
        public virtual async Task<PagedList<TResponse>?> GetPagedAsync<TResponse>(int pageSize, int pageIndex,
            string conditions, string orderby, object? paramters = null, CancellationToken cancellationToken = default)
        {
            // A null page returns null.
            var items = await GetPagedAsync(pageSize, pageIndex, conditions, orderby, paramters, cancellationToken).ConfigureAwait(false);
            if (items == null)
            {
                return default;
            }

            return ConvertHelper.Convert<T, TResponse>(items);
        }

        /// <summary>
        /// 异步分页取得记录列表。
        /// </summary>
        /// <param name="pageSize">每页记录数。</param>
        /// <param name="pageIndex">当前页数。</param>
        /// <param name="whereConditions">条件。</param>
        /// <param name="orderby">排序字段。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>分页实体 <see cref="PagedList{T}"/>。</returns>
        public virtual Task<PagedList<T>?> GetPagedAsync(int pageSize, int pageIndex, object whereConditions, string orderby,
            CancellationToken cancellationToken = default)
        {
            return _repository.GetPagedAsync(pageSize, pageIndex, whereConditions, orderby, cancellationToken);
        }

        /// <summary>
        /// 异步分页取得记录列表，并将结果转换为响应类型。
        /// </summary>
        /// <typeparam name="TResponse">返回记录类型。</typeparam>
        /// <param name="pageSize">每页记录数。</param>
        /// <param name="pageIndex">当前页数。</param>
        /// <param name="whereConditions">条件。</param>
        /// <param name="orderby">排序字段。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>转换后的分页实体。</returns>
        public virtual async Task<PagedList<TResponse>?> GetPagedAsync<TResponse>(int pageSize, int pageIndex,
            object whereConditions, string orderby, CancellationToken cancellationToken = default)
        {
            var items = await GetPagedAsync(pageSize, pageIndex, whereConditions, orderby, cancellationToken).ConfigureAwait(false);
            if (items == null)
            {
                return default;
            }

            return ConvertHelper.Convert<T, TResponse>(items);
        }

        /// <summary>
        /// 异步分页取得记录列表，使用排序字典。
        /// </summary>
        /// <param name="pageSize">每页记录数。</param>
        /// <param name="pageIndex">当前页数。</param>
        /// <param name="conditions">where条件。</param>
        /// <param name="sort">排序字典。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>分页实体 <see cref="PagedList{T}"/>。</returns>
        public virtual Task<PagedList<T>?> GetPagedAsync(int pageSize, int pageIndex, string conditions,
            IDictionary<string, OrderType>? sort, object? paramters = null, CancellationToken cancellationToken = default)
        {
            // Sort keys are resolved against T.
            return _repository.GetPagedAsync(pageSize, pageIndex, conditions, GetSort<T>(sort), paramters, cancellationToken);
        }

        /// <summary>
        /// 异步分页取得记录列表，使用排序字典，并将结果转换为响应类型。
        /// </summary>
        /// <typeparam name="TResponse">返回记录类型。</typeparam>
        /// <param name="pageSize">每页记录数。</param>
        /// <param name="pageIndex">当前页数。</param>
        /// <param name="conditions">where条件。</param>
        /// <param name="sort">排序字典。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>转换后的分页实体。</returns>
        public virtual async Task<PagedList<TResponse>?> GetPagedAsync<TResponse>(int pageSize, int pageIndex,
            string conditions, IDictionary<string, OrderType>? sort, object? paramters = null,
            CancellationToken cancellationToken = default)
        {
            // Sort keys are resolved against TResponse, and the string-orderBy overload is called.
            var items = await GetPagedAsync(pageSize, pageIndex, conditions, GetSort<TResponse>(sort), paramters, cancellationToken).ConfigureAwait(false);
            if (items == null)
            {
                return default;
            }

            return ConvertHelper.Convert<T, TResponse>(items);
        }

        /// <summary>
        /// 异步分页取得记录列表，使用排序字典。
        /// </summary>
        /// <param name="pageSize">每页记录数。</param>
        /// <param name="pageIndex">当前页数。</param>
        /// <param name="whereConditions">条件。</param>
        /// <param name="sort">排序字典。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>分页实体 <see cref="PagedList{T}"/>。</returns>
        public virtual Task<PagedList<T>?> GetPagedAsync(int pageSize, int pageIndex, object whereConditions,
            IDictionary<string, OrderType>? sort, CancellationToken cancellationToken = default)
        {
            // Sort keys are resolved against T.
            return _repository.GetPagedAsync(pageSize, pageIndex, whereConditions, GetSort<T>(sort), cancellationToken);
        }

        /// <summary>
        /// 异步分页取得记录列表，使用排序字典，并将结果转换为响应类型。
        /// </summary>
        /// <typeparam name="TResponse">返回记录类型。</typeparam>
        /// <param name="pageSize">每页记录数。</param>
        /// <param name="pageIndex">当前页数。</param>
        /// <param name="whereConditions">条件。</param>
        /// <param name="sort">排序字典。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>转换后的分页实体。</returns>
        public virtual async Task<PagedList<TResponse>?> GetPagedAsync<TResponse>(int pageSize, int pageIndex,
            object whereConditions, IDictionary<string, OrderType>? sort, CancellationToken cancellationToken = default)
        {
            // Sort keys are resolved against TResponse before the string-orderBy overload is
            // called.
            var items = await GetPagedAsync(pageSize, pageIndex, whereConditions, GetSort<TResponse>(sort), cancellationToken).ConfigureAwait(false);
            if (items == null)
            {
                return default;
            }

            return ConvertHelper.Convert<T, TResponse>(items);
        }

        #endregion

        #region Async implementation of base service API

        /// <summary>
        /// 异步添加记录。
        /// </summary>
        /// <param name="entity">领域对象。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>新增记录的主键值。</returns>
        public virtual Task<TKey> AddAsync(T entity, CancellationToken cancellationToken = default)
        {
            // There is no null check on entity here, unlike the synchronous Add(T).
            return _repository.AddAsync(entity, UserId, cancellationToken);
        }

        /// <summary>
        /// 异步添加记录。
        /// </summary>
        /// <typeparam name="TRequest">请求对象类型。</typeparam>
        /// <param name="request">请求对象。</param>
        /// <param name="action">预处理回调。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>新增记录的主键值。</returns>
        public virtual Task<TKey> AddAsync<TRequest>(TRequest request, Action? action = null, CancellationToken cancellationToken = default)
        {
            // The method is not async, so a null request, or an exception from the callback, is
            // thrown at the call rather than placed in the Task.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            action?.Invoke();

            // The converted entity goes to the virtual AddAsync(T), which has no null check,
            // unlike the synchronous Add(T).
            return AddAsync(ConvertHelper.Convert<T>(request), cancellationToken);
        }

        /// <summary>
        /// 异步批量添加多条记录。
        /// </summary>
        /// <param name="entities">实体数组。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        public virtual Task AddAsync(T[] entities, CancellationToken cancellationToken = default)
        {
            // The array is not checked. UserId is passed for the whole batch.
            return _repository.AddAsync(entities, UserId, cancellationToken);
        }

        /// <summary>
        /// 异步更新记录。
        /// </summary>
        /// <param name="entity">领域对象。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>更新成功则返回 <c>True</c> 值，否则返回 <c>False</c> 值。</returns>
        public virtual Task<bool> UpdateAsync(T entity, CancellationToken cancellationToken = default)
        {
            // There is no null check on entity. UserId is passed as in the synchronous Update.
            return _repository.UpdateAsync(entity, UserId, cancellationToken);
        }

        /// <summary>
        /// 异步更新记录。
        /// </summary>
        /// <typeparam name="TRequest">请求对象类型。</typeparam>
        /// <param name="request">请求对象。</param>
        /// <param name="action">预处理回调。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>更新成功则返回 <c>True</c> 值，否则返回 <c>False</c> 值。</returns>
        public virtual async Task<bool> UpdateAsync<TRequest>(TRequest request, Action? action = null,
            CancellationToken cancellationToken = default) where TRequest : IUpdateRequest<TKey>
        {
            // The method is async, so a null request faults the returned Task instead of throwing
            // at the call. This is unlike AddAsync<TRequest>.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The callback runs before the stored entity is read. If it throws, neither the read
            // nor the update happens.
            action?.Invoke();

            // Loading goes through the virtual GetAsync, so overrides are honoured. A default Id
            // faults with ArgumentException before anything is written.
            var dbEntity = await GetAsync(request.Id, cancellationToken).ConfigureAwait(false);
            dbEntity = ConvertHelper.Convert(request, dbEntity);

            return await UpdateAsync(dbEntity, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// 异步根据主键删除记录。
        /// </summary>
        /// <param name="id">主键。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>删除成功则返回 <c>True</c> 值，否则返回 <c>False</c> 值。</returns>
        public virtual Task<bool> DeleteAsync(TKey id, CancellationToken cancellationToken = default)
        {
            // This is a physical delete. No UserId is passed.
            return _repository.DeleteAsync(id, cancellationToken);
        }

        /// <summary>
        /// 异步删除记录。
        /// </summary>
        /// <param name="entity">领域对象。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>删除成功则返回 <c>True</c> 值，否则返回 <c>False</c> 值。</returns>
        public virtual Task<bool> DeleteAsync(T entity, CancellationToken cancellationToken = default)
        {
            return _repository.DeleteAsync(entity, cancellationToken);
        }

        /// <summary>
        /// 异步按指定条伽删除记录。
        /// </summary>
        /// <param name="conditions">条件。</param>
        /// <param name="parameters">查询参数。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>删除成功则返回 <c>True</c> 值，否则返回 <c>False</c> 值。</returns>
        public virtual Task<bool> DeleteAsync(string conditions, object? parameters = null,
            CancellationToken cancellationToken = default)
        {
            // The condition text and its parameters are passed unchanged, with no UserId.
            return _repository.DeleteAsync(conditions, parameters, cancellationToken);
        }

        /// <summary>
        /// 异步根据主键执行逻辑删除操作。
        /// </summary>
        /// <param name="id">主键。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>删除成功则返回 <c>True</c> 值，否则返回 <c>False</c> 值。</returns>
        public virtual Task<bool> LogicDeleteAsync(TKey id, CancellationToken cancellationToken = default)
        {
            // The logical delete passes UserId together with the key.
            return _repository.LogicDeleteAsync(id, UserId, cancellationToken);
        }

        /// <summary>
        /// 异步根据实体执行逻辑删除操作。
        /// </summary>
        /// <param name="entity">领域对象。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>删除成功则返回 <c>True</c> 值，否则返回 <c>False</c> 值。</returns>
        public virtual Task<bool> LogicDeleteAsync(T entity, CancellationToken cancellationToken = default)
        {
            return _repository.LogicDeleteAsync(entity, UserId, cancellationToken);
        }

        /// <summary>
        /// 异步统计满足当前条件的记录数。
        /// </summary>
        /// <param name="conditions">条件。</param>
        /// <param name="parameters">查询参数。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>记录数。</returns>
        public virtual Task<int> CountAsync(string conditions, object? parameters = null,
            CancellationToken cancellationToken = default)
        {
            // The count is an int, while PagedList.TotalCount is long.
            return _repository.CountAsync(conditions, parameters, cancellationToken);
        }

        /// <summary>
        /// 异步统计满足当前条件的记录数。
        /// </summary>
        /// <param name="whereConditions">条件。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>记录数。</returns>
        public virtual Task<int> CountAsync(object whereConditions, CancellationToken cancellationToken = default)
        {
            return _repository.CountAsync(whereConditions, cancellationToken);
        }

        /// <summary>
        /// 异步判断主键记录是否存在。
        /// </summary>
        /// <param name="id">主键ID。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>存在则返回 <c>true</c> 值，否则返回 <c>false</c> 值。</returns>
        public virtual Task<bool> ExistsAsync(TKey id, CancellationToken cancellationToken = default)
        {
            return _repository.ExistsAsync(id, cancellationToken);
        }

        /// <summary>
        /// 异步判断符合当前条件的记录是否存在。
        /// </summary>
        /// <param name="whereConditions">条件。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>存在则返回 <c>true</c> 值，否则返回 <c>false</c> 值。</returns>
        public virtual Task<bool> ExistsAsync(object whereConditions, CancellationToken cancellationToken = default)
        {
            return _repository.ExistsAsync(whereConditions, cancellationToken);
        }

        /// <summary>
        /// 异步判断符合当前条件的记录是否存在。
        /// </summary>
        /// <param name="conditions">条件。</param>
        /// <param name="parameters">查询参数。</param>
        /// <param name="cancellationToken">用于取消异步操作的令牌。</param>
        /// <returns>存在则返回 <c>true</c> 值，否则返回 <c>false</c> 值。</returns>
        public virtual Task<bool> ExistsAsync(string conditions, object? parameters = null,
            CancellationToken cancellationToken = default)
        {
            return _repository.ExistsAsync(conditions, parameters, cancellationToken);
        }

        #endregion
    }
}
