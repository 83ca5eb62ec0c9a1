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
    public class RequestHeaderPropagationHandler : DelegatingHandler
    {
        private readonly IServiceProvider _provider;

        public RequestHeaderPropagationHandler(IServiceProvider provider)
        {
            this._provider = provider;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var _logger = _provider.GetService<Microsoft.Extensions.Logging.ILogger<RequestHeaderPropagationHandler>>();

            try
            {
                var _accessor = _provider.GetService<IHttpContextAccessor>();

                var _sb = new System.Text.StringBuilder();

                IList<string> _successList = new List<string>();
                IList<string> _failList = new List<string>();

                _sb.AppendLine("===========================================================================");

                _sb.AppendFormat("请求时间：{0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                _sb.AppendLine();

                var requestSourceUrl = request.RequestUri.AbsoluteUri;

                //获取源
                var headers = new HeaderDictionary();
                string referer = string.Empty;

                if (_accessor != null
                    && _accessor.HttpContext != null
                    && _accessor.HttpContext.Request != null
                    && _accessor.HttpContext.Request.Headers != null) //Check Request is available.
                {
                    referer = _accessor.HttpContext.Request.Url().AbsoluteUri;

                    _sb.AppendFormat("请求源头：{0}", referer);
                    _sb.AppendLine();

                    foreach (var header in _accessor.HttpContext.Request.Headers) //If request then get headers
                    {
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
                    if (!headers.ContainsKey(HeaderNames.UserAgent))
                    {
                        headers.Add(HeaderNames.UserAgent, new ProductInfoHeaderValue(Assembly.GetEntryAssembly().GetName().Name, Environment.Version.ToString()).ToString());
                    }

                    if (!headers.ContainsKey("AppType"))
                    {
                        headers.Add("AppType", System.Reflection.Assembly.GetEntryAssembly().GetName().Name);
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
                    var __values = header.Value;

                    var __array = new string[__values.Count];

                    var __index = 0;
                    foreach (string value in __values)
                    {
                        __array[__index] = value;
                        __index += 1;
                    }

                    var __headerValue = __array;

                    if (string.Equals(header.Key, HeaderNames.Host, StringComparison.OrdinalIgnoreCase))
                    {
                        __headerValue = new string[] { request.RequestUri.Host };
                    }

                    if (string.Equals(header.Key, "Origin-Request-Url", StringComparison.OrdinalIgnoreCase))
                    {
                        __headerValue = new string[] { requestSourceUrl };
                    }

                    if (string.Equals(header.Key, HeaderNames.Referer, StringComparison.OrdinalIgnoreCase) && referer.HasVal())
                    {
                        __headerValue = new string[] { referer };
                    }

                    var success = request.Headers.TryAddWithoutValidation(header.Key, __headerValue);

                    var __logValue = IsSensitiveHeader(header.Key) ? "******" : string.Join(",", __headerValue);

                    if (!success)
                    {
                        _failList.Add(string.Format("\t\t{0}={1}", header.Key, __logValue));
                        continue;
                    }

                    _successList.Add(string.Format("\t\t{0}={1}", header.Key, __logValue));
                }

                _sb.AppendFormat("请求目标：{0}", requestSourceUrl);
                _sb.AppendLine();

                if (_successList.HasVal() || _failList.HasVal())
                {
                    _sb.AppendLine("传递请求头：");

                    if (_successList.HasVal())
                    {
                        _sb.AppendLine("\t传递成功：");
                        _sb.AppendLine(string.Join(Environment.NewLine, _successList));
                    }

                    if (_failList.HasVal())
                    {
                        _sb.AppendLine("\t传递失败：");
                        _sb.AppendLine(string.Join(Environment.NewLine, _failList));
                    }
                }

                _sb.AppendLine("===========================================================================");

                _logger?.LogInformation(_sb.ToString().Trim());
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, ex.Message);
            }

            return base.SendAsync(request, cancellationToken);
        }

        // compression and hop-by-hop headers belong to the incoming connection; HttpClient sets its own
        private static readonly string[] _connectionHeaders = { HeaderNames.AcceptEncoding, HeaderNames.Connection, HeaderNames.KeepAlive, HeaderNames.ProxyConnection, HeaderNames.TE, HeaderNames.Trailer, HeaderNames.TransferEncoding, HeaderNames.Upgrade, HeaderNames.Expect };

        private static bool IsSensitiveHeader(string key)
        {
            return string.Equals(key, HeaderNames.Authorization, StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, HeaderNames.ProxyAuthorization, StringComparison.OrdinalIgnoreCase)
                || string.Equals(key, HeaderNames.Cookie, StringComparison.OrdinalIgnoreCase);
        }
    }
}
