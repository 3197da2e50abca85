/*
 * Static entry points that pass one shared argument array to filter functions in a native wrapper
 * library. Callers set Arguments first, then call a wrapper method. Each wrapper forwards the
 * array unchanged and discards the native int result.
 */
using System.Runtime.InteropServices;

namespace cellViewer
{
    public static class FilterFacade
    {
        /// <summary>
        /// P/Invoke declarations; each native function receives the whole string array as its argv.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("itkWrapper.dll")]
            public static extern int CannyEdgeDetectionFilter(string[] argv);
            [DllImport("itkWrapper.dll")]
            public static extern int DiscreteGaussianImageFilter(string[] argv);
            [DllImport("itkWrapper.dll")]
            public static extern int FFTImageFilter(string[] argv);
            [DllImport("itkWrapper.dll")]
            public static extern int MeanImageFilter(string[] argv);
            [DllImport("itkWrapper.dll")]
            public static extern int MedianImageFilter(string[] argv);
            [DllImport("itkWrapper.dll")]
            public static extern int RotationFilter(string[] argv);
        }

        /// <summary>
        /// Shared by every filter call and never reset here, so the last assigned array is reused
        /// until it is replaced.
        /// </summary>
        public static string[] Arguments;

        public static void CannyEdgeDetectionFilter()
        {
            NativeMethods.CannyEdgeDetectionFilter(Arguments);
        }

        public static void DiscreteGaussianImageFilter()
        {
            NativeMethods.DiscreteGaussianImageFilter(Arguments);
        }

        public static void FFTImageFilter()
        {
            NativeMethods.FFTImageFilter(Arguments);
        }

        public static void MeanImageFilter()
        {
            NativeMethods.MeanImageFilter(Arguments);
        }

        public static void MedianImageFilter()
        {
            NativeMethods.MedianImageFilter(Arguments);
        }

        public static void RotationFilter()
        {
            NativeMethods.RotationFilter(Arguments);
        }
    }
}
