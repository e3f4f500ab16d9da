using UnityEngine;

namespace PELVIREX
{
    /// <summary>
    /// Colour arithmetic of the colour picker and the colouring game. The "HSV" triple is hue
    /// (0 to 6, one unit per sextant: 0 red, 2 green, 4 blue), saturation (0 to 1) and brightness
    /// (lightness, 0 black, 0.5 the pure colour, 1 white).
    /// </summary>
    public static class ColorCalc
    {
        public static Vector3 GetHSV(Color color)
        {
            float r = color.r, g = color.g, b = color.b;
            float max = Mathf.Max(r, Mathf.Max(g, b));
            float min = Mathf.Min(r, Mathf.Min(g, b));
            float delta = max - min;
            float l = (max + min) / 2f;

            float h = 0;
            if (delta > 0)
            {
                if (max == r)
                    h = (g - b) / delta;
                else if (max == g)
                    h = (b - r) / delta + 2f;
                else
                    h = (r - g) / delta + 4f;
                if (h < 0)
                    h += 6f;
            }

            float s = 0;
            if (delta > 0)
                s = delta / (1f - Mathf.Abs(2f * l - 1f));

            return new Vector3(h, Mathf.Clamp01(s), l);
        }

        /// <summary>
        /// The same hue and saturation with the given brightness (0 to 1).
        /// </summary>
        public static Color GetColorWithNewBrightness(Color color, float brightness)
        {
            Vector3 hsv = GetHSV(color);
            Color result = FromHSV(hsv.x, hsv.y, Mathf.Clamp01(brightness));
            result.a = color.a;
            return result;
        }

        /// <summary>
        /// 0-255 to 0-1.
        /// </summary>
        public static float ToNorm(int value)
        {
            return Mathf.Clamp01(value / 255f);
        }

        /// <summary>
        /// 0-1 to 0-255.
        /// </summary>
        public static int ToDec(float value)
        {
            return Mathf.Clamp(Mathf.RoundToInt(value * 255f), 0, 255);
        }

        private static Color FromHSV(float h, float s, float l)
        {
            float c = (1f - Mathf.Abs(2f * l - 1f)) * s;
            float x = c * (1f - Mathf.Abs(h % 2f - 1f));
            float m = l - c / 2f;
            float r = 0, g = 0, b = 0;
            if (h < 1) { r = c; g = x; }
            else if (h < 2) { r = x; g = c; }
            else if (h < 3) { g = c; b = x; }
            else if (h < 4) { g = x; b = c; }
            else if (h < 5) { r = x; b = c; }
            else { r = c; b = x; }
            return new Color(r + m, g + m, b + m, 1f);
        }
    }
}
