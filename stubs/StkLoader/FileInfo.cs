// Stand-in for the outside StkLoader TIFF/STK reader assembly, written for this project.

namespace StkLoader
{
    /// <summary>
    /// What TiffPropertyLoader found in a TIFF or STK file: the file's dimensions and where the
    /// pixels of its page (or of its first STK plane) lie.
    /// </summary>
    public class FileInfo
    {
        #region Dimensions

        /// <summary>Path of the file; the caller sets it again on the first entry.</summary>
        public string url;

        /// <summary>Frames in the whole file: TIFF pages, or STK planes.</summary>
        public int nImages;

        /// <summary>Channels, slices and time points of the whole file.</summary>
        public int nChannels;
        public int nSlices;
        public int nTimePoints;

        #endregion

        #region Layout

        /// <summary>Size of the page in pixels.</summary>
        public int width;
        public int height;

        /// <summary>Bits per gray sample: 8 or 16 for StkLoader.Open.</summary>
        public int bitsPerSample;

        /// <summary>File offset of the page's first strip; STK planes follow one another from here.</summary>
        public long offset;

        /// <summary>True for a Motorola ("MM") file, whose 16-bit samples are big-endian.</summary>
        public bool bigEndian;

        #endregion
    }
}
