using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using FileInfo = StkLoader.FileInfo;
using StkLoader;
using Xunit;

namespace tests
{
    /// <summary>
    /// TiffPropertyLoader (StkLoader stand-in) on small TIFF, STK and PNG temp files. StkLoader.Open
    /// needs WPF, which Mono lacks: it is checked by reading.
    /// </summary>
    public class StkLoaderTests
    {
        #region Tests

        [Theory]
        [InlineData(2, null, 1, 2, 1)]
        [InlineData(6, "ImageJ=1.53t\nimages=6\nchannels=2\nslices=3\nhyperstack=true\n", 2, 3, 1)]
        [InlineData(4, "ImageJ=1.53t\nimages=4\nslices=2\nframes=2\n", 1, 2, 2)]
        public void TiffPagesAreFramesShapedByImageJDescription(int pages, string description,
                                                                 int channels, int slices, int frames)
        {
            Check(WriteTiff(pages, description, 0), bounds =>
            {
                FileInfo first = bounds[0];
                Assert.Equal(new[] { pages, pages, channels, slices, frames },
                             new[] { bounds.Length, first.nImages, first.nChannels, first.nSlices, first.nTimePoints });
            });
        }

        [Fact]
        public void StkIsOneEntryCountingItsPlanesAsSlices()
        {
            Check(WriteTiff(1, null, 3), bounds =>
            {
                FileInfo info = Assert.Single(bounds);
                Assert.Equal(3, info.nImages);
                Assert.Equal(new[] { 1, 3, 1 }, new[] { info.nChannels, info.nSlices, info.nTimePoints });
                Assert.Equal(new[] { 2, 2, 16 }, new[] { info.width, info.height, info.bitsPerSample });
                Assert.Equal(8 + 2 + 12 * 9 + 4 + 3 * 24, info.offset);    // header, directory, UIC2 data
                Assert.False(info.bigEndian);
            });
        }

        [Fact]
        public void PngOrMissingFileHasNoBounds()
        {
            string path = Path.GetTempFileName();
            using (Bitmap bitmap = new Bitmap(2, 2))
                bitmap.Save(path, ImageFormat.Png);

            Check(path, bounds => Assert.Null(bounds));
            Assert.Null(new TiffPropertyLoader(path).GetDimensionBounds());    // now deleted
        }

        #endregion

        #region Helpers

        /// <summary>Runs GetDimensionBounds on the file, hands the result to check, deletes the file.</summary>
        private static void Check(string path, Action<FileInfo[]> check)
        {
            try
            {
                check(new TiffPropertyLoader(path).GetDimensionBounds());
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Writes a little-endian gray TIFF of 2x2 pixels to a temp file: 8-bit pages, the first
        /// holding the description; or, with stkPlanes > 0, one STK page whose UIC2 tag counts
        /// stkPlanes 16-bit planes stored one after another behind the UIC2 data.
        /// </summary>
        private static string WriteTiff(int pages, string description, int stkPlanes)
        {
            string path = Path.GetTempFileName();
            int bytes = (stkPlanes > 0) ? 2 : 1;
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(new byte[] { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0 });
                for (int page = 0; page < pages; page++)
                {
                    byte[] text = Encoding.ASCII.GetBytes((page == 0 && description != null) ? description + "\0" : "");
                    int entries = 8 + (text.Length > 0 ? 1 : 0) + (stkPlanes > 0 ? 1 : 0);
                    long textAt = writer.BaseStream.Position + 2 + 12 * entries + 4;
                    long uic2At = textAt + text.Length + text.Length % 2;
                    long pixels = uic2At + 24 * stkPlanes;
                    int size = 4 * bytes * Math.Max(stkPlanes, 1);

                    writer.Write((ushort)entries);
                    Entry(writer, 256, 3, 1, 2);                // width
                    Entry(writer, 257, 3, 1, 2);                // height
                    Entry(writer, 258, 3, 1, 8 * bytes);        // bits per sample
                    Entry(writer, 259, 3, 1, 1);                // no compression
                    Entry(writer, 262, 3, 1, 1);                // black is zero
                    if (text.Length > 0)
                        Entry(writer, 270, 2, text.Length, textAt);
                    Entry(writer, 273, 4, 1, pixels);           // strip offset
                    Entry(writer, 278, 3, 1, 2);                // rows per strip
                    Entry(writer, 279, 4, 1, 4 * bytes);        // strip byte count (first plane)
                    if (stkPlanes > 0)
                        Entry(writer, 33629, 5, stkPlanes, uic2At);
                    writer.Write((int)((page < pages - 1) ? pixels + size : 0));

                    writer.Write(text);
                    writer.Write(new byte[text.Length % 2 + 24 * stkPlanes + size]);
                }
            }
            return path;
        }

        private static void Entry(BinaryWriter writer, ushort tag, ushort type, int count, long value)
        {
            writer.Write(tag);
            writer.Write(type);
            writer.Write(count);
            writer.Write((int)value);
        }

        #endregion
    }
}
