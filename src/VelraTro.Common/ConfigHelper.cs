using System;
using Microsoft.Extensions.Configuration;

namespace VelraTro.Common
{
    /// <summary>
    /// 配置帮助类 / Configuration helper
    /// </summary>
    public static class ConfigHelper
    {
        /// <summary>
        /// 读取配置：程序目录下的 appsettings.json，其次环境变量，否则默认值 /
        /// The setting from appsettings.json beside the program, then environment variables, else the default
        /// </summary>
        /// <param name="key">配置键 / Key</param>
        /// <param name="defaultValue">默认值 / Default value</param>
        /// <returns></returns>
        public static string GetConfigString(string key, string defaultValue)
        {
            var configuration = new ConfigurationBuilder()
                .AddEnvironmentVariables()
                .AddJsonFile(System.IO.Path.Combine(AppContext.BaseDirectory, "appsettings.json"), optional: true)
                .Build();

            return configuration[key] ?? defaultValue;
        }
    }
}
