// Stand-in for the outside Pixcavator object-analysis engine, written for this project. It is not
// the original engine.

using System.Drawing;

namespace Pixcavator
{
    /// <summary>
    /// One dark or light object found by <see cref="Engine"/>, with the nine values of the output
    /// format and its contour. Gray values are on the scale the object was found on: the gray of
    /// the channel for dark objects, 255 minus it for light objects.
    /// </summary>
    public sealed class DetectedObject
    {
        #region Properties

        /// <summary>The darkest gray of the region (on its own scale): the level it appears at.</summary>
        public int Birth { get; set; }

        /// <summary><see cref="Engine.DarkDim"/> (0) or <see cref="Engine.LightDim"/> (1).</summary>
        public int Dim { get; set; }

        /// <summary>Always 0: the engine reads one frame.</summary>
        public int Frame { get; set; }

        /// <summary>The area in pixels.</summary>
        public int Integral { get; set; }

        /// <summary>The contour's length in points (equal to <see cref="ContourCount"/>).</summary>
        public int Length { get; set; }

        /// <summary>The sum over the object's pixels of (Death - gray).</summary>
        public int TotalIntegral { get; set; }

        /// <summary>The gray (on its own scale) at which the region merges into an older one.</summary>
        public int Death { get; set; }

        /// <summary>Always 0: roundness is not computed.</summary>
        public int Curvature { get; set; }

        /// <summary>The number of points of <see cref="Contour"/>.</summary>
        public int ContourCount { get; set; }

        /// <summary>
        /// The traced outer boundary, in image pixel coordinates: boundary pixels of the object in
        /// clockwise order (on screen), starting at its top-left pixel, the first not repeated.
        /// </summary>
        public Point[] Contour { get; set; }

        /// <summary>Death - Birth.</summary>
        public int Contrast
        {
            get { return Death - Birth; }
        }

        /// <summary>Area x contrast, the value objects are ranked and filtered by.</summary>
        public long Saliency
        {
            get { return (long)Integral * Contrast; }
        }

        #endregion
    }
}
