/*
 * Abstract base for CAP message subscribers that keeps the service provider and fixes a gateway
 * base URI at construction. It reads the GatewayUri setting through ConfigHelper, passing a
 * production or development default chosen from the hosting environment.
 */
using DotNetCore.CAP;
using VelraTro.Common;
using VelraTro.DataAccess;
using VelraTro.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;

namespace VelraTro.Services
{
    /// <summary>
    /// 订阅服务类
    /// </summary>
    public abstract class BaseSubscriberService : IBaseSubscriberService, IDependency, ICapSubscribe
    {
        /// <summary>
        /// 生产环境API网关
        /// </summary>
        private const string ProductionDefaultGateway = "https://api.gateway.example";

        /// <summary>
        /// 开发环境API网关
        /// </summary>
        private const string DevelopmentDefaultGateway = "https://dev-api.gateway.example";

        /// <summary>
        /// 构造函数 - 初始化订阅服务
        /// </summary>
        /// <param name="provider">服务提供程序</param>
        public BaseSubscriberService(IServiceProvider provider)
        {
            // Assigned first because the environment lookup below goes through this property.
            ServiceProvider = provider;

            // GetService returns null when no IWebHostEnvironment is registered, so construction
            // requires one.
            if (ServiceProvider.GetService<IWebHostEnvironment>().IsProduction())
            {
                // The Uri constructor throws if the configured value is not an absolute URI.
                GatewayUri = new Uri(ConfigHelper.GetConfigString("GatewayUri", ProductionDefaultGateway));
            }
            else
            {
                // Any non-production environment, such as Staging, falls back to the development
                // default.
                GatewayUri = new Uri(ConfigHelper.GetConfigString("GatewayUri", DevelopmentDefaultGateway));
            }
        }

        /// <summary>
        /// 服务提供程序 - 用于获取依赖注入的服务
        /// </summary>
        public IServiceProvider ServiceProvider { get; }

        /// <summary>
        /// API网关URI - 用于服务间通信的基础URI
        /// </summary>
        protected Uri GatewayUri { get; }
    }
}
