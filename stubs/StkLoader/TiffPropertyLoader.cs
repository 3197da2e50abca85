// Stand-in for the outside StkLoader TIFF/STK reader assembly, written for this project.

using System.IO;
using BitMiracle.LibTiff.Classic;

namespace StkLoader
{
    /// <summary>
    /// Reads the dimensions of a TIFF or MetaMorph STK file with LibTiff.NET.
    /// </summary>
    public class TiffPropertyLoader
    {
        #region Attributes

        /// <summary>MetaMorph's UIC2 tag: its count is the number of planes of an STK file.</summary>
        private const int Uic2Tag = 33629;

        private readonly string _path;

        #endregion

        #region Constructors

        public TiffPropertyLoader(string path)
        {
            _path = path;
        }

        #endregion

        #region Public API

        /// <summary>
        /// Null for a file that is not TIFF or STK. Else one entry per TIFF page, or a single
        /// entry for an STK file. Every entry carries the whole file's dimensions (nImages is the
        /// page or plane count); the layout fields describe the entry's own page.
        /// </summary>
        public FileInfo[] GetDimensionBounds()
        {
            int planes = ReadUic2Count(_path);
            if (planes < 0)
                return null;

            using (Tiff tiff = Tiff.Open(_path, "r"))
            {
                if (tiff == null)
                    return null;

                FieldValue[] description = tiff.GetField(TiffTag.IMAGEDESCRIPTION);
                int pages = tiff.NumberOfDirectories();
                int images = (planes > 0) ? planes : pages;

                FileInfo[] bounds = new FileInfo[(planes > 0) ? 1 : pages];
                for (int i = 0; i < bounds.Length; i++)
                {
                    tiff.SetDirectory((short)i);
                    FileInfo info = new FileInfo();
                    info.url = _path;
                    info.nImages = images;
                    info.width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                    info.height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                    info.bitsPerSample = tiff.GetFieldDefaulted(TiffTag.BITSPERSAMPLE)[0].ToInt();
                    FieldValue[] strips = tiff.GetField(TiffTag.STRIPOFFSETS);
                    info.offset = (strips != null) ? strips[0].TolongArray()[0] : 0;
                    info.bigEndian = tiff.IsBigEndian();
                    SetDimensions(info, (description != null) ? description[0].ToString() : null);
                    bounds[i] = info;
                }
                return bounds;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The count of the first page's UIC2 tag, read from the file itself: 0 without the tag,
        /// -1 for a file that does not start like a TIFF. LibTiff.NET drops the tag whenever a
        /// plane's rational has a zero denominator, as MetaMorph's may; checking the header here
        /// also keeps LibTiff.NET from reporting an error for every PNG or JPEG it is shown.
        /// </summary>
        private static int ReadUic2Count(string path)
        {
            if (!File.Exists(path))
                return -1;

            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                byte[] header = reader.ReadBytes(8);
                if (header.Length < 8 || header[0] != header[1] || (header[0] != 'I' && header[0] != 'M'))
                    return -1;

                // BigTIFF (43) is left to LibTiff.NET: MetaMorph does not write it.
                bool bigEndian = header[0] == 'M';
                if (Number(header, 2, 2, bigEndian) != 42)
                    return 0;

                reader.BaseStream.Seek(Number(header, 4, 4, bigEndian), SeekOrigin.Begin);
                byte[] count = reader.ReadBytes(2);
                long entries = (count.Length == 2) ? Number(count, 0, 2, bigEndian) : 0;
                for (long i = 0; i < entries; i++)
                {
                    byte[] entry = reader.ReadBytes(12);
                    if (entry.Length < 12)
                        break;
                    if (Number(entry, 0, 2, bigEndian) == Uic2Tag)
                        return (int)Number(entry, 4, 4, bigEndian);
                }
            }
            return 0;
        }

        /// <summary>The unsigned number of size bytes at index, in the file's byte order.</summary>
        private static long Number(byte[] bytes, int index, int size, bool bigEndian)
        {
            long value = 0;
            for (int i = 0; i < size; i++)
                value = (value << 8) | bytes[bigEndian ? index + i : index + size - 1 - i];
            return value;
        }

        /// <summary>
        /// Channels, slices and frames from an ImageJ description ("channels=2\nslices=3\n...",
        /// one key=value a line, a missing key meaning 1); without one every image is a slice.
        /// </summary>
        private static void SetDimensions(FileInfo info, string description)
        {
            info.nChannels = 1;
            info.nSlices = info.nImages;
            info.nTimePoints = 1;

            if (description == null || !(description.Contains("channels=") ||
                description.Contains("slices=") || description.Contains("frames=")))
                return;

            info.nSlices = 1;
            foreach (string line in description.Split('\n'))
            {
                string[] pair = line.Trim().Split('=');
                int value;
                if (pair.Length != 2 || !int.TryParse(pair[1], out value))
                    continue;

                if (pair[0] == "channels")
                    info.nChannels = value;
                else if (pair[0] == "slices")
                    info.nSlices = value;
                else if (pair[0] == "frames")
                    info.nTimePoints = value;
            }
        }

        #endregion
    }
}
