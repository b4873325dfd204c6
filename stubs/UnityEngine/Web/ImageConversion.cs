// Stand-in for Unity's ImageConversion (Texture2D.LoadImage); the engine is not available here.
// PNG and JPEG are decoded by the StbImageSharp package; rows are stored bottom-up as in Unity.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null || data.Length == 0)
            {
                return false;
            }
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            tex.SetRawRgba(image.Width, image.Height, FlipRows(image.Data, image.Width, image.Height));
            return true;
        }

        // Top-down RGBA rows (as decoders give them) to Unity's bottom-up order.
        public static byte[] FlipRows(byte[] rgba, int width, int height)
        {
            var flipped = new byte[width * height * 4];
            var row = width * 4;
            for (var y = 0; y < height; y++)
            {
                Buffer.BlockCopy(rgba, y * row, flipped, (height - 1 - y) * row, row);
            }
            return flipped;
        }
    }
}
