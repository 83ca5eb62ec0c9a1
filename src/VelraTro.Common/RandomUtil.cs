using System;
using System.Globalization;
using System.Security.Cryptography;

namespace VelraTro.Common
{
    /// <summary>
    /// 随机数工具 / Random value helper
    /// </summary>
    public static class RandomUtil
    {
        /// <summary>
        /// 随机部分的长度 / Length of the random part of a refresh token
        /// </summary>
        private const int RandomLength = 32;

        /// <summary>
        /// 生成携带编码的随机刷新令牌 / A random refresh token that carries the code
        /// </summary>
        /// <param name="code">编码 / Code</param>
        /// <returns></returns>
        public static string GenerateRefreshToken(decimal code)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(RandomLength / 2)) + code.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 取回刷新令牌携带的编码 / The code that a refresh token carries
        /// </summary>
        /// <param name="refreshToken">刷新令牌 / Refresh token</param>
        /// <returns></returns>
        public static decimal GetUserId(string refreshToken)
        {
            return decimal.Parse(refreshToken.Substring(RandomLength), CultureInfo.InvariantCulture);
        }
    }
}
