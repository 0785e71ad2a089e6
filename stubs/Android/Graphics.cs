// Stands in for .NET for Android: Android.Graphics (colours and bitmaps, drawn with SkiaSharp).
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>An ARGB colour, as Android packs it in an int.</summary>
    public readonly struct Color(int argb)
    {
        /// <summary>
        /// ParseColor relies on SkiaSharp's hex parsing, so colour names that Android accepts, such
        /// as "red", do not parse here. A bad string also does not throw
        /// Java.Lang.IllegalArgumentException as it does on Android.
        /// </summary>
        public int ToArgb() => argb;
        public static Color White => new(unchecked((int)0xFFFFFFFF));
        public static Color Transparent => new(0);
        public static Color ParseColor(string colorString) => new((int)(uint)SKColor.Parse(colorString));
        public static implicit operator int(Color c) => c.ToArgb();
        public override string ToString() => $"#{(uint)argb:X8}";
    }

    public sealed class Bitmap(SKBitmap bitmap, bool mutable)
    {
        public sealed class CompressFormat(SKEncodedImageFormat format)
        {
            public static CompressFormat Png { get; } = new(SKEncodedImageFormat.Png);
            public static CompressFormat Jpeg { get; } = new(SKEncodedImageFormat.Jpeg);
            internal SKEncodedImageFormat Format => format;
        }

        public int Width => bitmap.Width;
        public int Height => bitmap.Height;
        public int GetPixel(int x, int y) => (int)(uint)bitmap.GetPixel(x, y);
        public void SetPixel(int x, int y, Color color)
        {
            if (!mutable) throw new InvalidOperationException("Bitmap is immutable");
            bitmap.SetPixel(x, y, (SKColor)(uint)color.ToArgb());
        }
        public bool Compress(CompressFormat format, int quality, Stream stream) => bitmap.Encode(stream, format.Format, quality);
    }

    public static class BitmapFactory
    {
        public sealed class Options
        {
            public bool InMutable { get; set; }
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            var bitmap = SKBitmap.Decode(data.AsSpan(offset, length));
            return bitmap == null ? null : new Bitmap(bitmap, opts?.InMutable == true);
        }
    }
}
