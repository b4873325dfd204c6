using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using NorsaVio.Base;


namespace NorsaVio.Services
{
    public class NetworkResourceProvider : IResourceProvider
    {
        private readonly AsyncProvider _asyncProvider;
        private readonly INetworkCacheProvider _cache;
        private readonly IAppLogger _logger;

        public NetworkResourceProvider(AsyncProvider asyncProvider, INetworkCacheProvider cacheProvider, IAppLogger logger)
        {
            _asyncProvider = asyncProvider;
            _cache = cacheProvider;
            _logger = logger;
        }
        
        /// <summary>
        /// On a cache hit the callback runs synchronously. On a miss it runs later from a
        /// coroutine.
        /// </summary>
        public void GetResource(string url, Action<byte[]> callback)
        {
            byte[] bytes;
            if (_cache.LoadFromCache(url, out bytes))
            {
                callback.Invoke(bytes);
                return;
            }
            _asyncProvider.StartAsync(LoadFile(url, (data) =>
            {
                // The result is cached even when the request failed, so a failed or null download
                // is returned for that URL from then on.
                _cache.Cache(url, data);
                callback.Invoke(data);
            }));
        }
        
        private IEnumerator LoadFile(string url, Action<byte[]> callback)
        {
            var request = UnityWebRequest.Get(url);
            request.SendWebRequest();

            // Polls once per frame instead of yielding the request operation. Network errors are
            // not checked.
            while (!request.isDone)
                yield return null;

            callback.Invoke(request.downloadHandler.data);
        }
    }

}
