/*
 * Turns downloaded image bytes into a Texture2D handed to a callback. PNG data is decoded at once
 * with Texture2D.LoadImage. Anything else is decoded as a GIF in a coroutine run through
 * AsyncProvider, and only its first frame is returned. When data is missing or decoding fails, the
 * callback is not called.
 */
using System.Collections.Generic;
using UnityEngine;
using UniGif;
using NorsaVio.Base;


namespace NorsaVio.Services
{
    public class GifProvider : IGifProvider
    {
        private readonly IAppLogger _logger;
        private readonly AsyncProvider _asyncProvider;

        public GifProvider(IAppLogger logger, AsyncProvider asyncSvc)
        {
            _logger = logger;
            _asyncProvider = asyncSvc;
        }
        
        public void BuildGif(byte[] bytes, System.Action<Texture2D> callback)
        {
            if (bytes == null || bytes.Length == 0)
            {
                _logger.Log("Can't build gif: no data provided.");
                return;
            }

            // A first byte of 137 sends the bytes down the PNG path; all other data goes to
            // UniGif.
            if (bytes[0] == 137)
            {
                LoadPng(bytes, callback);
                return;
            }

            _asyncProvider.StartAsync(UniGif.UniGif.GetTextureListCoroutine(bytes,
                (List<UniGif.UniGif.GifTexture> textures, int loopCount, int w, int h) =>
                {
                    if (textures != null && textures.Count > 0)
                    {
                        callback.Invoke(textures[0].m_texture2d);
                    }
                }, FilterMode.Bilinear, TextureWrapMode.Clamp, false));
        }

        private void LoadPng(byte[] bytes, System.Action<Texture2D> callback)
        {
            // LoadImage resizes the texture to the image, so the initial 50×50 size only serves to
            // create it.
            Texture2D texture = new Texture2D(50, 50, TextureFormat.ARGB32, false);
            try
            {
                if (!texture.LoadImage(bytes))
                {
                    return;
                }
            }
            catch
            {
                // If loading fails or throws, the callback is skipped.
                return;
            }

            callback.Invoke(texture);
        }
    }
}
