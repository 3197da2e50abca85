using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace cellCounter
{
    /// <summary>
    /// The adjustments of the Enhance Image window. Each one changes the given bitmap in place
    /// and returns that same bitmap, so the caller's chain of assignments never leaves an
    /// undisposed copy behind. Channel values are clamped to 0..255; alpha is kept.
    /// </summary>
    public class ImageProcLib
    {
        #region Public API

        /// <summary>
        /// Gamma correction: each channel becomes 255 * (value / 255) ^ (1 / gamma), so gamma 1
        /// changes nothing, a larger gamma lightens the mid tones and a smaller one darkens them.
        /// </summary>
        public Image AdjustGamma(Image image, float gamma)
        {
            byte[] table = CreateTable(value => 255.0 * Math.Pow(value / 255.0, 1.0 / gamma));
            return ApplyTables(image, table, table, table);
        }

        /// <summary>
        /// Moves each pixel away from its gray (luminance) by the factor 1 + saturation: 0 changes
        /// nothing, -1 gives gray, a positive value makes the colours stronger.
        /// </summary>
        public void AdjustSaturation(Image image, float saturation)
        {
            ChangePixels(image, pixels =>
            {
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    double gray = 0.114 * pixels[i] + 0.587 * pixels[i + 1] + 0.299 * pixels[i + 2];
                    for (int channel = i; channel < i + 3; channel++)
                        pixels[channel] = Clamp(gray + (pixels[channel] - gray) * (1 + saturation));
                }
            });
        }

        /// <summary>
        /// Adds each delta to its channel.
        /// </summary>
        public Image CtrlColorBalance(Image image, int red, int green, int blue)
        {
            return ApplyTables(image, CreateTable(value => value + red),
                CreateTable(value => value + green), CreateTable(value => value + blue));
        }

        /// <summary>
        /// Shifts every channel by delta / range of the full scale: with range 100 a delta of 100
        /// adds 255.
        /// </summary>
        public Image AdjustBrightness(Image image, int delta, int range)
        {
            double shift = 255.0 * delta / range;
            byte[] table = CreateTable(value => value + shift);
            return ApplyTables(image, table, table, table);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A lookup table of the function over 0..255, clamped.
        /// </summary>
        private static byte[] CreateTable(Func<int, double> function)
        {
            byte[] table = new byte[256];
            for (int value = 0; value < 256; value++)
                table[value] = Clamp(function(value));
            return table;
        }

        private static byte Clamp(double value)
        {
            return (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
        }

        private static Image ApplyTables(Image image, byte[] red, byte[] green, byte[] blue)
        {
            ChangePixels(image, pixels =>
            {
                for (int i = 0; i < pixels.Length; i += 4)
                {
                    pixels[i] = blue[pixels[i]];
                    pixels[i + 1] = green[pixels[i + 1]];
                    pixels[i + 2] = red[pixels[i + 2]];
                }
            });
            return image;
        }

        /// <summary>
        /// Hands the bitmap's pixels to change as 32bpp ARGB bytes (blue, green, red, alpha) and
        /// writes them back. A 32bpp row has no padding, so the bytes are whole pixels.
        /// </summary>
        private static void ChangePixels(Image image, Action<byte[]> change)
        {
            Bitmap bitmap = (Bitmap)image;
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                byte[] pixels = new byte[data.Stride * data.Height];
                Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                change(pixels);
                Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        #endregion
    }
}
