using System;
using System.Net.Http.Headers;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using VelraTro.Model.Extentions;

namespace VelraTro.Model
{
    /// <summary>
    /// 服务上下文，由服务的调用方提供 / Service context, handed in by the service's caller
    /// </summary>
    public interface IServiceContext
    {
        /// <summary>
        /// 服务提供程序 / Service provider
        /// </summary>
        IServiceProvider Service { get; }

        /// <summary>
        /// 是否已登录 / Whether the current user is authenticated
        /// </summary>
        bool IsAuthenticated { get; }

        /// <summary>
        /// 请求批次号 / Request batch number
        /// </summary>
        Guid RequestBatchNo { get; }

        /// <summary>
        /// 当前请求的认证信息 / Authentication header of the current request
        /// </summary>
        AuthenticationHeaderValue Authentication { get; }

        /// <summary>
        /// 获取用户Id / Get the current user's id
        /// </summary>
        TValue GetUserId<TValue>() where TValue : IConvertible;

        /// <summary>
        /// 获取请求参数值 / Get a request parameter's value
        /// </summary>
        TValue GetParameterValue<TValue>(string name);

        /// <summary>
        /// 从指定位置获取请求参数值 / Get a request parameter's value from the given place
        /// </summary>
        TValue GetParameterValue<TValue>(string name, ParameterType type);

        /// <summary>
        /// 获取声明中指定类型的值 / Get the value of a claim
        /// </summary>
        TValue GetClaimValue<TValue>(string claimType);

        /// <summary>
        /// 生成令牌 / Issue a token for the identity
        /// </summary>
        /// <param name="identity">身份 / Identity</param>
        /// <param name="properties">认证属性 / Authentication properties</param>
        /// <param name="refreshToken">由用户Id生成刷新令牌 / Makes a refresh token from the user id</param>
        TResult GetToken<TResult>(ClaimsIdentity identity, AuthenticationProperties properties, Func<string, string> refreshToken)
            where TResult : BaseTokenResponse;
    }
}
