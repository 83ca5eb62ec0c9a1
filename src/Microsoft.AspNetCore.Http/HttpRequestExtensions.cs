using System;
using Microsoft.AspNetCore.Http.Extensions;

namespace Microsoft.AspNetCore.Http
{
    /// <summary>
    /// 请求扩展方法 / HttpRequest extensions
    /// </summary>
    public static class HttpRequestExtensions
    {
        /// <summary>
        /// 请求的绝对地址 / The request's absolute Uri
        /// </summary>
        public static Uri Url(this HttpRequest request) => new Uri(request.GetEncodedUrl());
    }
}
