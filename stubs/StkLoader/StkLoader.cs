// Stand-in for the outside StkLoader TIFF/STK reader assembly, written for this project.

using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace StkLoader
{
    /// <summary>
    /// Reads the planes of a MetaMorph STK file: uncompressed 8- or 16-bit gray images lying
    /// one after another from the first strip's offset.
    /// </summary>
    public class StkLoader
    {
        #region Attributes

        private readonly FileInfo _info;

        #endregion

        #region Constructors

        public StkLoader(FileInfo info)
        {
            _info = info;
        }

        #endregion

        #region Public API

        /// <summary>
        /// One frozen gray BitmapSource per plane (nImages of them), read from the file at url.
        /// </summary>
        public BitmapSource[] Open()
        {
            if (_info.bitsPerSample != 8 && _info.bitsPerSample != 16)
                throw new NotSupportedException("Only 8- and 16-bit gray STK planes are supported.");

            int bytesPerPixel = _info.bitsPerSample / 8;
            int stride = _info.width * bytesPerPixel;
            int planeSize = stride * _info.height;
            PixelFormat format = (bytesPerPixel == 1) ? PixelFormats.Gray8 : PixelFormats.Gray16;

            BitmapSource[] planes = new BitmapSource[_info.nImages];
            using (BinaryReader reader = new BinaryReader(File.OpenRead(_info.url)))
            {
                reader.BaseStream.Seek(_info.offset, SeekOrigin.Begin);
                for (int i = 0; i < planes.Length; i++)
                {
                    byte[] pixels = reader.ReadBytes(planeSize);
                    if (pixels.Length < planeSize)
                        throw new EndOfStreamException("The STK file ends inside plane " + i + ".");

                    // WPF takes 16-bit samples in little-endian order.
                    if (bytesPerPixel == 2 && _info.bigEndian)
                    {
                        for (int j = 0; j < pixels.Length; j += 2)
                        {
                            byte high = pixels[j];
                            pixels[j] = pixels[j + 1];
                            pixels[j + 1] = high;
                        }
                    }

                    planes[i] = BitmapSource.Create(_info.width, _info.height, 96, 96, format, null, pixels, stride);
                    planes[i].Freeze();
                }
            }
            return planes;
        }

        #endregion
    }
}
