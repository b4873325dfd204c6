/*
 * Keeps downloaded bytes in a dictionary keyed by URL for the life of this object, so a repeated
 * URL can be served without downloading it again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace NorsaVio.Services
{
    public class MemoryCacheProvider : INetworkCacheProvider
    {
        private readonly Dictionary<string, byte[]> _cache = new Dictionary<string, byte[]>();
        
        public bool LoadFromCache(string url, out byte[] bytes)
        {
            if (_cache.ContainsKey(url))
            {
                bytes = _cache[url];
                return true;
            }

            bytes = null;
            return false;
        }

        public void Cache(string url, byte[] bytes)
        {
            // The first bytes stored for a URL stay; later Cache calls for that URL are ignored.
            if (!_cache.ContainsKey(url))
            {
                _cache.Add(url, bytes);
            }
        }
    }
}
