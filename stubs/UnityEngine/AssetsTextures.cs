// Part of the stand-in for the Unity engine (not Unity's code): textures (sizes and raw data by format
// and mip chain), Graphics.CopyTexture, ImageConversion (sizes from PNG / JPEG headers) and Sprite.
using System;
using Unity.Collections;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8, R16, RGB24, RGBA32, ARGB32, RGBAFloat, DXT1, DXT5 }
    public enum FilterMode { Point, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        // Raw data: each layer holds its whole mip chain, largest first.
        internal byte[] mData;
        internal int mWidth, mHeight, mMips = 1;
        internal TextureFormat mFormat;

        public int width { get { return mWidth; } }
        public int height { get { return mHeight; } }
        public int mipmapCount { get { return mMips; } }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }

        internal void Allocate(int w, int h, int layers, TextureFormat format, bool mipChain)
        {
            mWidth = w; mHeight = h; mFormat = format; mMips = 1;
            if (mipChain) for (int s = Math.Max(w, h); s > 1; s >>= 1) mMips++;
            mData = new byte[MipOffset(layers, 0)];
        }
        // DXT: 4x4 blocks of 8 (DXT1) or 16 (DXT5) bytes.
        internal int MipSize(int mip)
        {
            int w = Math.Max(1, mWidth >> mip), h = Math.Max(1, mHeight >> mip), blocks = (w + 3) / 4 * ((h + 3) / 4);
            switch (mFormat)
            {
                case TextureFormat.DXT1: return blocks * 8;
                case TextureFormat.DXT5: return blocks * 16;
                case TextureFormat.Alpha8: return w * h;
                case TextureFormat.R16: return w * h * 2;
                case TextureFormat.RGB24: return w * h * 3;
                case TextureFormat.RGBAFloat: return w * h * 16;
                default: return w * h * 4;
            }
        }
        internal int MipOffset(int layer, int mip)
        {
            int layerSize = 0, o = 0;
            for (int m = 0; m < mMips; m++) layerSize += MipSize(m);
            for (int m = 0; m < mip; m++) o += MipSize(m);
            return layer * layerSize + o;
        }
    }

    public class Texture2D : Texture
    {
        static Texture2D sWhite;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Allocate(width, height, 1, textureFormat, mipChain); }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        public static Texture2D whiteTexture
        {
            get
            {
                if (sWhite != null) return sWhite;
                sWhite = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                for (int i = 0; i < 64; i++) sWhite.mData[i] = 255;
                return sWhite;
            }
        }

        public void LoadRawTextureData(byte[] data) { Buffer.BlockCopy(data, 0, mData, 0, mData.Length); }
        // A view on the texture's own bytes: writing into it changes the texture.
        public NativeArray<T> GetRawTextureData<T>() where T : struct { return new NativeArray<T>(mData); }
        // The stand-in keeps the pixels in its raw data: there is nothing to upload (the smaller mips are not rebuilt).
        public void Apply() { }

        // The largest mip's pixels, in the RGBA32 and RGBAFloat formats.
        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < mWidth * mHeight; i++)
            {
                float[] c = { colors[i].r, colors[i].g, colors[i].b, colors[i].a };
                for (int k = 0; k < 4; k++)
                    if (mFormat == TextureFormat.RGBAFloat) Buffer.BlockCopy(c, k * 4, mData, i * 16 + k * 4, 4);
                    else mData[i * 4 + k] = (byte)Math.Round(Mathf.Clamp01(c[k]) * 255);
            }
        }
        public Color[] GetPixels()
        {
            Color[] colors = new Color[mWidth * mHeight];
            float[] c = new float[4];
            for (int i = 0; i < colors.Length; i++)
            {
                for (int k = 0; k < 4; k++) c[k] = mFormat == TextureFormat.RGBAFloat ? BitConverter.ToSingle(mData, i * 16 + k * 4) : mData[i * 4 + k] / 255f;
                colors[i] = new Color(c[0], c[1], c[2], c[3]);
            }
            return colors;
        }
    }

    public sealed class Texture2DArray : Texture
    {
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain) { Allocate(width, height, depth, textureFormat, mipChain); }
    }

    // No pixels: what the GPU would draw into it is not simulated.
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { mWidth = width; mHeight = height; }
    }

    public static class Graphics
    {
        // Copies the bytes of one element's mip into another's.
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
        {
            Buffer.BlockCopy(src.mData, src.MipOffset(srcElement, srcMip), dst.mData, dst.MipOffset(dstElement, dstMip), src.MipSize(srcMip));
        }
    }

    public static class ImageConversion
    {
        // The size comes from the header (PNG loads as ARGB32, JPEG as RGB24); the pixels are not decoded.
        // Other data gives an 8x8 texture and false, as in Unity.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            int w = 8, h = 8;
            bool png = data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G', ok = png;
            if (png)
            {
                w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                h = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            }
            else if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                // JPEG: the segments up to the first start of frame (SOFn) give the size.
                for (int p = 2; !ok && p + 9 < data.Length && data[p] == 0xFF; p += 2 + (data[p + 2] << 8 | data[p + 3]))
                {
                    int m = data[p + 1];
                    if (ok = m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        h = data[p + 5] << 8 | data[p + 6];
                        w = data[p + 7] << 8 | data[p + 8];
                    }
                }
            }
            tex.Allocate(w, h, 1, !ok ? TextureFormat.RGBA32 : png ? TextureFormat.ARGB32 : TextureFormat.RGB24, tex.mMips > 1);
            return ok;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) { return new Sprite { texture = texture, rect = rect }; }
    }
}
