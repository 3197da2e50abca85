using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using BusinessFacade;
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
        /// Death, Curvature, ContourCount, and its points.</summary>
        private sealed class Found
        {
            public int[] V = new int[9];
            public List<Point> Points = new List<Point>();
            public int Contrast { get { return V[6] - V[0]; } }
        }

        [Theory]
        [InlineData(200, 50, 100, 0)]
        [InlineData(40, 190, 140, 1)]
        public void FindsDarkAndLightSpotsWithAreaContrastAndBoundary(int ground, int strong, int weak, int dim)
        {
            int calls = 0;
            List<Found> found = Analyse(g =>
            {
                Fill(g, Big, strong);
                Fill(g, Small, weak);
                Fill(g, Ring, weak);
                Fill(g, Hole, ground);
            }, ground, 0, 0, 0, 2, () => calls++);

            Assert.Equal(1, calls);
            Assert.Equal(dim == 0 ? 3 : 1, PixcavatorFacade.ndoR);
            Assert.Equal(dim == 0 ? 1 : 3, PixcavatorFacade.nloR);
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
                Found item = found[i];
                Assert.Equal(new[] { dims[i], 0, areas[i], areas[i] * contrasts[i], deaths[i], 0 },
                    new[] { item.V[1], item.V[2], item.V[3], item.V[5], item.V[6], item.V[7] });
                Assert.Equal(contrasts[i], item.Contrast);
                // The outer boundary: every border pixel of the box once, nothing inside.
                Rectangle box = boxes[i];
                Assert.Equal(2 * (box.Width + box.Height) - 4, item.V[8]);
                Assert.Equal(item.V[8], item.V[4]);
                Assert.Equal(item.V[8], item.Points.Distinct().Count());
                Assert.All(item.Points, p => Assert.True(box.Contains(p) && (p.X == box.Left ||
                    p.X == box.Right - 1 || p.Y == box.Top || p.Y == box.Bottom - 1), p.ToString()));
            }
        }

        [Theory]
        [InlineData(0, 0, 0, new[] { 100, 24 })]
        [InlineData(24, 0, 0, new[] { 100, 24 })]
        [InlineData(25, 0, 0, new[] { 100 })]
        [InlineData(0, 100, 0, new[] { 100, 24 })]
        [InlineData(0, 101, 0, new[] { 100 })]
        [InlineData(0, 0, 2400, new[] { 100, 24 })]
        [InlineData(0, 0, 2401, new[] { 100 })]
        [InlineData(101, 0, 0, new int[0])]
        [InlineData(0, 151, 0, new int[0])]
        public void ThresholdsDropSmallWeakAndDullObjects(int area, int contrast, int saliency, int[] expected)
        {
            List<Found> found = Analyse(g =>
            {
                Fill(g, Big, 50);
                Fill(g, Small, 100);
            }, 200, area, contrast, saliency, 1, null);

            Assert.Equal(expected, found.Select(f => f.V[3]).ToArray());
        }

        [Theory]
        [InlineData(0, 40)]
        [InlineData(1, -1)]
        [InlineData(2, 10)]
        public void ReadsTheChosenChannel(int channel, int left)
        {
            List<Found> found = Analyse(g =>
            {
                using (Brush blue = new SolidBrush(Color.FromArgb(200, 200, 50)))
                    g.FillRectangle(blue, Big);
                using (Brush red = new SolidBrush(Color.FromArgb(50, 200, 200)))
                    g.FillRectangle(red, Small);
            }, 200, 0, 0, 0, channel, null);

            Assert.Equal(left < 0 ? 0 : 1, found.Count);
            if (left >= 0)
                Assert.Equal(left, found[0].Points.Min(p => p.X));
        }

        private static void Fill(Graphics graphics, Rectangle box, int gray)
        {
            using (Brush brush = new SolidBrush(Color.FromArgb(gray, gray, gray)))
                graphics.FillRectangle(brush, box);
        }

        /// <summary>Draws an 80 x 60 image on a gray ground, analyses it and parses the output.</summary>
        private static List<Found> Analyse(Action<Graphics> draw, int ground, int area, int contrast,
            int saliency, int channel, Action complete)
        {
            string input = Path.GetTempFileName();
            string output = Path.GetTempFileName();
            string points = Path.GetTempFileName();
            try
            {
                using (Bitmap bitmap = new Bitmap(80, 60, PixelFormat.Format24bppRgb))
                {
                    using (Graphics graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(Color.FromArgb(ground, ground, ground));
                        draw(graphics);
                    }
                    bitmap.Save(input, ImageFormat.Png);
                }
                PixcavatorFacade.inputFile = input;
                PixcavatorFacade.outputFile = output;
                PixcavatorFacade.outputPointsFile = points;
                PixcavatorFacade.area = area;
                PixcavatorFacade.contrast = contrast;
                PixcavatorFacade.roundness = 0;
                PixcavatorFacade.saliency = saliency;
                PixcavatorFacade.channel = channel;
                PixcavatorFacade.analysisComplete = complete == null ? null : new BusinessFacade.Common.AnalysisCompleteDelegate(complete);
                PixcavatorFacade.Analysis();

                string[] values = File.ReadAllLines(output);
                string[] xy = File.ReadAllLines(points);
                Assert.Equal(0, values.Length % 9);
                List<Found> found = new List<Found>();
                int next = 0;
                for (int i = 0; i < values.Length; i += 9)
                {
                    Found item = new Found();
                    for (int j = 0; j < 9; j++)
                        item.V[j] = int.Parse(values[i + j]);
                    for (int j = 0; j < item.V[8]; j++, next += 2)
                        item.Points.Add(new Point(int.Parse(xy[next]), int.Parse(xy[next + 1])));
                    found.Add(item);
                }
                Assert.Equal(xy.Length, next);
                return found;
            }
            finally
            {
                File.Delete(input);
                File.Delete(output);
                File.Delete(points);
            }
        }
    }
}
