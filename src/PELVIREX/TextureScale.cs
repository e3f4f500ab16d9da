/*
 * Resamples a texture to a new size. It reads all the pixels and fills a new array by sampling the
 * old one for each target pixel, either the nearest pixel or a bilinear mix of four. It then
 * reinitialises the texture at the new size and writes the array back.
 */
using UnityEngine;

namespace PELVIREX
{
    /// <summary>
    /// Rescales a texture in place: Point takes the nearest pixel, the other modes interpolate
    /// bilinearly.
    /// </summary>
    public static class TextureScale
    {
        public static void Scale(Texture2D texture, int width, int height, FilterMode mode)
        {
            // A size below 1 becomes 1.
            width = Mathf.Max(1, width);
            height = Mathf.Max(1, height);
            int ow = texture.width, oh = texture.height;
            Color32[] source = texture.GetPixels32();
            Color32[] result = new Color32[width * height];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    if (mode == FilterMode.Point)
                    {
                        // Point example: scaling 4 pixels wide down to 2 gives target x 1 the
                        // source x 1·4/2 = 2.
                        int sx = Mathf.Min(ow - 1, x * ow / width);
                        int sy = Mathf.Min(oh - 1, y * oh / height);
                        result[y * width + x] = source[sy * ow + sx];
                    }
                    else
                    {
                        // Pixel centres are matched, so the picture does not shift.
                        float fx = Mathf.Clamp((x + 0.5f) * ow / width - 0.5f, 0, ow - 1);
                        float fy = Mathf.Clamp((y + 0.5f) * oh / height - 0.5f, 0, oh - 1);
                        // Scaling 2 up to 4, target x 1 maps to 1.5·2/4 - 0.5 = 0.25, a quarter of
                        // the way from pixel 0 to pixel 1; x 0 gives -0.25, clamped to 0.
                        int x0 = (int)fx, y0 = (int)fy;
                        int x1 = Mathf.Min(ow - 1, x0 + 1), y1 = Mathf.Min(oh - 1, y0 + 1);
                        float tx = fx - x0, ty = fy - y0;
                        result[y * width + x] = Color32.Lerp(
                            Color32.Lerp(source[y0 * ow + x0], source[y0 * ow + x1], tx),
                            Color32.Lerp(source[y1 * ow + x0], source[y1 * ow + x1], tx), ty);
                    }
                }
            }

            // The source was read before Reinitialize, which discards the old pixels.
            texture.Reinitialize(width, height);
            texture.SetPixels32(result);
            texture.Apply();
        }
    }
}
