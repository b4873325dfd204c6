/*
 * Builds a Texture2D from GIF bytes and hands it to a callback.
 */
#region

using UnityEngine;
using UnityEngine.Networking;

#endregion

namespace NorsaVio.Services
{
    public interface IGifProvider
    {
        void BuildGif(byte[] bytes, System.Action<Texture2D> callback);
    }
}
