using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Extensions.Caching
{
    /// <summary>
    /// 缓存，由服务的调用方提供 / Cache, handed in by the service's caller
    /// </summary>
    public interface ICache
    {
        /// <summary>
        /// 读取缓存 / Read an entry
        /// </summary>
        Task<T> RetrieveAsync<T>(string key, CancellationToken cancellationToken = default);

        /// <summary>
        /// 写入缓存 / Store an entry
        /// </summary>
        Task<bool> StoreAsync<T>(string key, T value, CancellationToken cancellationToken = default);

        /// <summary>
        /// 移除缓存 / Remove an entry
        /// </summary>
        Task<bool> RemoveAsync(string key, CancellationToken cancellationToken = default);
    }
}
