/*
 * Gives every service request-scoped identity data read from an IServiceContext: the user id, the
 * authentication flag, the request batch number, and claim-based values such as display name,
 * project, corporation, team and account type. Every claim read goes through
 * GetClaimValue<TValue>, which hands the lookup to Context. The string overload trims the value
 * and returns an empty string when HasVal rejects it, and RealName and CurrentAccountType depend
 * on that. The project id prefers a request parameter and falls back to a claim.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using VelraTro.Model;

namespace VelraTro.Services
{
    /// <summary>
    /// 服务基类
    /// </summary>
    public abstract class BaseService : IBaseService, IDependency
    {
        /// <summary>
        /// 服务上下文
        /// </summary>
        protected IServiceContext Context { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="context">服务上下文</param>
        public BaseService(IServiceContext context)
        {
            this.Context = context;
            // The provider is read from the context once here and kept for the Service property,
            // so Service returns the provider held at construction.
            this._provider = context.Service;
        }

        /// <summary>
        /// 获取实名
        /// </summary>
        public string RealName
        {
            get
            {
                // The real-name claim is tried first. The string overload returns an empty string
                // for a rejected value, so the whitespace check below also covers a missing claim.
                var realName = GetClaimValue("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/realname");

                if (string.IsNullOrWhiteSpace(realName))
                {
                    // Falls back to the nickname claim. If that claim is missing too, the caller
                    // gets an empty string rather than null.
                    return GetClaimValue("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/nickname");
                }

                return realName;
            }
        }

        #region 私有变量

        /// <summary>
        /// Backing field for Service, set only in the constructor.
        /// </summary>
        private readonly IServiceProvider _provider;

        #endregion 私有变量

        /// <summary>
        /// 获取服务提供程序实例
        /// </summary>
        public IServiceProvider Service => _provider;

        /// <summary>
        /// 获取是否已登录
        /// </summary>
        public bool IsAuthenticated => Context.IsAuthenticated;

        /// <summary>
        /// 获取请求批次号
        /// </summary>
        public Guid RequestBatchNo => Context.RequestBatchNo;

        /// <summary>
        /// 获取用户Id
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <returns></returns>
        public TValue GetUserId<TValue>() where TValue : IConvertible => Context.GetUserId<TValue>();

        /// <summary>
        /// 获取当前用户Id
        /// </summary>
        public long UserId => GetUserId<long>();

        /// <summary>
        /// 获取项目Id
        /// </summary>
        /// <returns></returns>
        public long GetProjectId() => GetProjectId<long>();

        /// <summary>
        /// 获取项目Id
        /// </summary>
        public long ProjectId => GetProjectId();

        /// <summary>
        /// 获取项目Id
        /// </summary>
        /// <returns></returns>
        public TValue GetProjectId<TValue>()
        {
            // A ProjectId request parameter takes precedence over the project id carried in the
            // claims.
            var value = Context.GetParameterValue<TValue>("ProjectId");

            // When IsEmpty reports the parameter value as empty, the claim value is used instead,
            // converted to TValue by the context.
            if (value.IsEmpty())
            {
                return GetClaimValue<TValue>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/projectid");
            }

            return value;
        }

        /// <summary>
        /// 获取所属企业编号
        /// </summary>
        protected virtual long CorpId => GetClaimValue<long>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/corpid");

        /// <summary>
        /// 获取所属团队编号
        /// </summary>
        protected virtual long TeamId => GetClaimValue<long>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/teamid");

        /// <summary>
        /// 获取管理团队编号列表
        /// </summary>
        protected virtual IEnumerable<long> ManageTeamIds => GetClaimValue<IEnumerable<long>>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/manage/teamids");

        /// <summary>
        /// 获取当前账户类型
        /// </summary>
        public string CurrentAccountType => GetClaimValue("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/type")?.ToUpper()?.Trim();

        /// <summary>
        /// 获取声明中指定类型的值
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="claimType"></param>
        /// <returns></returns>
        public TValue GetClaimValue<TValue>(string claimType) => Context.GetClaimValue<TValue>(claimType);

        /// <summary>
        /// 获取声明中指定类型的值
        /// </summary>
        /// <param name="claimType"></param>
        /// <returns></returns>
        public string GetClaimValue(string claimType)
        {
            var value = GetClaimValue<string>(claimType);

            // Whatever HasVal rejects comes back as an empty string, so this overload never hands
            // that value back to callers.
            if (!value.HasVal())
            {
                return string.Empty;
            }

            // Surrounding whitespace is removed, e.g. " admin " becomes "admin", which
            // CurrentAccountType then upper-cases to "ADMIN".
            return value.Trim();
        }
    }
}
