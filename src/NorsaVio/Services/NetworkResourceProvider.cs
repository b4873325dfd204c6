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
                // Only a download that succeeded is cached, so a failed one is tried again on the
                // next request for that URL.
                if (data != null)
                {
                    _cache.Cache(url, data);
                }
                callback.Invoke(data);
            }));
        }
        
        private IEnumerator LoadFile(string url, Action<byte[]> callback)
        {
            using var request = UnityWebRequest.Get(url);
            request.SendWebRequest();

            // Polls once per frame instead of yielding the request operation. A failed request
            // gives null, not the error page.
            while (!request.isDone)
                yield return null;

            callback.Invoke(request.isHttpError || request.isNetworkError ? null : request.downloadHandler.data);
        }
    }

}
