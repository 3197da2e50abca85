/*
 * Checks ImageProcLib's brightness, colour balance, gamma and saturation adjustments against
 * values worked out by hand. Each test makes an opaque uniform bitmap with CreateBitmap and passes
 * it to one adjustment. AssertColor then compares every pixel's packed ARGB value with the
 * expected colour.
 */
using System.Drawing;
using System.Drawing.Imaging;
using cellCounter;
using Xunit;

namespace tests
{
    /// <summary>
    /// Runs each adjustment of the Enhance Image window on a small bitmap of one colour, as
    /// ApplyFilter does, and checks every pixel. Expected values are rounded and clamped to 0..255.
    /// </summary>
    public class ImageProcLibTests
    {
        /// <summary>
        /// xUnit builds a new test class instance for each test case, so no state carries from one
        /// case to the next.
        /// </summary>
        private readonly ImageProcLib _imageLib = new ImageProcLib();

        /// <summary>
        /// Each channel shifts by delta / range * 255; delta 40 over range 100 adds 102, taking
        /// blue 200 to 302, clamped to 255.
        /// </summary>
        [Theory]
        [InlineData(0, 100, 100, 150, 200)]
        [InlineData(20, 100, 151, 201, 251)]
        [InlineData(40, 200, 151, 201, 251)]
        [InlineData(-20, 100, 49, 99, 149)]
        [InlineData(40, 100, 202, 252, 255)]
        [InlineData(-60, 100, 0, 0, 47)]
        public void BrightnessShiftsEveryChannelByItsShareOfFullScale(int delta, int range, int red, int green, int blue)
        {
            using (Bitmap bitmap = CreateBitmap(100, 150, 200))
            {
                // Changed in place: ApplyFilter disposes only the last result.
                Assert.Same(bitmap, _imageLib.AdjustBrightness(bitmap, delta, range));
                AssertColor(bitmap, red, green, blue);
            }
        }

        /// <summary>
        /// In the last case red 100 - 100 = 0 and blue 200 + 100 = 300, clamped to 255.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 0, 100, 150, 200)]
        [InlineData(10, -20, 30, 110, 130, 230)]
        [InlineData(-100, 100, 100, 0, 250, 255)]
        public void ColorBalanceAddsEachDeltaToItsChannel(int redDelta, int greenDelta, int blueDelta, int red, int green, int blue)
        {
            using (Bitmap bitmap = CreateBitmap(100, 150, 200))
            {
                Assert.Same(bitmap, _imageLib.CtrlColorBalance(bitmap, redDelta, greenDelta, blueDelta));
                AssertColor(bitmap, red, green, blue);
            }
        }

        /// <summary>
        /// The middle value fits 255 * (64 / 255)^(1 / gamma): gamma 2 gives 127.75, rounded to
        /// 128, and gamma 0.5 gives 16.06, rounded to 16.
        /// </summary>
        [Theory]
        [InlineData(1f, 64)]
        [InlineData(2f, 128)]
        [InlineData(0.5f, 16)]
        public void GammaBendsMidTonesAndKeepsBlackAndWhite(float gamma, int middle)
        {
            using (Bitmap bitmap = CreateBitmap(0, 64, 255))
            {
                Assert.Same(bitmap, _imageLib.AdjustGamma(bitmap, gamma));
                AssertColor(bitmap, 0, middle, 255);
            }
        }

        /// <summary>
        /// Each channel becomes c + (c - gray) * saturation; at 0.5, red 200 gives 200 + 75.8 * 0.5
        /// = 237.9, rounded to 238, while -1 puts every channel on the gray.
        /// </summary>
        [Theory]
        [InlineData(0f, 200, 100, 50)]
        [InlineData(-1f, 124, 124, 124)]
        [InlineData(-0.5f, 162, 112, 87)]
        [InlineData(0.5f, 238, 88, 13)]
        [InlineData(1f, 255, 76, 0)]
        public void SaturationMovesChannelsAwayFromGray(float saturation, int red, int green, int blue)
        {
            // Gray of (200, 100, 50) is 0.299 * 200 + 0.587 * 100 + 0.114 * 50 = 124.2.
            using (Bitmap bitmap = CreateBitmap(200, 100, 50))
            {
                _imageLib.AdjustSaturation(bitmap, saturation);
                AssertColor(bitmap, red, green, blue);
            }
        }

        private static Bitmap CreateBitmap(int red, int green, int blue)
        {
            // The three-argument Color.FromArgb sets alpha to 255.
            Bitmap bitmap = new Bitmap(3, 2, PixelFormat.Format32bppArgb);
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    bitmap.SetPixel(x, y, Color.FromArgb(red, green, blue));
            return bitmap;
        }

        /// <summary>
        /// ToArgb includes alpha, so an adjustment must leave every pixel fully opaque to pass.
        /// </summary>
        private static void AssertColor(Bitmap bitmap, int red, int green, int blue)
        {
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    Assert.Equal(Color.FromArgb(red, green, blue).ToArgb(), bitmap.GetPixel(x, y).ToArgb());
        }
    }
}
