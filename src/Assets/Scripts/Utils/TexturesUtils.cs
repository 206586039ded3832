/*
 * Turns image files into Unity textures and UI sprites, and rewrites image files in place with
 * System.Drawing. TextureFromFile decodes a file into a texture, or returns null when the file is
 * absent or undecodable. SpriteFromFile_Coroutine builds on it to put a sprite on a UI Image.
 * ConvertImage works on its own: it overwrites the file it read, optionally scaled down to fit a
 * box, keeping JPEG, BMP or otherwise PNG encoding.
 */
using System.Collections;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Bitmap = System.Drawing.Bitmap;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class TexturesUtils
{
    /// <summary>
    /// The texture of an image file, null when there is no such file.
    /// </summary>
    public static Texture2D TextureFromFile(string pPath, FilterMode pFilter, TextureWrapMode pWrap)
    {
        if (string.IsNullOrEmpty(pPath) || !File.Exists(pPath))
        {
            return null;
        }

        // The 2x2 size is only a starting size; LoadImage resizes the texture to the decoded
        // image.
        Texture2D lTexture = new Texture2D(2, 2);
        if (!ImageConversion.LoadImage(lTexture, File.ReadAllBytes(pPath)))
        {
            return null;
        }
        lTexture.filterMode = pFilter;
        lTexture.wrapMode = pWrap;
        lTexture.name = Path.GetFileNameWithoutExtension(pPath);
        return lTexture;
    }

    /// <summary>
    /// Re-encodes an image file in its own format, shrunk to fit pMaxWidth x pMaxHeight when pResize is set.
    /// </summary>
    public static void ConvertImage(string pPath, int pMaxWidth, int pMaxHeight, bool pResize, int pQuality)
    {
        // The whole file is read into memory, so no handle on pPath is held open when the result
        // is saved back to that same path.
        using (System.Drawing.Image lSource = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(pPath))))
        {
            float lRatio = 1f;
            if (pResize && (lSource.Width > pMaxWidth || lSource.Height > pMaxHeight))
            {
                // Scales down only, never up, and keeps the aspect ratio: a 4000x3000 image with a
                // 1920x1080 box gives min(0.48, 0.36) = 0.36, so 1440x1080.
                lRatio = Mathf.Min((float)pMaxWidth / lSource.Width, (float)pMaxHeight / lSource.Height);
            }

            // At least one pixel per side, even when a very thin image rounds to zero.
            int lWidth = Mathf.Max(1, Mathf.RoundToInt(lSource.Width * lRatio));
            int lHeight = Mathf.Max(1, Mathf.RoundToInt(lSource.Height * lRatio));
            ImageFormat lFormat = lSource.RawFormat;

            using (Bitmap lResult = new Bitmap(lWidth, lHeight))
            {
                using (System.Drawing.Graphics lGraphics = System.Drawing.Graphics.FromImage(lResult))
                {
                    lGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    lGraphics.DrawImage(lSource, 0, 0, lWidth, lHeight);
                }

                // JPEG is re-encoded with the pQuality encoder setting; BMP stays BMP and every
                // other source format is written as PNG data under the same file name.
                if (lFormat.Equals(ImageFormat.Jpeg))
                {
                    ImageCodecInfo lCodec = System.Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.FormatID == ImageFormat.Jpeg.Guid);
                    EncoderParameters lParameters = new EncoderParameters(1);
                    lParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)pQuality);
                    lResult.Save(pPath, lCodec, lParameters);
                }
                else
                {
                    lResult.Save(pPath, lFormat.Equals(ImageFormat.Bmp) ? ImageFormat.Bmp : ImageFormat.Png);
                }
            }
        }
    }

    public static IEnumerator SpriteFromFile_Coroutine(string pPath, UnityEngine.UI.Image pImage)
    {
        // Waits one frame before loading. When the file is missing or fails to decode, the Image
        // keeps its current sprite.
        yield return null;
        Texture2D lTexture = TextureFromFile(pPath, FilterMode.Trilinear, TextureWrapMode.Clamp);
        if (lTexture != null)
        {
            pImage.sprite = Sprite.Create(lTexture, new UnityEngine.Rect(0, 0, lTexture.width, lTexture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
