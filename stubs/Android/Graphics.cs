// Stand-in for Android.Graphics: colours, bitmaps and drawing objects as plain data; nothing is drawn.
using System;
using System.Globalization;
using System.IO;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb) => this.argb = argb;

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color DodgerBlue => new Color(unchecked((int)0xFF1E90FF));
        public static Color Transparent => new Color(0);

        public int ToArgb() => argb;

        /// <summary>
        /// Unlike Android, this stub accepts no colour names such as "red" and takes hex digits
        /// with or without the '#'; any length other than six is read as full ARGB.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            var hex = colorString.TrimStart('#');
            var value = uint.Parse(hex, NumberStyles.HexNumber);
            return new Color(unchecked((int)(hex.Length == 6 ? 0xFF000000 | value : value)));
        }

        public static Color Argb(int alpha, int red, int green, int blue) => new Color((alpha << 24) | (red << 16) | (green << 8) | blue);

        public static int GetAlphaComponent(int color) => (color >> 24) & 0xFF;
        public static int GetRedComponent(int color) => (color >> 16) & 0xFF;
        public static int GetGreenComponent(int color) => (color >> 8) & 0xFF;
        public static int GetBlueComponent(int color) => color & 0xFF;

        public static implicit operator int(Color color) => color.argb;

        public override string ToString() => $"#{argb:X8}";
    }

    public class Bitmap : IDisposable
    {
        internal Bitmap(int width, int height, string source = null) => (Width, Height, Source) = (width, height, source);

        public int Width { get; }
        public int Height { get; }
        /// <summary>The file this bitmap was read from, if any.</summary>
        public string Source { get; }
        public bool IsRecycled { get; private set; }

        /// <summary>
        /// The config is ignored and no pixel memory is allocated.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        /// <summary>
        /// This only sets the flag; Android also frees the pixel memory here.
        /// </summary>
        public void Recycle() => IsRecycled = true;

        public void Dispose() { }

        public class Config
        {
            public static readonly Config Argb8888 = new Config();
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Reads an image file; the pixels are not decoded, the size is a placeholder's.</summary>
        public static Bitmap DecodeFile(string pathName) => File.Exists(pathName) ? new Bitmap(100, 100, pathName) : null;

        /// <summary>Reads an image from bytes; the pixels are not decoded, the source tells the byte count.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => length > 0 ? new Bitmap(100, 100, length + " bytes") : null;
    }

    public class Typeface
    {
        public static readonly Typeface Default = new Typeface();
    }

    public class Rect
    {
        public Rect(int left, int top, int right, int bottom) => (Left, Top, Right, Bottom) = (left, top, right, bottom);

        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }

    public class RectF
    {
        public RectF(float left, float top, float right, float bottom) => (Left, Top, Right, Bottom) = (left, top, right, bottom);

        public RectF(Rect rect) : this(rect.Left, rect.Top, rect.Right, rect.Bottom) { }

        public float Left { get; }
        public float Top { get; }
        public float Right { get; }
        public float Bottom { get; }
    }

    public class Path
    {
        public enum Direction { Cw, Ccw }

        public void Reset() { }

        public void AddRoundRect(RectF rect, float rx, float ry, Direction dir) { }
    }

    public class PorterDuff
    {
        public enum Mode { SrcIn, SrcOver, Clear }
    }

    public class Xfermode { }

    public class PorterDuffXfermode : Xfermode
    {
        public PorterDuffXfermode(PorterDuff.Mode mode) => Mode = mode;

        public PorterDuff.Mode Mode { get; }
    }

    public class Paint
    {
        public bool AntiAlias { get; set; }
        public Color Color { get; set; }
        public Xfermode Xfermode { get; private set; }

        public Xfermode SetXfermode(Xfermode xfermode) => Xfermode = xfermode;
    }

    public class Canvas
    {
        public Canvas(Bitmap bitmap) { }

        public void DrawARGB(int a, int r, int g, int b) { }
        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { }
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }
        /// <summary>
        /// This always returns true, while Android returns whether the clip left after the call is
        /// non-empty.
        /// </summary>
        public bool ClipPath(Path path) => true;
    }
}
