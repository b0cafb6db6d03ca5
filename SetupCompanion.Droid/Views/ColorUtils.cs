/*
 * Converts colors between 0–255 RGB and CIELAB using the sRGB transfer curve and fixed conversion
 * matrices, with small nested classes carrying each color's three components. RgbToLab calls
 * Rgb2Xyz, which linearizes each channel through RgbXyz, mixes the channels into values normalized
 * by the reference white and applies XyzLab; RgbToLab then forms L, A and B from them. Lab2Rgb
 * runs the same path backwards through LabXyz, the inverse matrix, XyzRgb and Clamp. The static
 * methods keep no state, and the color classes are mutable and passed by reference.
 */
using System;

namespace SetupCompanion.Droid.Views
{
    /// <summary>
    /// Some color utils
    /// </summary>
    public static class ColorUtils
    {
        /// <summary>
        /// Convert RGB to LAB color space
        /// </summary>
        /// <param name="r">Red</param>
        /// <param name="g">Green</param>
        /// <param name="b">Blue</param>
        /// <returns>The LAB color</returns>
        public static LabColor RgbToLab(Int32 r, Int32 g, Int32 b)
        {
            // Rgb2Xyz returns f(X/Xn), f(Y/Yn), f(Z/Zn) rather than raw XYZ, which is why L, A and
            // B below are plain linear combinations. Example: 255,255,255 gives X=Y=Z=1, so
            // L=116−16=100, A=0 and B=0.
            XyzColor xyz = Rgb2Xyz(r, g, b);
            return new LabColor
            {
                L = (116f * xyz.Y) - 16,
                A = 500f * (xyz.X - xyz.Y),
                B = 200f * (xyz.Y - xyz.Z)
            };
        }

        private static Single RgbXyz(Single r)
        {
            // Scales a 0–255 channel to 0–1 and undoes the sRGB gamma: values up to 0.04045 take
            // the linear segment and the rest take the 2.4 power curve, so 255 maps to exactly 1.
            if ((r = r / 255.0f) <= 0.04045)
            {
                return r / 12.92f;
            }

            return (Single)Math.Pow(((r + 0.055f) / 1.055f), 2.4f);
        }

        private static Single XyzLab(Single t)
        {
            // T3 separates the cube-root branch from the linear branch; LabXyz reverses both
            // branches, using T1 as its split point.
            if (t > LabConstants.T3)
            {
                return (Single)Math.Pow(t, 1 / 3.0f);
            }

            return (t / LabConstants.T2) + LabConstants.T0;
        }

        /// <summary>
        /// Convert RGB to XYZ color space
        /// </summary>
        /// <param name="r">Red</param>
        /// <param name="g">Green</param>
        /// <param name="b">Blue</param>
        /// <returns></returns>
        public static XyzColor Rgb2Xyz(Single r, Single g, Single b)
        {
            r = RgbXyz(r);
            g = RgbXyz(g);
            b = RgbXyz(b);
            // Each matrix row weights the linear channels, and the division by the reference white
            // makes white land at 1 before XyzLab. For white, 0.4124564+0.3575761+0.1804375 equals
            // Xn, giving 1.
            Single x = XyzLab((0.4124564f * r + 0.3575761f * g + 0.1804375f * b)
                            / LabConstants.Xn);

            Single y = XyzLab((0.2126729f * r + 0.7151522f * g + 0.0721750f * b)
                            / LabConstants.Yn);

            Single z = XyzLab((0.0193339f * r + 0.1191920f * g + 0.9503041f * b)
                            / LabConstants.Zn);

            return new XyzColor
            {
                X = x,
                Y = y,
                Z = z
            };
        }

        /// <summary>
        /// Convert LAB to RGB
        /// </summary>
        /// <param name="color">Input color</param>
        /// <returns>Output color</returns>
        public static RgbColor Lab2Rgb(LabColor color)
        {
            return Lab2Rgb(color.L, color.A, color.B);
        }

