/*
 * Holds one detected object's measured values and contour, and keeps a Polyline for it on a canvas
 * laid over an image control. CalculateProperties derives Type from Dim and Location as the mean
 * of the contour points, then draws the shape when a canvas is set. DrawShape replaces any earlier
 * shape and subscribes to the image control's SizeChanged, so ScaleShape rescales the points
 * whenever the shown size changes; DestroyShape undoes both. ObjectVisible is stored even without
 * a shape, so a shape drawn later takes it on.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace BusinessFacade.Model
{
    /// <summary>
    /// One object (cell) found by an analysis. Contour and Location are in image pixels; the shape
    /// drawn on DrawingCanvas is scaled to the size ImageControl shows.
    /// </summary>
    public class PixObject : ModelBase
    {
        #region Private Members

        private bool _objectVisible = true;
        private List<Point> _contour = new List<Point>();
        private Polyline _shape;

        #endregion

        #region Constructors

        /// <summary>
        /// Without a canvas, CalculateProperties only sets Type and Location and draws nothing.
        /// </summary>
        public PixObject()
        {
        }

        public PixObject(Canvas drawingCanvas, Image imageControl)
        {
            DrawingCanvas = drawingCanvas;
            ImageControl = imageControl;
        }

        #endregion

        #region Properties

        public int Birth { get; set; }
        public int Dim { get; set; }
        public int Frame { get; set; }
        public int Integral { get; set; }
        public int Length { get; set; }
        public int TotalIntegral { get; set; }
        public int Death { get; set; }
        public int Curvature { get; set; }
        public int ContourCount { get; set; }
        public int Number { get; set; }
        public PixObjectType Type { get; set; }
        public Point Location { get; set; }
        public Canvas DrawingCanvas { get; set; }
        public Image ImageControl { get; set; }

        public List<Point> Contour
        {
            get { return _contour; }
            set { _contour = value; }
        }

        public bool ObjectVisible
        {
            get { return _objectVisible; }
            set
            {
                _objectVisible = value;
                if (_shape != null)
                {
                    _shape.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                }
                OnPropertyChanged("ObjectVisible");
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Sets Type and Location from the read values, and draws the shape where the object has
        /// a canvas.
        /// </summary>
        public void CalculateProperties()
        {
            // Any Dim other than Engine.DarkDim counts as Light.
            Type = Dim == Pixcavator.Engine.DarkDim ? PixObjectType.Dark : PixObjectType.Light;
            double x = 0;
            double y = 0;
            foreach (Point point in _contour)
            {
                x += point.X;
                y += point.Y;
            }
            // An empty contour leaves Location unchanged, at (0, 0) for a new object; for example,
            // the points (0, 0) and (4, 2) give (2, 1).
            if (_contour.Count > 0)
            {
                Location = new Point(x / _contour.Count, y / _contour.Count);
            }
            if (DrawingCanvas != null)
            {
                DrawShape();
            }
        }

        public void DrawShape()
        {
            // Destroying first keeps at most one polyline on the canvas and one SizeChanged
            // subscription per object when DrawShape runs again; both DrawingCanvas and
            // ImageControl must be set here.
            DestroyShape();
            _shape = new Polyline();
            _shape.Stroke = Type == PixObjectType.Dark ? Brushes.Red : Brushes.Lime;
            _shape.StrokeThickness = Type == PixObjectType.Dark ? 1 : 2;
            // The shape takes on a visibility set before it existed.
            _shape.Visibility = _objectVisible ? Visibility.Visible : Visibility.Hidden;
            ScaleShape();
            DrawingCanvas.Children.Add(_shape);
            ImageControl.SizeChanged += ImageControl_SizeChanged;
        }

        public void DestroyShape()
        {
            if (_shape == null)
            {
                return;
            }
            // Unsubscribing stops the image control's size changes from rescaling a shape that is
            // no longer on the canvas.
            ImageControl.SizeChanged -= ImageControl_SizeChanged;
            DrawingCanvas.Children.Remove(_shape);
            _shape = null;
        }

        /// <summary>
        /// One line for the result list.
        /// </summary>
        public override string ToString()
        {
            // The contrast shown is Death - Birth, the same value the export writes.
            return string.Format("{0}: {1} object at ({2:0}, {3:0}), area {4}, contrast {5}",
                Number, Type, Location.X, Location.Y, Integral, Death - Birth);
        }

        #endregion

        #region Private Methods

        private void ImageControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ScaleShape();
        }

        /// <summary>
        /// Maps the contour from image pixels to the shown size of the image.
        /// </summary>
        private void ScaleShape()
        {
            BitmapSource source = ImageControl.Source as BitmapSource;
            // A 1000-pixel-wide bitmap shown 500 units wide gives a factor of 0.5, so contour X
            // 200 is drawn at 100. A source that is not a bitmap, or one with zero pixels, keeps
            // the factor at 1.
            double widthScaleFactor = (source == null || source.PixelWidth == 0) ? 1 : ImageControl.ActualWidth / source.PixelWidth;
            double heightScaleFactor = (source == null || source.PixelHeight == 0) ? 1 : ImageControl.ActualHeight / source.PixelHeight;
            PointCollection points = new PointCollection();
            foreach (Point point in _contour)
            {
                points.Add(new Point(point.X * widthScaleFactor, point.Y * heightScaleFactor));
            }
            // A new collection is built on each call, so the shape's points follow the current
            // contour and image size.
            _shape.Points = points;
        }

        #endregion
    }
}
