using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using BusinessFacade;
using BusinessFacade.Common;
using Xunit;

namespace tests
{
    /// <summary>
    /// The stand-in engine through PixcavatorFacade, on images drawn here: what it finds, the
    /// thresholds, the channel and the output files as cellCounter reads them.
    /// </summary>
    [Collection("PixcavatorFacade")]
    public class PixcavatorFacadeTests
    {
        private static readonly Rectangle Big = new Rectangle(10, 10, 10, 10);
        private static readonly Rectangle Small = new Rectangle(40, 40, 6, 4);
        private static readonly Rectangle Ring = new Rectangle(50, 5, 20, 20);
        private static readonly Rectangle Hole = new Rectangle(53, 8, 14, 14);

        /// <summary>One object read back: Birth, Dim, Frame, Integral, Length, TotalIntegral,
        /// Death, Curvature, ContourCount as V, and its points.</summary>
        private sealed class Found
        {
            public int[] V;
            public List<Point> Points = new List<Point>();
        }

        [Theory]
        [InlineData(200, 50, 100, 0)]
        [InlineData(40, 190, 140, 1)]
        public void FindsDarkAndLightSpotsWithAreaContrastAndBoundary(int ground, int strong, int weak, int dim)
        {
            int calls = 0;
            List<Found> found = Analyse(ground, 0, 0, 0, 2, () => calls++, (Big, Gray(strong)),
                (Small, Gray(weak)), (Ring, Gray(weak)), (Hole, Gray(ground)));

            Assert.Equal(new[] { 1, dim == 0 ? 3 : 1, dim == 0 ? 1 : 3 },
                new[] { calls, PixcavatorFacade.ndoR, PixcavatorFacade.nloR });
            // Most salient first: the ring (204 x 100), its hole, of the other kind (196 x 100), the
            // big spot (100 x 150), the small one (24 x 100). Light levels are inverted (255 - gray).
            Rectangle[] boxes = { Ring, Hole, Big, Small };
            int[] areas = { 204, 196, 100, 24 };
            int[] contrasts = { 100, 100, 150, 100 };
            int[] dims = { dim, 1 - dim, dim, dim };
            int death = Math.Abs(ground - 255 * dim);
            int[] deaths = { death, Math.Abs(weak - 255 * (1 - dim)), death, death };
            Assert.Equal(4, found.Count);
            for (int i = 0; i < 4; i++)
            {
                // The contour is the outer boundary: every border pixel of the box once.
                Rectangle box = boxes[i];
                int perimeter = 2 * (box.Width + box.Height) - 4;
                // Birth = Death - contrast; TotalIntegral = area x contrast on a flat spot.
                Assert.Equal(new[] { deaths[i] - contrasts[i], dims[i], 0, areas[i], perimeter,
                    areas[i] * contrasts[i], deaths[i], 0, perimeter }, found[i].V);
                Assert.Equal(perimeter, found[i].Points.Distinct().Count());
                Assert.All(found[i].Points, p => Assert.True(box.Contains(p) && (p.X == box.Left ||
                    p.X == box.Right - 1 || p.Y == box.Top || p.Y == box.Bottom - 1), p.ToString()));
            }
        }

        [Theory]
        [InlineData(24, 0, 0, new[] { 100, 24 })]
        [InlineData(25, 0, 0, new[] { 100 })]
        [InlineData(0, 100, 0, new[] { 100, 24 })]
        [InlineData(0, 101, 0, new[] { 100 })]
        [InlineData(0, 0, 2400, new[] { 100, 24 })]
        [InlineData(0, 0, 2401, new[] { 100 })]
        [InlineData(0, 151, 0, new int[0])]
        public void ThresholdsDropSmallWeakAndDullObjects(int area, int contrast, int saliency, int[] expected)
        {
            List<Found> found = Analyse(200, area, contrast, saliency, 1, null, (Big, Gray(50)), (Small, Gray(100)));

            Assert.Equal(expected, found.Select(f => f.V[3]).ToArray());
        }

        [Theory]
        [InlineData(0, 40)]
        [InlineData(1, -1)]
        [InlineData(2, 10)]
        public void ReadsTheChosenChannel(int channel, int left)
        {
            // Big is dark in blue only, Small in red only.
            List<Found> found = Analyse(200, 0, 0, 0, channel, null,
                (Big, Color.FromArgb(200, 200, 50)), (Small, Color.FromArgb(50, 200, 200)));

            Assert.Equal(left < 0 ? new int[0] : new[] { left }, found.Select(f => f.Points.Min(p => p.X)).ToArray());
        }

        private static Color Gray(int level) => Color.FromArgb(level, level, level);

        /// <summary>Draws an 80 x 60 PNG of filled boxes on a gray ground, analyses it and parses
        /// the output.</summary>
        private static List<Found> Analyse(int ground, int area, int contrast, int saliency, int channel,
            AnalysisCompleteDelegate complete, params (Rectangle Box, Color Color)[] boxes)
        {
            string[] files = { Path.GetTempFileName(), Path.GetTempFileName(), Path.GetTempFileName() };
            try
            {
                using (Bitmap bitmap = new Bitmap(80, 60, PixelFormat.Format24bppRgb))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(Gray(ground));
                        foreach (var box in boxes)
                        {
                            using (Brush brush = new SolidBrush(box.Color))
                                graphics.FillRectangle(brush, box.Box);
                        }
                    }
                    bitmap.Save(files[0], ImageFormat.Png);
                }
                PixcavatorFacade.inputFile = files[0];
                PixcavatorFacade.outputFile = files[1];
                PixcavatorFacade.outputPointsFile = files[2];
                PixcavatorFacade.area = area;
                PixcavatorFacade.contrast = contrast;
                PixcavatorFacade.roundness = 0;
                PixcavatorFacade.saliency = saliency;
                PixcavatorFacade.channel = channel;
                PixcavatorFacade.analysisComplete = complete;
                PixcavatorFacade.Analysis();
                return Parse(File.ReadAllLines(files[1]), File.ReadAllLines(files[2]));
            }
            finally
            {
                foreach (string file in files)
                    File.Delete(file);
            }
        }

        /// <summary>Reads the files as cellCounter does: nine values, then ContourCount X, Y pairs.</summary>
        private static List<Found> Parse(string[] values, string[] points)
        {
            Assert.Equal(0, values.Length % 9);
            List<Found> found = new List<Found>();
            int next = 0;
            for (int i = 0; i < values.Length; i += 9)
            {
                Found item = new Found { V = values.Skip(i).Take(9).Select(int.Parse).ToArray() };
                for (int j = 0; j < item.V[8]; j++, next += 2)
                    item.Points.Add(new Point(int.Parse(points[next]), int.Parse(points[next + 1])));
                found.Add(item);
            }
            Assert.Equal(points.Length, next);
            return found;
        }
    }
}
