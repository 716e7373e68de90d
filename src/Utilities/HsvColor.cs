/*
 * Converts colours between RGB and HSV, with the hue in degrees.
 */
using System;
using System.Drawing;

namespace Utilities
{
    /// <summary>
    /// HSV colour: H 0..360, S and V 0..1.
    /// </summary>
    public class HsvColor
    {
        public float H { get; private set; }
        public float S { get; set; }
        public float V { get; set; }

        public HsvColor(float h, float s, float v)
        {
            this.H = h;
            this.S = s;
            this.V = v;
        }
        public static HsvColor FromRgb(Color rgb)
        {
            float r = rgb.R / 255f, g = rgb.G / 255f, b = rgb.B / 255f;
            float max = Math.Max(r, Math.Max(g, b));
            float d = max - Math.Min(r, Math.Min(g, b));
            // Picks the hue sector from whichever channel is largest. For (255,0,128): r 1, g 0, b
            // 0.502, max 1, d 1, so h = (0 - 0.502) / 1 = -0.502, which becomes -30.1° after ×60
            // and 329.9° once 360 is added below. A grey has d 0, so it gets hue 0 and saturation
            // 0.
            float h = d == 0 ? 0 : max == r ? (g - b) / d : max == g ? (b - r) / d + 2 : (r - g) / d + 4;
            h *= 60;
            return new HsvColor(h < 0 ? h + 360 : h, max == 0 ? 0 : d / max, max);
        }
        public static Color ToRgb(HsvColor hsv)
        {
            // The % 6 turns H 360 back into sector 0, and i chooses which of c, p, q and t goes to
            // each channel. For H 30, S 1, V 1: h 0.5, i 0, f 0.5, c 255, p 0, t 128, giving
            // (255,128,0).
            float h = hsv.H / 60 % 6;
            int i = (int)h;
            float f = h - i, v = hsv.V * 255;
            int p = (int)Math.Round(v * (1 - hsv.S));
            int q = (int)Math.Round(v * (1 - hsv.S * f));
            int t = (int)Math.Round(v * (1 - hsv.S * (1 - f)));
            int c = (int)Math.Round(v);
            switch (i) {
                case 0: return Color.FromArgb(c, t, p);
                case 1: return Color.FromArgb(q, c, p);
                case 2: return Color.FromArgb(p, c, t);
                case 3: return Color.FromArgb(p, q, c);
                case 4: return Color.FromArgb(t, p, c);
                default: return Color.FromArgb(c, p, q);
            }
        }
    }
}
