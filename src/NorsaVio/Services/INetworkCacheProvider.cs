/*
 * Byte cache keyed by URL: LoadFromCache returns whether bytes were found, and Cache stores them.
 */
using NorsaVio.Helpers;
using static UnityEngine.Application;

namespace NorsaVio.Services
{
    public interface INetworkCacheProvider
    {
        bool LoadFromCache(string url, out byte[] bytes);
        void Cache(string url, byte[] bytes);
    }
}
