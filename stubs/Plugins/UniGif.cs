// Stand-in for the UniGif plugin (GIF decoding into textures); the plugin is not available here.
// Frames are decoded by the StbImageSharp package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using UnityEngine;

namespace UniGif
{
    public static class UniGif
    {
        public class GifTexture
        {
            public Texture2D m_texture2d;
            public float m_delaySec;

            public GifTexture(Texture2D texture2d, float delaySec)
            {
                m_texture2d = texture2d;
                m_delaySec = delaySec;
            }
        }

        // Decodes every frame, then calls back with (frames, loopCount 0 = forever, width, height);
        // the list is null when the bytes are not a GIF.
        public static IEnumerator GetTextureListCoroutine(byte[] bytes, Action<List<GifTexture>, int, int, int> callback,
            FilterMode filterMode = FilterMode.Bilinear, TextureWrapMode wrapMode = TextureWrapMode.Clamp, bool debugLog = false)
        {
            var frames = Decode(bytes, filterMode, wrapMode, debugLog, out var width, out var height);
            yield return null;
            // The loop count is always 0 here, whatever the file holds, whereas UniGif reads it
            // from the GIF.
            callback?.Invoke(frames, 0, width, height);
        }

        private static List<GifTexture> Decode(byte[] bytes, FilterMode filterMode, TextureWrapMode wrapMode, bool debugLog, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (bytes == null || bytes.Length < 6 || bytes[0] != 'G' || bytes[1] != 'I' || bytes[2] != 'F')
            {
                return null;
            }
            var list = new List<GifTexture>();
            try
            {
                using var stream = new MemoryStream(bytes);
                foreach (var frame in ImageResult.AnimatedGifFramesFromStream(stream, ColorComponents.RedGreenBlueAlpha))
                {
                    width = frame.Width;
                    height = frame.Height;
                    var texture = new Texture2D(frame.Width, frame.Height, TextureFormat.ARGB32, false) { filterMode = filterMode, wrapMode = wrapMode };
                    texture.SetRawRgba(frame.Width, frame.Height, ImageConversion.FlipRows(frame.Data, frame.Width, frame.Height));
                    list.Add(new GifTexture(texture, frame.DelayInMs / 1000f));
                }
            }
            catch (Exception e)
            {
                if (debugLog)
                {
                    Debug.LogError("UniGif: " + e.Message);
                }
                return null;
            }
            return list.Count > 0 ? list : null;
        }
    }
}