        /// <summary>
        /// Convert LAB to RGB
        /// </summary>
        /// <param name="l">L</param>
        /// <param name="a">A</param>
        /// <param name="b">B</param>
        /// <returns>Rgb color</returns>
        public static RgbColor Lab2Rgb(Single l, Single a, Single b)
        {
            // Rebuilds the three f-values from L, A and B by inverting the formulas in RgbToLab.
            Single y = (l + 16f) / 116f;
            // A NaN a or b falls back to y so that the matrix step still gets finite input; the
            // matching G or B output is reported as NaN further down.
            Single x = float.IsNaN(a) ? y : y + a / 500f;
            Single z = float.IsNaN(b) ? y : y - b / 200f;
            // Example: L=100, A=0, B=0 gives y=x=z=1, so the scaled values are Xn, 1 and Zn, which
            // the inverse matrix turns back into about 255 on each channel.
            y = LabConstants.Yn * LabXyz(y);
            x = LabConstants.Xn * LabXyz(x);
            z = LabConstants.Zn * LabXyz(z);
            Single rf = XyzRgb(3.2404542f * x - 1.5371385f * y - 0.4985314f * z);
            Single gf = XyzRgb(-0.9692660f * x + 1.8760108f * y + 0.0415560f * z);
            Single bf = XyzRgb(0.0556434f * x - 0.2040259f * y + 1.0572252f * z);
            // Lab values with no RGB equivalent can give XyzRgb results outside 0–255, so each
            // channel is pinned to that range.
            rf = Clamp(rf, 0, 255);
            gf = Clamp(gf, 0, 255);
            bf = Clamp(bf, 0, 255);
            return new RgbColor
            {
                R = rf,
                G = float.IsNaN(a) ? float.NaN : gf,
                B = float.IsNaN(b) ? float.NaN : bf
            };
        }

        private static Single XyzRgb(Single r)
        {
            // Reapplies the sRGB gamma and scales to 0–255. Math.Round's default rounds .5 cases
            // to the even neighbour. The result is not clamped here.
            return (Single)Math.Round(255d * (r <= 0.00304f
                                                ? 12.92f * r
                                                : 1.055f * Math.Pow(r, 1 / 2.4f) - 0.055f));
        }

        private static Single LabXyz(Single t)
        {
            // Inverse of XyzLab: above T1 the value is cubed, and below it the linear segment is
            // undone.
            if (t > LabConstants.T1)
            {
                return t * t * t;
            }

            return LabConstants.T2 * (t - LabConstants.T0);
        }

        /// <summary>
        /// A NaN value fails both comparisons and passes through unchanged.
        /// </summary>
        private static Single Clamp(Single value, Single min, Single max)
        {
            if (value < min)
            {
                return min;
            }

            if (value > max)
            {
                return max;
            }
            return value;
        }

        /// <summary>
        /// LabColor, XyzColor and RgbColor are mutable reference types, so Darken changes the
        /// caller's instance in place.
        /// </summary>
        public class LabColor
        {
            public Single L { get; set; }
            public Single A { get; set; }
            public Single B { get; set; }
        }

        public class XyzColor
        {
            public Single X { get; set; }
            public Single Y { get; set; }
            public Single Z { get; set; }
        }

        public class RgbColor
        {
            public Single R { get; set; }
            public Single G { get; set; }
            public Single B { get; set; }
        }

        public static class LabConstants
        {
            /// <summary>
            /// Kn is the L step that Darken subtracts per unit of amount: an amount of 1 lowers L
            /// by 18, and 0.5 lowers it by 9.
            /// </summary>
            public const Int32 Kn = 18;
            public const Single Xn = 0.95047f;
            public const Single Yn = 1.0f;
            public const Single Zn = 1.08883f;
            public const Single T0 = 0.137931034f;
            public const Single T1 = 0.206896552f;
            public const Single T2 = 0.12841855f;
            public const Single T3 = 0.008856452f;
        }
    }
}
