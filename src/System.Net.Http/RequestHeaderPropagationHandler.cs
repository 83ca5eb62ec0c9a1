/*
 * Copies headers onto each outgoing HttpClient request and writes one log entry describing what
 * was copied. SendAsync resolves a logger and IHttpContextAccessor from the service provider on
 * every call. When an incoming HTTP request is available, its headers are propagated, minus the
 * connection-level names in _connectionHeaders. Otherwise a fixed set identifying the entry
 * assembly as a service caller is used. Host, Origin-Request-Url and Referer are rewritten before
 * each header is added, sensitive values are masked in the log, and the request is always passed
 * on to the inner handler.
 */
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;

namespace System.Net.Http
{
    /// <summary>
    /// Needs an inner handler in the HttpClient pipeline, because SendAsync always ends by
    /// delegating to base.SendAsync.
    /// </summary>
    public class RequestHeaderPropagationHandler : DelegatingHandler
    {
        private readonly IServiceProvider _provider;

        public RequestHeaderPropagationHandler(IServiceProvider provider)
        {
            this._provider = provider;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Resolved outside the try so the catch block can use it; it may be null, and every
            // use goes through ?. so a missing logger only suppresses output.
            var logger = _provider.GetService<ILogger<RequestHeaderPropagationHandler>>();

            try
            {
                var accessor = _provider.GetService<IHttpContextAccessor>();

                var builder = new StringBuilder();

                IList<string> successList = new List<string>();
                IList<string> failList = new List<string>();

                builder.AppendLine("===========================================================================");

                builder.AppendFormat("请求时间：{0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                builder.AppendLine();

                // This is the outgoing target URL; it feeds both the Origin-Request-Url header and
                // the target line of the log.
                var requestSourceUrl = request.RequestUri.AbsoluteUri;

                //获取源
                var headers = new HeaderDictionary();
                string referer = string.Empty;

                // Outside an incoming request, such as in background work, HttpContext is null and
                // the else branch supplies service-identity headers instead.
                if (accessor != null
                    && accessor.HttpContext != null
                    && accessor.HttpContext.Request != null
                    && accessor.HttpContext.Request.Headers != null) //Check Request is available.
                {
                    referer = accessor.HttpContext.Request.Url().AbsoluteUri;

                    builder.AppendFormat("请求源头：{0}", referer);
                    builder.AppendLine();

                    foreach (var header in accessor.HttpContext.Request.Headers) //If request then get headers
                    {
                        // Skips duplicate names and connection-level headers; the match is
                        // case-insensitive, so "connection" and "Connection" are both dropped.
                        if (!headers.ContainsKey(header.Key) && !_connectionHeaders.Contains(header.Key, StringComparer.OrdinalIgnoreCase))
                        {
                            headers.Add(header.Key, header.Value);
                        }
                    }

                    if (!headers.ContainsKey(nameof(Environment.Version)))
                    {
                        headers.Add(nameof(Environment.Version), Environment.Version.ToString());
                    }
                }
                else
                {
                    // ProductInfoHeaderValue renders name/version; for example, an entry assembly
                    // named Worker on runtime 8.0.1 gives "Worker/8.0.1".
                    if (!headers.ContainsKey(HeaderNames.UserAgent))
                    {
                        headers.Add(HeaderNames.UserAgent, new ProductInfoHeaderValue(Assembly.GetEntryAssembly().GetName().Name, Environment.Version.ToString()).ToString());
                    }

                    if (!headers.ContainsKey("AppType"))
                    {
                        headers.Add("AppType", Assembly.GetEntryAssembly().GetName().Name);
                    }

                    if (!headers.ContainsKey("ClientType"))
                    {
                        headers.Add("ClientType", "Service");
                    }

                    if (!headers.ContainsKey(nameof(Environment.Version)))
                    {
                        headers.Add(nameof(Environment.Version), Environment.Version.ToString());
                    }
                }

                foreach (var header in headers)
                {
                    // Copied into an array so the rewrites below can replace the value without
                    // touching the source headers.
                    var headerValue = header.Value.ToArray();

                    // The incoming Host names this server, so it is replaced with the target's
                    // host to keep the outgoing request consistent.
                    if (string.Equals(header.Key, HeaderNames.Host, StringComparison.OrdinalIgnoreCase))
                    {
                        headerValue = new string[] { request.RequestUri.Host };
                    }

                    if (string.Equals(header.Key, "Origin-Request-Url", StringComparison.OrdinalIgnoreCase))
                    {
                        headerValue = new string[] { requestSourceUrl };
                    }

                    // Referer becomes the URL of the incoming request; referer is only filled in
                    // the first branch, so in service mode the header keeps its own value.
                    if (string.Equals(header.Key, HeaderNames.Referer, StringComparison.OrdinalIgnoreCase) && referer.HasVal())
                    {
                        headerValue = new string[] { referer };
                    }

                    // Skips format validation; it returns false for names HttpRequestHeaders
                    // refuses, such as content headers like Content-Type, and those are recorded
                    // as failures and not sent.
                    var success = request.Headers.TryAddWithoutValidation(header.Key, headerValue);

                    // Masking affects only the log text; the real value has already been added to
                    // the request.
                    var logValue = IsSensitiveHeader(header.Key) ? "******" : string.Join(",", headerValue);

                    if (!success)
                    {
                        failList.Add(string.Format("\t\t{0}={1}", header.Key, logValue));
                        continue;
                    }

                    successList.Add(string.Format("\t\t{0}={1}", header.Key, logValue));
                }

                builder.AppendFormat("请求目标：{0}", requestSourceUrl);
                builder.AppendLine();

                // The propagation section appears in the log only if at least one header was
                // attempted.
                if (successList.HasVal() || failList.HasVal())
                {
                    builder.AppendLine("传递请求头：");

                    if (successList.HasVal())
                    {
                        builder.AppendLine("\t传递成功：");
                        builder.AppendLine(string.Join(Environment.NewLine, successList));
                    }

                    if (failList.HasVal())
                    {
                        builder.AppendLine("\t传递失败：");
                        builder.AppendLine(string.Join(Environment.NewLine, failList));
                    }
                }

                builder.AppendLine("===========================================================================");

                logger?.LogInformation(builder.ToString().Trim());
            }
            catch (Exception ex)
            {
                // Failures here are only logged. Headers added before the exception stay on the
                // request, which is still sent below.
                logger?.LogError(ex, ex.Message);
            }

            return base.SendAsync(request, cancellationToken);
        }

        // compression and hop-by-hop headers belong to the incoming connection; HttpClient sets its own
        private static readonly string[] _connectionHeaders = { HeaderNames.AcceptEncoding, HeaderNames.Connection, HeaderNames.KeepAlive, HeaderNames.ProxyConnection, HeaderNames.TE, HeaderNames.Trailer, HeaderNames.TransferEncoding, HeaderNames.Upgrade, HeaderNames.Expect };

        /// <summary>
        /// Matches case-insensitively, so "authorization" and "AUTHORIZATION" are both masked.
        /// </summary>
        private static bool IsSensitiveHeader(string key)
        {
            return string.Equals(key, HeaderNames.Authorization, StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, HeaderNames.ProxyAuthorization, StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, HeaderNames.Cookie, StringComparison.OrdinalIgnoreCase);
        }
    }
}
