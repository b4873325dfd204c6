/*
 * Fetches a resource by URL and passes its bytes to a callback.
 */
using System;
using NorsaVio.Services;
using UnityEngine.Networking;
using Zenject;

namespace NorsaVio.Services
{
    public interface IResourceProvider
    {
        void GetResource(string url, Action<byte[]> callback);
    }
}
