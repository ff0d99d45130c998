// Stand-in for UnityEngine.Texture2D and UnityEngine.TextureFormat (Unity engine): pixels in memory
// (row 0 at the bottom, as in Unity); LoadImage decodes PNG/JPEG with StbImageSharp, EncodeToPNG
// writes with StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }

    public sealed class Texture2D : Texture
    {
        private byte[] pixels; // RGBA, bottom row first

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored here, whereas Unity allocates mip levels when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            texWidth = width;
            texHeight = height;
            format = textureFormat;
            pixels = new byte[Math.Max(0, width * height * 4)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= texWidth || y >= texHeight) return;
            int i = (y * texWidth + x) * 4;
            pixels[i] = ToByte(color.r);
            pixels[i + 1] = ToByte(color.g);
            pixels[i + 2] = ToByte(color.b);
            pixels[i + 3] = format == TextureFormat.RGB24 ? (byte)255 : ToByte(color.a);
        }

        public Color GetPixel(int x, int y)
        {
            // Coordinates outside the texture are always clamped here; Unity clamps or repeats
            // them according to the texture's wrap mode.
            x = Math.Clamp(x, 0, Math.Max(0, texWidth - 1));
            y = Math.Clamp(y, 0, Math.Max(0, texHeight - 1));
            int i = (y * texWidth + x) * 4;
            if (i + 3 >= pixels.Length) return new Color(0, 0, 0, 0);
            return new Color(pixels[i] / 255f, pixels[i + 1] / 255f, pixels[i + 2] / 255f, pixels[i + 3] / 255f);
        }

        // No GPU here: the pixels are already where EncodeToPNG reads them.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // Decodes PNG or JPEG and takes the image's size; anything else returns false.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            // markNonReadable is ignored here, whereas Unity discards the readable pixel copy when
            // it is true; Unity also loads PNG as ARGB32, where this stub uses RGBA32.
            if (data == null || data.Length < 4) return false;
            bool png = data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
            bool jpg = data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
            if (!png && !jpg) return false;
            ImageResult img;
            try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null || img.Data == null) return false;
            texWidth = img.Width;
            texHeight = img.Height;
            format = jpg ? TextureFormat.RGB24 : TextureFormat.RGBA32;
            pixels = FlipRows(img.Data, texWidth, texHeight);
            return true;
        }

        public byte[] EncodeToPNG()
        {
            var top = FlipRows(pixels, texWidth, texHeight);
            var comps = StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha;
            if (format == TextureFormat.RGB24)
            {
                var rgb = new byte[texWidth * texHeight * 3];
                for (int p = 0, q = 0; q < rgb.Length; p += 4, q += 3)
                {
                    rgb[q] = top[p]; rgb[q + 1] = top[p + 1]; rgb[q + 2] = top[p + 2];
                }
                top = rgb;
                comps = StbImageWriteSharp.ColorComponents.RedGreenBlue;
            }
            using var ms = new MemoryStream();
            new ImageWriter().WritePng(top, texWidth, texHeight, comps, ms);
            return ms.ToArray();
        }

        private static byte ToByte(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);

        private static byte[] FlipRows(byte[] src, int w, int h)
        {
            var dst = new byte[w * h * 4];
            int row = w * 4;
            for (int y = 0; y < h; y++)
                Buffer.BlockCopy(src, y * row, dst, (h - 1 - y) * row, row);
            return dst;
        }
    }
}
