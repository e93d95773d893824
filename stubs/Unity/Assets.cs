// Part of the stand-in of the Unity engine (stubs/Unity): textures, render textures, sprites, fonts, cameras
// and canvases. Nothing is rendered: they keep their settings, and EncodeToPNG gives a blank image.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public enum FontStyle { Normal }

    public class Texture : Object
    {
        [SerializeField] int m_Width;
        [SerializeField] int m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }

        public virtual int height { get { return m_Height; } set { m_Height = value; } }
    }

    public sealed class Texture2D : Texture
    {
        readonly TextureFormat format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        /// <summary>
        /// This stub does nothing here, so the texture keeps no pixels. In Unity, ReadPixels copies
        /// pixels from the active render target into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // A real PNG of the texture's size; its pixels are blank, since nothing is rendered.
        public byte[] EncodeToPNG()
        {
            int w = Math.Max(width, 1), h = Math.Max(height, 1), channels = format == TextureFormat.RGB24 ? 3 : 4;
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            WriteInt(header, 0, w);
            WriteInt(header, 4, h);
            header[8] = 8;
            header[9] = (byte)(channels == 3 ? 2 : 6);
            WriteChunk(png, "IHDR", header);
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
                zlib.Write(new byte[(w * channels + 1) * h], 0, (w * channels + 1) * h);
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static void WriteChunk(Stream png, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            WriteInt(chunk, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            Array.Copy(data, 0, chunk, 8, data.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < data.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (int bit = 0; bit < 8; bit++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            WriteInt(chunk, data.Length + 8, (int)~crc);
            png.Write(chunk, 0, chunk.Length);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }

        public bool enableRandomWrite { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) { return new RenderTexture(width, height, depthBuffer); }

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// The body is empty here. Unity copies source into dest.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public sealed class Sprite : Object { }

    public struct CharacterInfo
    {
        public int advance { get; set; }
    }

    public sealed class Font : Object
    {
        public Font() { }

        public Font(string name) { this.name = name; }

        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }

        // A plain advance: half the size for ASCII, the full size for other characters (14 when no size is given).
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            int em = size > 0 ? size : 14;
            info = new CharacterInfo { advance = ch < 128 ? em / 2 : em };
            // This stub always returns true. Unity returns false for a character not yet in the
            // font texture, such as one never requested with RequestCharactersInTexture.
            return true;
        }
    }

    public sealed class Camera : Behaviour
    {
        [SerializeField] RenderTexture m_TargetTexture;

        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

        public void Render() { }
    }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] Camera m_Camera;
        [SerializeField] int m_SortingOrder;

        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }

        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1;

        public float alpha { get { return m_Alpha; } set { m_Alpha = value; } }
    }
}
