/* Stand-in for Mono.Android's Android.Graphics (the host, not rebuilt): Color as ARGB bytes,
 * Paint, a Canvas that records what it is asked to draw, Rect/RectF, Bitmap (size, and pixels when
 * made here), BitmapFactory (PNG/JPEG/GIF sizes), ColorFilter, PorterDuff. Nothing is rasterised:
 * drawing is kept as a list of operations. */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        public Color(int argb)
        {
            A = (byte)((argb >> 24) & 0xFF);
            R = (byte)((argb >> 16) & 0xFF);
            G = (byte)((argb >> 8) & 0xFF);
            B = (byte)(argb & 0xFF);
        }

        public Color(byte r, byte g, byte b)
            : this(r, g, b, (byte)255)
        {
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public Color(int r, int g, int b)
            : this((byte)r, (byte)g, (byte)b, (byte)255)
        {
        }

        public Color(int r, int g, int b, int a)
            : this((byte)r, (byte)g, (byte)b, (byte)a)
        {
        }

        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color Black => new Color(unchecked((int)0xFF000000));

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static Color Transparent => new Color(0);

        public static Color Red => new Color(unchecked((int)0xFFFF0000));

        public static Color Green => new Color(unchecked((int)0xFF008000));

        public static Color Blue => new Color(unchecked((int)0xFF0000FF));

        public static Color DimGray => new Color(unchecked((int)0xFF696969));

        public static Color Argb(int alpha, int red, int green, int blue)
        {
            return new Color(red, green, blue, alpha);
        }

        public static Color Rgb(int red, int green, int blue)
        {
            return new Color(red, green, blue, 255);
        }

        /// <summary>Accepts #RRGGBB and #AARRGGBB.</summary>
        public static Color Parse(string colorString)
        {
            if (string.IsNullOrEmpty(colorString) || colorString[0] != '#'
                || (colorString.Length != 7 && colorString.Length != 9))
            {
                throw new ArgumentException("Unknown color: " + colorString);
            }

            var value = uint.Parse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (colorString.Length == 7)
            {
                value |= 0xFF000000;
            }

            return new Color(unchecked((int)value));
        }

        public int ToArgb()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public static implicit operator int(Color color)
        {
            return color.ToArgb();
        }

        public bool Equals(Color other) => ToArgb() == other.ToArgb();

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => ToArgb();

        public static bool operator ==(Color left, Color right) => left.Equals(right);

        public static bool operator !=(Color left, Color right) => !left.Equals(right);

        public override string ToString()
        {
            return $"#{A:X2}{R:X2}{G:X2}{B:X2}";
        }
    }

    public enum Format
    {
        Unknown = 0,
        Opaque = -1,
        Transparent = -2,
        Translucent = -3
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        FilterBitmap = 2,
        Dither = 4
    }

    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
            Flags = flags;
        }

        public PaintFlags Flags { get; set; }

        public Color Color { get; set; } = Color.Black;

        /// <summary>The alpha byte of Color.</summary>
        public int Alpha
        {
            get => Color.A;
            set
            {
                var c = Color;
                c.A = (byte)Math.Max(0, Math.Min(255, value));
                Color = c;
            }
        }

        public float StrokeWidth { get; set; }

        public Style PaintStyle { get; private set; } = Style.Fill;

        public Cap StrokeCap { get; set; } = Cap.Butt;

        public bool AntiAlias
        {
            get => (Flags & PaintFlags.AntiAlias) != 0;
            set => Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias;
        }

        public ColorFilter ColorFilter { get; private set; }

        public ColorFilter SetColorFilter(ColorFilter filter)
        {
            ColorFilter = filter;
            return filter;
        }

        public void SetStyle(Style style)
        {
            PaintStyle = style;
        }

        public sealed class Style
        {
            public static readonly Style Fill = new Style("FILL");
            public static readonly Style Stroke = new Style("STROKE");

            private readonly string _name;

            private Style(string name)
            {
                _name = name;
            }

            public override string ToString() => _name;
        }

        public sealed class Cap
        {
            public static readonly Cap Butt = new Cap("BUTT");
            public static readonly Cap Round = new Cap("ROUND");

            private readonly string _name;

            private Cap(string name)
            {
                _name = name;
            }

            public override string ToString() => _name;
        }
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public static class PorterDuff
    {
        public enum Mode
        {
            Clear,
            Src,
            Dst,
            SrcOver,
            DstOver,
            SrcIn,
            DstIn,
            SrcOut,
            DstOut,
            SrcAtop,
            DstAtop,
            Xor,
            Multiply,
            Screen
        }
    }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
            FilterColor = color;
            Mode = mode;
        }

        public Color FilterColor { get; }

        public PorterDuff.Mode Mode { get; }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Set(left, top, right, bottom);
        }

        public Rect(Rect other)
            : this(other.Left, other.Top, other.Right, other.Bottom)
        {
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;

        /// <summary>
        /// Integer division rounds toward zero, while Android's Rect shifts right, which rounds
        /// down. For Left -3 and Right 0 this gives -1 where Android gives -2, and the same holds
        /// for CenterY.
        /// </summary>
        public int CenterX() => (Left + Right) / 2;

        public int CenterY() => (Top + Bottom) / 2;

        public bool IsEmpty => Left >= Right || Top >= Bottom;

        public override string ToString() => $"Rect({Left}, {Top} - {Right}, {Bottom})";
    }

    public class RectF : Java.Lang.Object
    {
        public RectF()
        {
        }

        public RectF(float left, float top, float right, float bottom)
        {
            Set(left, top, right, bottom);
        }

        public RectF(Rect rect)
            : this(rect.Left, rect.Top, rect.Right, rect.Bottom)
        {
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }

        public void Set(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Width() => Right - Left;

        public float Height() => Bottom - Top;

        public float CenterX() => (Left + Right) / 2f;

        public float CenterY() => (Top + Bottom) / 2f;

        public override string ToString() => $"RectF({Left}, {Top}, {Right}, {Bottom})";
    }

    public class Bitmap : Java.Lang.Object
    {
        private Bitmap(int width, int height, int[] pixels)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
        }

        public int Width { get; }

        public int Height { get; }

        public int ByteCount => Width * Height * 4;

        /// <summary>Stand-in only: ARGB pixels of a bitmap made here (null for a decoded one).</summary>
        public int[] Pixels { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }

            return new Bitmap(width, height, new int[width * height]);
        }

        internal static Bitmap FromEncoded(int width, int height)
        {
            return new Bitmap(width, height, null);
        }

        public sealed class Config
        {
            public static readonly Config Argb8888 = new Config("ARGB_8888");

            private readonly string _name;

            private Config(string name)
            {
                _name = name;
            }

            public override string ToString() => _name;
        }
    }

    /// <summary>Reads the size of PNG, GIF and JPEG data; anything else decodes to null.</summary>
    public static class BitmapFactory
    {
        /// <summary>
        /// Only a size is read from PNG, GIF or JPEG headers, and no pixels are decoded. WebP or
        /// BMP data, which the real factory decodes, gives null here. An offset and length running
        /// past the array make Array.Copy throw an ArgumentException, where the real factory throws
        /// an index-out-of-bounds error.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null || length <= 0)
            {
                return null;
            }

            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            return ReadSize(bytes, out var width, out var height) ? Bitmap.FromEncoded(width, height) : null;
        }

        private static bool ReadSize(byte[] b, out int width, out int height)
        {
            width = height = 0;
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 0x50 && b[2] == 0x4E && b[3] == 0x47)
            {
                width = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                height = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                return width > 0 && height > 0;
            }

            if (b.Length >= 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
            {
                width = b[6] | (b[7] << 8);
                height = b[8] | (b[9] << 8);
                return width > 0 && height > 0;
            }

            if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                var i = 2;
                while (i + 9 < b.Length)
                {
                    if (b[i] != 0xFF)
                    {
                        i++;
                        continue;
                    }

                    var marker = b[i + 1];
                    var segmentLength = (b[i + 2] << 8) | b[i + 3];
                    var isStartOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (isStartOfFrame)
                    {
                        height = (b[i + 5] << 8) | b[i + 6];
                        width = (b[i + 7] << 8) | b[i + 8];
                        return width > 0 && height > 0;
                    }

                    i += 2 + segmentLength;
                }
            }

            return false;
        }
    }

    /// <summary>Keeps every drawing call as text in Operations; a canvas on a made bitmap also fills circles' centres.</summary>
    public class Canvas : Java.Lang.Object
    {
        public Canvas()
        {
        }

        public Canvas(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        public List<string> Operations { get; } = new List<string>();

        public int Width => Bitmap?.Width ?? 0;

        public int Height => Bitmap?.Height ?? 0;

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            Operations.Add(FormattableString.Invariant($"line {startX},{startY} {stopX},{stopY} {paint?.Color}"));
        }

        /// <summary>
        /// Drawing here only appends text to Operations. No pixel of a target bitmap is written,
        /// even on a bitmap from CreateBitmap.
        /// </summary>
        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
            Operations.Add(FormattableString.Invariant($"circle {cx},{cy} r{radius} {paint?.Color}"));
        }

        public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint)
        {
            Operations.Add(FormattableString.Invariant($"arc {oval} {startAngle}+{sweepAngle} {paint?.Color}"));
        }

        public void DrawRect(RectF rect, Paint paint)
        {
            Operations.Add(FormattableString.Invariant($"rect {rect} {paint?.Color}"));
        }

        public void DrawRect(Rect rect, Paint paint)
        {
            Operations.Add(FormattableString.Invariant($"rect {rect} {paint?.Color}"));
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            Operations.Add(FormattableString.Invariant($"bitmap {bitmap?.Width}x{bitmap?.Height} {left},{top}"));
        }

        /// <summary>
        /// The value returned is the number of recorded operations, not the save depth that the
        /// real Canvas returns. For example, after two lines and one earlier save, this returns 4
        /// where Android would return 2.
        /// </summary>
        public int Save()
        {
            Operations.Add("save");
            return Operations.Count;
        }
    }
}
