/*
 * Shared colours for the Android views, plus two colour helpers: one parses "r,g,b" text into an
 * opaque colour and one scales a packed colour's alpha. The colour properties are static and
 * settable, so a change is seen by every later reader.
 */
using System;
using Android.Graphics;
using Android.Util;
using Xamarin.Essentials;

namespace Torlelia.Dorlavan.Droid
{
    public static class StyleHelper
    {
        public static System.Drawing.Color TryParseDorlavanColor(string color)
        {
            return TryParseDorlavanColor(color, AccentColor);
        }

        public static System.Drawing.Color TryParseDorlavanColor(string color, int defaultValue)
        {
            // Null or empty text, a part count other than three, or any part that fails to parse
            // or lies outside 0 to 255 all give White.
            if (string.IsNullOrEmpty(color))
            {
                return System.Drawing.Color.White;
            }

            string[] rgb = color.Split(',');

            if (rgb.Length != 3)
            {
                return System.Drawing.Color.White;
            }

            try
            {
                // int.Parse allows spaces around each part, so "120, 128, 170" works; FromArgb
                // throws above 255, and the catch handles that.
                return System.Drawing.Color.FromArgb(int.Parse(rgb[0]), int.Parse(rgb[1]), int.Parse(rgb[2]));
            }
            catch (Exception ex)
            {
            }

            return System.Drawing.Color.White;
        }

        public static Color PrimaryDroidColor { get; set; } = Color.ParseColor("#7880AA");

        /// <summary>
        /// This initializer reads PrimaryDroidColor, which is declared above it, so static field
        /// order matters here.
        /// </summary>
        public static int PrimaryColor { get; set; } = PrimaryDroidColor.ToArgb();

        public static int AccentColor { get; set; } = Color.ParseColor("#D0B01E").ToArgb();

        public static Color TextDroidColorLight { get; set; } = Color.White;

        public static Color TextDroidColorDark { get; set; } = Color.ParseColor("#4A4A4A");

        public static Color LightGreyTextDroidColorDark { get; set; } = Color.ParseColor("#C7C7CD");

        public static Color SuperLightGreyTextDroidColorDark { get; set; } = Color.ParseColor("#E3E3EA");

        public static Color AdjustAlpha(int color, float factor)
        {
            // Only alpha is scaled and rounded: alpha 255 with factor 0.5 gives 127.5, which
            // rounds to 128.
            var alpha = (int)Math.Round(Color.GetAlphaComponent(color) * factor);
            var red = Color.GetRedComponent(color);
            var green = Color.GetGreenComponent(color);
            var blue = Color.GetBlueComponent(color);
            return Color.Argb(alpha, red, green, blue);
        }
    }
}
