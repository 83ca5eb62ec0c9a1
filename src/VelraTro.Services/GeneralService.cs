using System.Diagnostics.CodeAnalysis;
using VelraTro.Model;
using VelraTro.Model.Extentions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace VelraTro.Services;

public abstract class GeneralService : IBaseService, IDependency
{
    private readonly IServiceProvider _provider;

    public GeneralService(IServiceProvider provider)
    {
        _provider = provider;
    }

    /// <summary>
    /// Get Service Context
    /// </summary>
    protected IServiceContext Context => _provider.GetService<IServiceContext>();

    /// <summary>
    /// Get Service Provider
    /// </summary>
    public IServiceProvider Service => _provider;

    /// <summary>
    /// Get Real Name (User Alias)
    /// </summary>
    public string RealName
    {
        get
        {
            var realName = this.GetClaimValue("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/realname");

            return string.IsNullOrWhiteSpace(realName) ?
                this.GetClaimValue("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/nickname") :
                realName;
        }
    }

    /// <summary>
    /// Verify whether authenticated.
    /// </summary>
    public bool IsAuthenticated => this.Context != null && this.Context.IsAuthenticated;

    /// <summary>
    /// Current Request Batch Number
    /// </summary>
    public Guid RequestBatchNo => Context != null ? Context.RequestBatchNo : Guid.Empty;

    /// <summary>
    /// Get UserId
    /// </summary>
    /// <typeparam name="TValue"></typeparam>
    /// <returns></returns>
    public TValue GetUserId<TValue>() where TValue : IConvertible
        => Context == null ? default! : Context.GetUserId<TValue>();

    /// <summary>
    /// Get current account type
    /// </summary>
    public string? CurrentAccountType => this.GetClaimValue("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/type")?.ToUpper()?.Trim();

    /// <summary>
    /// Get ProjectId From Current Request
    /// </summary>
    /// <returns></returns>
    public long GetProjectId() => this.GetProjectId<long>();

    /// <summary>
    /// Get ProjectId From Current Request
    /// </summary>
    public long ProjectId => this.GetProjectId();

    /// <summary>
    /// Get ProjectId From Current Request
    /// </summary>
    /// <returns></returns>
    public TValue GetProjectId<TValue>()
    {
        var projectId = Context.GetParameterValue<TValue>("ProjectId", ParameterType.QueryString);

        if (projectId.IsEmpty())
        {
            projectId = this.GetClaimValue<TValue>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/projectid");
        }

        return projectId;
    }

    /// <summary>
    /// Get CorpId From User Claims
    /// </summary>
    protected virtual long CorpId => this.GetClaimValue<long>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/corpid");

    /// <summary>
    /// Get TeamId From User Claims
    /// </summary>
    protected virtual long TeamId => this.GetClaimValue<long>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/account/teamid");

    /// <summary>
    /// Get ManageTeamIds From User Claims
    /// </summary>
    protected virtual IEnumerable<long> ManageTeamIds => this.GetClaimValue<IEnumerable<long>>("http://schemas.xmlsoap.org/ws/2009/09/identity/claims/VelraTro/manage/teamids");

    /// <summary>
    /// Get User Claim Value AS TValue
    /// </summary>
    /// <param name="claimType"></param>
    /// <typeparam name="TValue"></typeparam>
    /// <returns></returns>
    public TValue GetClaimValue<TValue>(string claimType)
        => Context == null ? default! : Context.GetClaimValue<TValue>(claimType);

    public string GetClaimValue(string claimType)
    {
        if (Context == null)
        {
            return string.Empty;
        }

        var value = this.GetClaimValue<string>(claimType);

        return value.HasVal() ? value.Trim() : string.Empty;
    }
}
