// Stand-in for the outside Pixcavator object-analysis engine, written for this project. It is not
// the original engine: it computes the dark and light objects of an image with a union-find over
// the pixels, sorted from dark to light.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Pixcavator
{
    /// <summary>
    /// Finds the dark and light objects of one channel of an image and writes them in the format
    /// cellCounter reads.
    /// </summary>
    /// <remarks>
    /// Dark objects: the pixels are added from dark to light; each new pixel joins its
    /// 4-neighbours already added, and regions that meet are merged (union-find). A region is
    /// born at its darkest gray (Birth) and dies at the gray where it merges into an older region
    /// (Death): the older is the one born darker, and of two born at the same gray the one whose
    /// first pixel comes first in row-major order. What lies outside the image counts as a region
    /// older than every other, joined by the pixels on the image's border. So the one region that
    /// never dies is the background, everything that reaches the border, and regions that touch
    /// the border are not objects. The object is the region as it was just before it died: the
    /// 4-connected pixels darker than Death around its first pixel. Regions that die at the gray
    /// they were born at (contrast 0) are not darker than their surroundings and are not objects.
    /// Light objects are the same on the inverted gray (255 - gray), and their Birth and Death are
    /// reported on that inverted scale, so that for both kinds Death &gt; Birth, contrast is
    /// Death - Birth and TotalIntegral is the sum of (Death - level) over the pixels.
    /// </remarks>
    public static class Engine
    {
        #region Constants

        /// <summary>Dim of a dark object.</summary>
        public const int DarkDim = 0;

        /// <summary>Dim of a light object.</summary>
        public const int LightDim = 1;

        private static readonly int[] StepX = { 0, 1, 0, -1 };
        private static readonly int[] StepY = { -1, 0, 1, 0 };

        #endregion

        #region Public API

        /// <summary>
        /// Finds the dark and light objects of one channel of the image file and writes them to
        /// the two output files.
        /// </summary>
        /// <param name="channel">0 red, 1 green, 2 blue.</param>
        /// <param name="roundness">Accepted and ignored: roundness is not computed (0 means no filter).</param>
        /// <returns>The objects written, most salient first.</returns>
        public static List<DetectedObject> Run(string inputFile, string outputFile, string outputPointsFile,
            int area, int contrast, int roundness, int saliency, int channel)
        {
            int width;
            int height;
            byte[] gray;
            using (Bitmap bitmap = new Bitmap(inputFile))
            {
                gray = ReadChannel(bitmap, channel, out width, out height);
            }
            byte[] inverted = new byte[gray.Length];
            for (int i = 0; i < gray.Length; i++)
                inverted[i] = (byte)(255 - gray[i]);

            List<DetectedObject> objects = FindObjects(gray, width, height, DarkDim, area, contrast, saliency);
            objects.AddRange(FindObjects(inverted, width, height, LightDim, area, contrast, saliency));
            objects.Sort(CompareBySaliency);
            WriteResults(objects, outputFile, outputPointsFile);
            return objects;
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// Reads one channel of a bitmap as gray levels, row-major.
        /// </summary>
        /// <param name="channel">0 red, 1 green, 2 blue.</param>
        private static byte[] ReadChannel(Bitmap bitmap, int channel, out int width, out int height)
        {
            if (channel < 0 || channel > 2)
                throw new ArgumentOutOfRangeException("channel", channel, "The channel is 0 (red), 1 (green) or 2 (blue).");

            width = bitmap.Width;
            height = bitmap.Height;
            Rectangle rect = new Rectangle(0, 0, width, height);
            byte[] gray = new byte[width * height];

            using (Bitmap copy = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics graphics = Graphics.FromImage(copy))
                {
                    graphics.CompositingMode = CompositingMode.SourceCopy;
                    graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
                    graphics.PixelOffsetMode = PixelOffsetMode.Half;
                    graphics.DrawImage(bitmap, rect, 0, 0, width, height, GraphicsUnit.Pixel);
                }

                BitmapData data = copy.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    // 32bpp ARGB lies in memory as B, G, R, A.
                    int offset = 2 - channel;
                    byte[] row = new byte[width * 4];
                    for (int y = 0; y < height; y++)
                    {
                        Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), row, 0, row.Length);
                        int index = y * width;
                        for (int x = 0; x < width; x++)
                            gray[index + x] = row[4 * x + offset];
                    }
                }
                finally
                {
                    copy.UnlockBits(data);
                }
            }
            return gray;
        }

        /// <summary>
        /// Finds the dark objects of a gray image (row-major, width x height), labelled with dim.
        /// Call it on the inverted gray for the light objects.
        /// </summary>
        /// <returns>The objects kept, in the order they died.</returns>
        private static List<DetectedObject> FindObjects(byte[] levels, int width, int height, int dim,
            int area, int contrast, int saliency)
        {
            int n = width * height;
            if (levels.Length != n)
                throw new ArgumentException("The image holds width x height levels.", "levels");

            int[] order = SortByLevel(levels);
            int outside = n;
            int[] parent = new int[n + 1];
            for (int i = 0; i < n; i++)
                parent[i] = -1;
            parent[outside] = outside;
            Region[] regions = new Region[n + 1];
            List<DetectedObject> objects = new List<DetectedObject>();
            List<int> starts = new List<int>();
            int[] roots = new int[5];

            for (int k = 0; k < n; k++)
            {
                int p = order[k];
                int level = levels[p];
                int y = p / width;
                int x = p - y * width;

                // The regions of the neighbours already added, and the outside on the border.
                int count = 0;
                if (x > 0 && parent[p - 1] >= 0)
                    roots[count++] = Find(parent, p - 1);
                if (x < width - 1 && parent[p + 1] >= 0)
                    roots[count++] = Find(parent, p + 1);
                if (y > 0 && parent[p - width] >= 0)
                    roots[count++] = Find(parent, p - width);
                if (y < height - 1 && parent[p + width] >= 0)
                    roots[count++] = Find(parent, p + width);
                if (x == 0 || y == 0 || x == width - 1 || y == height - 1)
                    roots[count++] = outside;

                if (count == 0)
                {
                    // A new region; nothing of it lies below its own level.
                    parent[p] = p;
                    ref Region created = ref regions[p];
                    created.Area = 1;
                    created.Sum = level;
                    created.First = p;
                    created.SnapshotLevel = level;
                    created.SnapshotArea = 0;
                    created.SnapshotSum = 0;
                    created.SnapshotFirst = p;
                    continue;
                }

                int oldest = roots[0];
                for (int i = 1; i < count; i++)
                {
                    int root = roots[i];
                    if (oldest != outside && (root == outside || levels[root] < levels[oldest] ||
                        (levels[root] == levels[oldest] && root < oldest)))
                        oldest = root;
                }

                if (oldest == outside)
                {
                    for (int i = 0; i < count; i++)
                    {
                        int root = roots[i];
                        if (root != outside && parent[root] == root)
                        {
                            Die(regions, levels, root, level, dim, area, contrast, saliency, objects, starts);
                            parent[root] = outside;
                        }
                    }
                    parent[p] = outside;
                    continue;
                }

                ref Region survivor = ref regions[oldest];
                Snapshot(ref survivor, level);
                for (int i = 0; i < count; i++)
                {
                    int root = roots[i];
                    // A root met twice is merged already (its parent is no longer itself).
                    if (root == oldest || parent[root] != root)
                        continue;
                    Die(regions, levels, root, level, dim, area, contrast, saliency, objects, starts);
                    parent[root] = oldest;
                    survivor.Area += regions[root].Area;
                    survivor.Sum += regions[root].Sum;
                    if (regions[root].First < survivor.First)
                        survivor.First = regions[root].First;
                }
                parent[p] = oldest;
                survivor.Area++;
                survivor.Sum += level;
                if (p < survivor.First)
                    survivor.First = p;
            }

            // Contours only for the objects kept.
            for (int i = 0; i < objects.Count; i++)
            {
                DetectedObject item = objects[i];
                item.Contour = TraceContour(levels, width, height, starts[i], item.Death);
                item.ContourCount = item.Contour.Length;
                item.Length = item.Contour.Length;
            }
            return objects;
        }

        /// <summary>
        /// Writes per object nine lines to outputFile (Birth, Dim, Frame, Integral, Length,
        /// TotalIntegral, Death, Curvature, ContourCount) and its ContourCount points, X then Y
        /// on separate lines, to outputPointsFile.
        /// </summary>
        private static void WriteResults(IEnumerable<DetectedObject> objects, string outputFile, string outputPointsFile)
        {
            using (StreamWriter values = new StreamWriter(outputFile))
            using (StreamWriter points = new StreamWriter(outputPointsFile))
            {
                foreach (DetectedObject item in objects)
                {
                    values.WriteLine(item.Birth);
                    values.WriteLine(item.Dim);
                    values.WriteLine(item.Frame);
                    values.WriteLine(item.Integral);
                    values.WriteLine(item.Length);
                    values.WriteLine(item.TotalIntegral);
                    values.WriteLine(item.Death);
                    values.WriteLine(item.Curvature);
                    values.WriteLine(item.ContourCount);

                    for (int i = 0; i < item.ContourCount; i++)
                    {
                        points.WriteLine(item.Contour[i].X);
                        points.WriteLine(item.Contour[i].Y);
                    }
                }
            }
        }

        /// <summary>Most salient first; ties: dark first, then by Birth, then top-left first.</summary>
        private static int CompareBySaliency(DetectedObject a, DetectedObject b)
        {
            int result = b.Saliency.CompareTo(a.Saliency);
            if (result == 0)
                result = a.Dim.CompareTo(b.Dim);
            if (result == 0)
                result = a.Birth.CompareTo(b.Birth);
            if (result == 0)
                result = a.Contour[0].Y.CompareTo(b.Contour[0].Y);
            if (result == 0)
                result = a.Contour[0].X.CompareTo(b.Contour[0].X);
            return result;
        }

        /// <summary>
        /// The pixel indices from dark to light; equal levels in row-major order (counting sort).
        /// </summary>
        private static int[] SortByLevel(byte[] levels)
        {
            int[] next = new int[256];
            for (int i = 0; i < levels.Length; i++)
                next[levels[i]]++;
            int position = 0;
            for (int level = 0; level < 256; level++)
            {
                int count = next[level];
                next[level] = position;
                position += count;
            }
            int[] order = new int[levels.Length];
            for (int i = 0; i < levels.Length; i++)
                order[next[levels[i]]++] = i;
            return order;
        }

        /// <summary>
        /// Traces the outer boundary of the 4-connected region of pixels below death that holds
        /// start, the region's top-left pixel (its upper neighbour is outside it). The walk follows
        /// the cracks between the region's pixels and the others, clockwise on screen, never
        /// crossing between diagonal pixels, and returns the region's pixels along it.
        /// </summary>
        private static Point[] TraceContour(byte[] levels, int width, int height, int start, int death)
        {
            List<Point> points = new List<Point>();
            int startX = start % width;
            int startY = start / width;
            int x = startX;
            int y = startY;
            // The side of the current pixel that faces outside (0 up, 1 right, 2 down, 3 left);
            // the walk goes along that side with the outside on its left.
            int side = 0;
            points.Add(new Point(x, y));

            do
            {
                int ahead = (side + 1) & 3;
                int aheadX = x + StepX[ahead];
                int aheadY = y + StepY[ahead];
                if (!IsInside(levels, width, height, aheadX, aheadY, death))
                {
                    // Outer corner: turn right around the same pixel.
                    side = ahead;
                }
                else
                {
                    int diagonalX = aheadX + StepX[side];
                    int diagonalY = aheadY + StepY[side];
                    if (IsInside(levels, width, height, diagonalX, diagonalY, death))
                    {
                        // Inner corner: turn left onto the diagonal pixel.
                        x = diagonalX;
                        y = diagonalY;
                        side = (side + 3) & 3;
                    }
                    else
                    {
                        x = aheadX;
                        y = aheadY;
                    }
                }

                Point last = points[points.Count - 1];
                if (last.X != x || last.Y != y)
                    points.Add(new Point(x, y));
            } while (x != startX || y != startY || side != 0);

            if (points.Count > 1 && points[points.Count - 1] == points[0])
                points.RemoveAt(points.Count - 1);
            return points.ToArray();
        }

        private static bool IsInside(byte[] levels, int width, int height, int x, int y, int death)
        {
            return x >= 0 && y >= 0 && x < width && y < height && levels[y * width + x] < death;
        }

        #endregion

        #region Union-find

        /// <summary>
        /// A region's data, kept in one array indexed by its root. The root is the region's first
        /// pixel (its birth pixel), because the older region always absorbs the younger; index n
        /// stands for the outside of the image. The snapshot is the region as it was before the
        /// level being added (SnapshotLevel).
        /// </summary>
        private struct Region
        {
            public long Sum;
            public long SnapshotSum;
            public int Area;
            public int First;
            public int SnapshotArea;
            public int SnapshotFirst;
            public int SnapshotLevel;
        }

        /// <summary>The root of p's region; each node passed is linked to its grandparent.</summary>
        private static int Find(int[] parent, int p)
        {
            int next = parent[p];
            while (next != p)
            {
                int grand = parent[next];
                parent[p] = grand;
                p = next;
                next = grand;
            }
            return p;
        }

        /// <summary>Records the region as it is before it changes at this level.</summary>
        private static void Snapshot(ref Region region, int level)
        {
            if (region.SnapshotLevel >= level)
                return;
            region.SnapshotLevel = level;
            region.SnapshotArea = region.Area;
            region.SnapshotSum = region.Sum;
            region.SnapshotFirst = region.First;
        }

        /// <summary>
        /// The region of root dies at this level, merging into an older one: it becomes an
        /// object, as it was before this level, when it passes the thresholds.
        /// </summary>
        private static void Die(Region[] regions, byte[] levels, int root, int level, int dim,
            int area, int contrast, int saliency, List<DetectedObject> objects, List<int> starts)
        {
            ref Region region = ref regions[root];
            Snapshot(ref region, level);
            int birth = levels[root];
            int objectArea = region.SnapshotArea;
            if (level == birth || objectArea < area || level - birth < contrast ||
                (long)objectArea * (level - birth) < saliency)
                return;

            DetectedObject item = new DetectedObject();
            item.Birth = birth;
            item.Dim = dim;
            item.Frame = 0;
            item.Integral = objectArea;
            item.TotalIntegral = (int)((long)objectArea * level - region.SnapshotSum);
            item.Death = level;
            item.Curvature = 0;
            objects.Add(item);
            starts.Add(region.SnapshotFirst);
        }

        #endregion
    }
}
