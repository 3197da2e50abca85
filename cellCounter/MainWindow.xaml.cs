/*
 * Loads an image into the view and lets the user drag a rectangle over it to limit analysis to a
 * region. The user also tunes area and contrast through paired slider and text box controls that
 * are mapped on a logarithmic scale. Analysis runs PixcavatorFacade on a worker thread, and its
 * two output files are read back into PixObject instances that draw their contours over the image
 * and fill the bound result list. Shared fields tie the steps together: _analysisType switches
 * between whole image and region as the mouse and ClearRegion act, and _analysis exists only after
 * a finished analysis or a database load. Saving to the database goes through DataManager on its
 * own thread, and its completion callback is marshalled back through the dispatcher. Most handlers
 * expect OpenImage to have run first, because they cast ImageView.Source to a BitmapFrame.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using BusinessFacade;
using BusinessFacade.Common;
using BusinessFacade.DataManager;
using BusinessFacade.Model;
using Microsoft.Win32;
using Path = System.IO.Path;

namespace cellCounter
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Data context of the result list. Each object added here also gets
        /// pixObject_PropertyChanged attached, and ClearCollection and ClearRegion destroy each
        /// object's shape before clearing the list.
        /// </summary>
        private ObservableCollection<PixObject> pixObjects = new ObservableCollection<PixObject>();
        /// <summary>
        /// Anchor corner of a drag in ImageView display units. It is set on mouse down and rebuilt
        /// from the pixel corners when the view is resized.
        /// </summary>
        private Point _selectedPoint = new Point();
        /// <summary>
        /// Region corners in image pixels. MouseMove orders them so this one holds the smaller x
        /// and y, and they drive the size limit, the time estimate and the redraw after zooming.
        /// </summary>
        private Point _actualSelectedAreaTopLeft = new Point();
        private Point _actualSelectedAreaBottomRight = new Point();
        /// <summary>
        /// Serves as the number of steps of the logarithmic slider mapping in ToSlider and
        /// FromSlider, and as the percent multiplier in SetScaleFactor.
        /// </summary>
        private const double PARAM_RESOLUTION = 100;
        /// <summary>
        /// The single selection overlay. It is added to SelectionPanel when a drag starts and
        /// removed by OpenImage and ClearRegion.
        /// </summary>
        private Rectangle _selectedArea = new Rectangle();
        /// <summary>
        /// Codec of the loaded image, reused for every encoder so temporary, saved and exported
        /// images keep the source format.
        /// </summary>
        private Guid _containerFormat;
        private string _imagePath;
        private ProgressWindow _progressWnd;
        /// <summary>
        /// Upper bound of the area control, 15% of the image's width times height in
        /// device-independent units. A 1000 x 800 image at 96 dpi gives 120000.
        /// </summary>
        private double _areaMax;
        /// <summary>
        /// OnClosing prompts only in the NotSaved state, and UpdateUiCallback moves the status to
        /// NotSaved only from Saved.
        /// </summary>
        internal AnalysisSaveStatus _analysisSaveStatus;
        /// <summary>
        /// Stays null until an analysis finishes with _initialImage set, or until OpenAnalysis
        /// loads one. While it is non-null, a new region drag cannot start and the save and export
        /// handlers are active.
        /// </summary>
        private Analysis _analysis;
        private bool _selectingArea;
        private AnalysisType _analysisType;
        /// <summary>
        /// Set after enhancement. It makes analysis work on an encoded copy of the displayed image
        /// and makes a database save write a new image file first.
        /// </summary>
        private bool _imageModified;
        private int _defaultSalience;

        private delegate void PixcavatorFacadeDelegate();
        private delegate void SaveAnalysisDelegate();
        /// <summary>
        /// Signature used to hand UpdateUiCallback to the dispatcher from the analysis thread.
        /// </summary>
        private delegate void UpdateUi();

        /// <summary>
        /// Hooks PreviewMouseUp on the whole window, so releasing the button outside the image
        /// still ends a drag.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            ResultListBox.DataContext = pixObjects;
            PreviewMouseUp += MainWindow_PreviewMouseUp;
        }

        /// <summary>
        /// Finishes a drag. The rectangle is dropped only when both sides are under 10 display
        /// units, so a 5 x 40 strip is kept as a region. Dropping it goes through ClearRegion,
        /// which also discards current results.
        /// </summary>
        void MainWindow_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_selectingArea)
            {
                _selectingArea = false;

                // Ensure that only a meaningful rectangle is considered.
                if (_selectedArea.Width < 10 && _selectedArea.Height < 10)
                    ClearRegion();
                else
                {
                    _analysisType = AnalysisType.RoiAnalysis;
                    ClearRegionButton.IsEnabled = true;
                }

                // Update the label that indicate the approximate processing time.
                SetApproxTimeLabel();
            }
        }

        // Forces all the objects on the canvas to be visible.
        private void OnMarkAllClick(object sender, RoutedEventArgs e)
        {
            foreach (PixObject item in pixObjects)
                item.ObjectVisible = true;
        }

        // Forces all light objects on the canvas to be visible.
        private void OnMarkLight(object sender, RoutedEventArgs e)
        {
            foreach(PixObject item in pixObjects)
                item.ObjectVisible = (item.Type == PixObjectType.Light);
        }

        // Forces all dark objects on the canvas to be visible.
        private void OnMarkDark(object sender, RoutedEventArgs e)
        {
            foreach (PixObject item in pixObjects)
                item.ObjectVisible = (item.Type == PixObjectType.Dark);
        }

        // Clears the current analysis result and hides all the objects on the canvas.
        private void OnUnmarkAll(object sender, RoutedEventArgs e)
        {
            // Hides every object and sets Birth to 1000 on each. Objects stay in the list, so
            // OnMarkAll can show them again.
            foreach (PixObject item in pixObjects)
            {
                item.ObjectVisible = false;
                item.Birth = 1000;
            }
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // Loads an existing analysis result from the database.
        internal void OpenAnalysis(long analysisId)
        {
            // Reads the stored analysis together with its objects, and forces its type to complete
            // so the save and export handlers accept it.
            _analysis = DataManager.ReadAnalysis(analysisId, true);
            _analysis.Type = AnalysisType.CompleteAnalysis;
            // Setting these boxes triggers OnCommonTextChanged, which moves the matching sliders.
            txtArea.Text = _analysis.Size.ToString();
            txtContrast.Text = _analysis.Contrast.ToString();

            foreach (PixObject item in _analysis.Objects)
            {
                // Each object must be bound to this window's canvas and image before DrawShape, so
                // its shape appears over this view.
                item.DrawingCanvas = DrawingPanel;
                item.ImageControl = ImageView;
                item.DrawShape();
                pixObjects.Add(item);
                item.PropertyChanged += new PropertyChangedEventHandler(pixObject_PropertyChanged);
            }
            // The summary uses the stored dark and light counts, not a recount of the loaded
            // objects.
            SetResultLabelText(_analysis.DarkObjects + _analysis.LightObjects, _analysis.DarkObjects, _analysis.LightObjects);
        }

        /// <summary>
        /// Database record of the displayed image. It is null after opening through the file
        /// dialog, and then UpdateUiCallback builds no Analysis, so results cannot be saved to the
        /// database.
        /// </summary>
        internal DbImage _initialImage = null;

        // Loads an image and initializes all UI parameters.
        internal void OpenImage(string imagePath)
        {
            // Load the image into the Image component.
            Uri uri = new Uri(imagePath);
            // The frame's decoder supplies the container format that every later encoder reuses.
            BitmapFrame bmpFrame = BitmapFrame.Create(uri);
            ImageView.Source = bmpFrame;

            // Clear the collection of objects.
            ClearCollection();

            _imagePath = imagePath;
            Title = Path.GetFileName(imagePath) + " - cellCounter";
            _areaMax = Math.Round(0.15 * bmpFrame.Height * bmpFrame.Width);
            btnAnalyze.IsEnabled = true;
            btnAnalyze2.IsEnabled = true;
            _containerFormat = bmpFrame.Decoder.CodecInfo.ContainerFormat;
            int areaInit = 0;

            // Default saliency is 40 per 2500 pixels. A 1000 x 800 image gives 800000 / 2500 * 40
            // = 12800, which is shown on the radio button.
            _defaultSalience = (int)Math.Round((double)bmpFrame.PixelHeight * (double)bmpFrame.PixelWidth / 2500 * 40);

            // Initialize the UI controls.
            txtArea.Text = Convert.ToString(areaInit);
            // The slider and box handlers round-trip zero exactly: FromSlider(0, 0, 255) and
            // ToSlider(0, 0, _areaMax) both give 0. _areaMax is set above so the area mapping
            // already has its range.
            sliderContrast.Value = 0;
            DefaultSaliencyRadioButton.Content = string.Format("Default ({0})", Convert.ToString(_defaultSalience));
            sliderArea.IsEnabled = true;
            sliderContrast.IsEnabled = true;
            ResultLabel.Content = "The image has not been analyzed yet.";
            RegionLabel.Content = "Region: Entire Image";
            RegionStackPanel.Visibility = Visibility.Visible;
            SetApproxTimeLabel();
            AnalysisTimeLabel.Visibility = Visibility.Visible;

            // Reset the analysis type and clear up any region reference.
            _analysisType = AnalysisType.CompleteAnalysis;

            // A rectangle left from the previous image would otherwise stay on screen.
            if (SelectionPanel.Children.Contains(_selectedArea))
                SelectionPanel.Children.Remove(_selectedArea);

            // Calculate the initial scale factor.
            double widthScaleFactor = ImageView.Width / bmpFrame.PixelWidth;
            double heightScaleFactor = ImageView.Height / bmpFrame.PixelHeight;

            // NaN comparisons are false, so when the view size is unset and either ratio is NaN,
            // the height branch is taken. Otherwise the side with the larger ratio is pinned to
            // the scroll viewer.
            if (widthScaleFactor > heightScaleFactor)
                ImageView.Width = ImageViewScrollViewer.ActualWidth;
            else
                ImageView.Height = ImageViewScrollViewer.ActualHeight;
            SetScaleFactor();

            SizeLabel.Content = string.Format("Image size (width x height): {0} x {1}", bmpFrame.PixelWidth, bmpFrame.PixelHeight);
        }

        // Display the enhance image window and apply the image transformations selected by the user in the preview.
        private void OnEnhanceImage(object sender, RoutedEventArgs e)
        {
            // A null result means nothing was applied, and the displayed image is left unchanged.
            EnhanceImageWindow enhanceImageWnd = new EnhanceImageWindow();
            BitmapFrame bmpFrame = enhanceImageWnd.GetEnhancedImage(_imagePath);

            if (bmpFrame == null)
                return;

            // Update the UI with the resulting image.
            ImageView.Source = bmpFrame;
            // The flag persists until a database save writes the modified image, so later analyses
            // keep using an encoded copy.
            _imageModified = true;
        }

        // Opens an image and initializes all the UI data.
        private void OnOpenImage(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDlg = new OpenFileDialog();
            openFileDlg.DefaultExt = ".tif";
            openFileDlg.Filter = "All Image Files|*.tif;*.tiff;*.bmp;*.png;*.jpg;*.jpeg;*.gif;*.stk";
            bool? result = openFileDlg.ShowDialog();

            // A cancelled dialog keeps the status of the analysis on screen.
            if (result == true)
            {
                // The status is set before OpenImage, and _initialImage is cleared after it, so an
                // image opened from disk is never tied to a database record.
                _analysisSaveStatus = AnalysisSaveStatus.NotRequired;
                OpenImage(openFileDlg.FileName);
                _initialImage = null;
            }
        }

        // Clears the analysis region.
        private void ClearRegionLink_Click(object sender, RoutedEventArgs e)
        {
            ClearRegion();
        }
        /// <summary>
        /// Besides resetting the region, discards all objects and the current analysis, and marks
        /// the status Saved so closing does not prompt. MainWindow_PreviewMouseUp also calls it for
        /// drags too small to count.
        /// </summary>
        private void ClearRegion()
        {
            // Reset the analysis type and clear up any region reference.
            RegionLabel.Content = "Region: Entire Image";
            _analysisType = AnalysisType.CompleteAnalysis;

            if (SelectionPanel.Children.Contains(_selectedArea))
                SelectionPanel.Children.Remove(_selectedArea);

            // Clear the collection of objects.
            foreach (PixObject item in pixObjects)
                item.DestroyShape();

            pixObjects.Clear();
            _analysisSaveStatus = AnalysisSaveStatus.Saved;
            _analysis = null;
            ClearRegionButton.IsEnabled = false;
            ResultLabel.Content = "The image has not been analyzed yet.";
            SetApproxTimeLabel();
        }

        /// <summary>
        /// Zooms by e.Delta / 5 in integer division, so a wheel step of 120 adds 24 units to both
        /// width and height. Steps that would take either side under 50 are ignored.
        /// </summary>
        private void ImageView_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {

            // Calculate the zoom percentage.
            double width = ImageView.ActualWidth + (e.Delta / 5);
            double height = ImageView.ActualHeight + (e.Delta / 5);

            if (width < 50 || height < 50)
                return;
            ImageView.Width = width;
            ImageView.Height = height;

            SetScaleFactor();
        }

        // Compute the new scale factor and update the label text.
        private void SetScaleFactor()
        {
            BitmapFrame bmp = ImageView.Source as BitmapFrame;
            ScaleFactorLabel.Content = string.Format("Scale Factor: {0}%", (int)(Math.Sqrt(
                ((double.IsNaN(ImageView.Width) ? ImageViewScrollViewer.ActualWidth : ImageView.Width) *
                (double.IsNaN(ImageView.Height) ? ImageViewScrollViewer.ActualHeight : ImageView.Height)) /
                (bmp.PixelWidth * bmp.PixelHeight)) * PARAM_RESOLUTION));
        }

        /// <summary>
        /// Reads one line as an integer. Int32.MinValue marks both end of stream and unparseable
        /// text, so a line holding that exact value reads as a failure too.
        /// </summary>
        private int GetNextInt(StreamReader streamReader)
        {
            string line = streamReader.ReadLine();
            if (line == null)
                return Int32.MinValue;
            int val = Int32.MinValue;
            try { val = Int32.Parse(line); }
            catch { val = Int32.MinValue; }
            return val;
        }

        /// <summary>
        /// Sets a PixObject property by name through reflection from the next line of the reader.
        /// For an array-typed property it reads two more lines and stores a three-element int
        /// array. The first failed read returns false, and the property is then left unset.
        /// </summary>
        private bool SetIntProperty(PixObject obj, string propertyName, StreamReader streamReader)
        {
            int val = GetNextInt(streamReader);
            if (val == Int32.MinValue)
                return false;
            object[] index = null;
            var objValue = (object)val;
            var objType = typeof(PixObject);
            PropertyInfo pInfo = objType.GetProperty(propertyName);
            if (pInfo.PropertyType.IsArray)
            {
                // we only support int[3]
                int val1 = GetNextInt(streamReader);
                if (val1 == Int32.MinValue)
                    return false;
                int val2 = GetNextInt(streamReader);
                if (val2 == Int32.MinValue)
                    return false;
                int[] array = new int[] { val, val1, val2 };
                // An empty index array marks the property as non-indexed for SetValue.
                index = new object[0];
                objValue = array;
            }

            pInfo.SetValue(obj, objValue, index);
            return true;
        }

        private void OnSaveAnalysis(object sender, RoutedEventArgs e)
        {
            SaveAnalysis(false);
        }

        /// <summary>
        /// Saves only complete analyses. A modified image is first written beside the original with
        /// a timestamp suffix and inserted as a new database image, and the analysis is pointed at
        /// it. The insert then runs on a worker thread, and completion arrives through the callback
        /// chosen by closeForm.
        /// </summary>
        private void SaveAnalysis(bool closeForm)
        {
            if (_analysis == null)
                return;

            if (_analysis.Type != AnalysisType.CompleteAnalysis)
            {
                MessageBox.Show("Partial analysis cannot be saved into the database. Please analyse the entire image first.",
                    "Save Analysis", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }


            if (_imageModified)
            {
                MessageBoxResult result = MessageBox.Show("cellCounter has detected that the image has been modified before the analysis. " +
                    "A new image will be written into the database and the current analysis will be associated with the new image. " +
                    "Do you want to proceed?",
                    "Save Analysis",
                    MessageBoxButton.YesNo);

                if (result != MessageBoxResult.Yes)
                    return;

                // Create the image on the disk first.
                BitmapEncoder bmpEncoder = BitmapEncoder.Create(_containerFormat);
                bmpEncoder.Frames.Add(ImageView.Source as BitmapFrame);
                
                DateTime dt = DateTime.Now;
                // Month, day, year, hour, minute and second are joined without zero padding. Two
                // saves in the same second produce the same name, and FileMode.Create then
                // overwrites the first file.
                string timestamp = string.Format("{0}.{1}.{2}_{3}.{4}.{5}", dt.Month.ToString(), dt.Day.ToString(), dt.Year.ToString(), dt.Hour.ToString(), dt.Minute.ToString(), dt.Second.ToString());

                string fileName = System.IO.Path.GetDirectoryName(_imagePath) + "\\" +
                    System.IO.Path.GetFileNameWithoutExtension(_imagePath) + "_" + timestamp + System.IO.Path.GetExtension(_imagePath);

                FileStream fileStr = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
                bmpEncoder.Save(fileStr);
                fileStr.Close();

                // Insert the image data into the database.
                DbImage dbImage = new DbImage(long.MinValue, fileName, Path.GetFileName(fileName), String.Empty, _initialImage.ParentAlbum);
                DataManager.InsertImage(dbImage);
                _initialImage = dbImage;
                _analysis.ImageId = dbImage.Id;
                _imageModified = false;
            }
            // The progress maximum counts only visible objects.
            int objCount = 0;
            foreach (PixObject item in pixObjects)
            {
                if(item.ObjectVisible) objCount +=1;
            }
            // set up progress monitor
            ProgressWindow progressWnd = new ProgressWindow();
            progressWnd.Owner = this;
            progressWnd.ProgressBar.IsIndeterminate = false;
            progressWnd.ProgressBar.Maximum = objCount;
            progressWnd.ProgressBar.Value = 0;
            progressWnd.Show();
            // Insert the analysis data into the database.
            DataManager.advancePositionMethod = progressWnd.AdvanceProgressBarPosition;

            DataManager.AnalysisToSave = _analysis;
            // Both callbacks pass their work to the dispatcher, so UI updates run on the window's
            // thread whichever thread raises them.
            DataManager.AnalysisCompleteCallback = closeForm == true ? 
                new AnalysisCompleteDelegate(SaveAnalysisCloseCallback) : new AnalysisCompleteDelegate(SaveAnalysisCallback);

            Thread t = new Thread(DataManager.InsertAnalysis);
            t.Start();
        }

        /// <summary>
        /// Prompts only when there is an unsaved complete analysis. Yes cancels this close and
        /// starts a save whose callback marks the status Saved and calls Close again. That second
        /// call passes the first check here, so the window closes without a second prompt.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_analysisSaveStatus != AnalysisSaveStatus.NotSaved)
                return;

            if (_analysis == null || _analysis.Type != AnalysisType.CompleteAnalysis)
                return;

            MessageBoxResult result = MessageBox.Show("Do you want to save the analysis result before closing cellCounter?",
                "Save Analysis",
                MessageBoxButton.YesNoCancel);

            switch (result)
            {
                case MessageBoxResult.Cancel:
                    e.Cancel = true;
                    break;
                case MessageBoxResult.No:
                   break;
                case MessageBoxResult.Yes:
                    e.Cancel = true;
                    SaveAnalysis(true);
                    break;
            }
        }

        private void SaveAnalysisCloseCallback()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new AnalysisCompleteDelegate(SaveAnalysisCloseComplete));
        }

        /// <summary>
        /// The status must change before Close, or OnClosing would prompt again.
        /// </summary>
        private void SaveAnalysisCloseComplete()
        {
            _analysisSaveStatus = AnalysisSaveStatus.Saved;
            Close();
        }

        private void SaveAnalysisCallback()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new AnalysisCompleteDelegate(SaveAnalysisComplete));
        }

        /// <summary>
        /// Clearing _analysis re-enables region dragging and turns off the image and table exports
        /// until the next analysis.
        /// </summary>
        private void SaveAnalysisComplete()
        {
            _analysis = null;
            btnSaveAnalysis.IsEnabled = false;
            _analysisSaveStatus = AnalysisSaveStatus.Saved;
            MessageBox.Show("Analysis results have been successfully saved into the database.", "Save Analysis");
        }

        /// <summary>
        /// Exports the displayed image with the visible objects' contours burnt in, for complete
        /// analyses only. The suggested name adds the analysis area, contrast and a timestamp to
        /// the original file name.
        /// </summary>
        private void OnSaveImage(object sender, RoutedEventArgs e)
        {
            // Verify if an image is loaded.
            if (ImageView.Source == null || _analysis == null)
                return;

            if (_analysis != null && _analysis.Type != AnalysisType.CompleteAnalysis)
            {
                MessageBox.Show("Image cannot be saved because only partial analysis was performed on it. Please analyse the entire image first.",
                    "Save Image", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            DateTime dt = DateTime.Now;
            string timestamp = string.Format("{0}.{1}.{2}_{3}.{4}.{5}", dt.Month.ToString(), dt.Day.ToString(), dt.Year.ToString(), dt.Hour.ToString(), dt.Minute.ToString(), dt.Second.ToString());
            string fileName = string.Format("{0}\\{1}_{2}_{3}_{4}{5}", Path.GetDirectoryName(_imagePath), Path.GetFileNameWithoutExtension(_imagePath), _analysis.Size, _analysis.Contrast, timestamp, Path.GetExtension(_imagePath));
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            saveFileDlg.DefaultExt = Path.GetExtension(_imagePath);
            saveFileDlg.FileName = Path.GetFileName(fileName);
            saveFileDlg.Filter = string.Format("Original File Format (*{0})|*{0}", Path.GetExtension(_imagePath));
            bool? result = saveFileDlg.ShowDialog();

            if (result != true)
                return;

            // Renders at the source's device-independent size at 96 dpi, so contour points land on
            // the same pixels as the image drawn below.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)ImageView.Source.Width, (int)ImageView.Source.Height,
                96, 96, PixelFormats.Default);
            DrawingVisual vis = new DrawingVisual();
            DrawingContext context = vis.RenderOpen();

            // Draw the image.
            context.DrawImage(ImageView.Source, new System.Windows.Rect(0, 0, ImageView.Source.Width, ImageView.Source.Height));

            // Draw the contours of each object.
            Pen linePen = new Pen(Brushes.Lime, 2);
            Pen lineRedPen = new Pen(Brushes.Red, 1);
            foreach (PixObject item in pixObjects)
            {
                // Each contour is drawn as an open polyline, with no segment from the last point
                // back to the first. Dark objects use the thin red pen, and all others use the
                // lime pen.
                if (item.Contour.Count >= 2 && item.ObjectVisible)
                {
                    Point lastPoint = item.Contour[0];
                    for (int i = 1; i < item.Contour.Count; i++)
                    {
                        Pen pen = item.Type == PixObjectType.Dark ? lineRedPen : linePen;
                        Point nextPoint = item.Contour[i];
                        context.DrawLine(pen, lastPoint, nextPoint);
                        lastPoint = nextPoint;
                    }
                }
            }
            context.Close();

            bmp.Render(vis);

            using (FileStream fileStr = new FileStream(saveFileDlg.FileName, FileMode.Create, FileAccess.ReadWrite))
            {
                BitmapEncoder bmpEncoder = BitmapEncoder.Create(_containerFormat);
                bmpEncoder.Frames.Add(BitmapFrame.Create(bmp));
                bmpEncoder.Save(fileStr);
                fileStr.Close();
            }
        }

        /// <summary>
        /// Writes every object to an XML table through ExcelExport, whether the object is visible
        /// or not. Any existing file at the chosen path is deleted first, and the file is then
        /// rebuilt from header, one line per object, and footer.
        /// </summary>
        private void OnSaveTable(object sender, RoutedEventArgs e)
        {
            // Verify if an image is loaded.
            if (pixObjects.Count == 0 || _analysis == null)
                return;

            if (_analysis.Type != AnalysisType.CompleteAnalysis)
            {
                MessageBox.Show("Table cannot be saved because only partial analysis was performed on the image. Please analyse the entire image first.",
                    "Save Table", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            DateTime dt = DateTime.Now;
            string timestamp = string.Format("{0}.{1}.{2}_{3}.{4}.{5}", dt.Month.ToString(), dt.Day.ToString(), dt.Year.ToString(), dt.Hour.ToString(), dt.Minute.ToString(), dt.Second.ToString());
            string fileName = string.Format("{0}\\{1}_{2}_{3}_{4}{5}", Path.GetDirectoryName(_imagePath), Path.GetFileNameWithoutExtension(_imagePath), _analysis.Size, _analysis.Contrast, timestamp, ".xml");
            SaveFileDialog saveFileDlg = new SaveFileDialog();
            saveFileDlg.DefaultExt = Path.GetExtension(".xml");
            saveFileDlg.FileName = Path.GetFileName(fileName);
            bool? result = saveFileDlg.ShowDialog();

            if (result != true)
                return;

            File.Delete(saveFileDlg.FileName);
            StreamWriter sw = new StreamWriter(saveFileDlg.FileName);
            sw.Write(ExcelExport.GetHeader(pixObjects.Count + 1));
            foreach (PixObject pixObject in pixObjects)
                sw.Write(ExcelExport.GetLine(pixObject));
            sw.Write(ExcelExport.GetFooter());
            sw.Close();
        }

        // Initiate the analysis.
        private void btnAnalyze_Click(object sender, RoutedEventArgs e)
        {
            // Make sure that the image size is within allowable limits.
            BitmapFrame bmpFrame = ImageView.Source as BitmapFrame;
            double width = bmpFrame.PixelWidth;
            double height = bmpFrame.PixelHeight;
            // For a region, the size limit and the crop both use the pixel corners recorded while
            // dragging.
            if (_analysisType == AnalysisType.RoiAnalysis)
            {
                width = Math.Abs(_actualSelectedAreaTopLeft.X - _actualSelectedAreaBottomRight.X);
                height = Math.Abs(_actualSelectedAreaTopLeft.Y - _actualSelectedAreaBottomRight.Y);
            }

            double size = (width * height);

            // The limit is on pixel count. A 1600 x 1200 image (1,920,000) passes, and 1920 x 1080
            // (2,073,600) is rejected.
            if (size > 2000000)
            {
                MessageBox.Show("The image is too large for analysis. The total number of pixels must not exceed 2,000,000.",
                    "Analysis", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string inputFile = null;
            if (_imageModified || _analysisType == AnalysisType.RoiAnalysis)
            {
                // If the image has been modified, create a temporary image file to be analyzed.
                string tempFile = Path.GetTempFileName();
                inputFile = tempFile + System.IO.Path.GetExtension(_imagePath);
                File.Delete(tempFile);

                // Crop the image if image analysis is enabled.
                CroppedBitmap croppedBmp = null;

                if (_analysisType == AnalysisType.RoiAnalysis)
                {
                    // A zero source size falls back to a ratio of 1, so the divisions below never
                    // divide by zero.
                    double heightScaleFactor = ImageView.Source.Height == 0 ?
                        1 : ImageView.ActualHeight / (ImageView.Source as BitmapFrame).PixelHeight;
                    double widthScaleFactor = ImageView.Source.Width == 0 ?
                        1 : ImageView.ActualWidth / (ImageView.Source as BitmapFrame).PixelWidth;

                    // The overlay's display position and size are divided by the scale ratios to
                    // get the crop rectangle in image pixels.
                    int x = (int)((double)_selectedArea.GetValue(Canvas.LeftProperty) / widthScaleFactor);
                    int y = (int)((double)_selectedArea.GetValue(Canvas.TopProperty) / heightScaleFactor);
                    int cropWidth = (int)(_selectedArea.Width / widthScaleFactor);
                    int cropHeight = (int)(_selectedArea.Height / heightScaleFactor);

                    croppedBmp = new CroppedBitmap((BitmapSource)ImageView.Source, new Int32Rect(x, y, cropWidth, cropHeight));
                }

                // Save the image to the temporary file.
                FileStream fileStr = new FileStream(inputFile, FileMode.Create, FileAccess.ReadWrite);
                BitmapEncoder bmpEncoder = BitmapEncoder.Create(_containerFormat);
                bmpEncoder.Frames.Add(_analysisType == AnalysisType.CompleteAnalysis ? ImageView.Source as BitmapFrame :
                    BitmapFrame.Create(croppedBmp));
                bmpEncoder.Save(fileStr);
                fileStr.Close();
            }
            else
                inputFile = _imagePath;

            // Build the temporary files for the output.
            string outputFile = Path.GetTempFileName();
            string outputPointsFile = Path.GetTempFileName();

            // Set up the analysis parameters.
            PixcavatorFacade.inputFile = inputFile;
            PixcavatorFacade.outputFile = outputFile;
            PixcavatorFacade.outputPointsFile = outputPointsFile;
            // The boxes are read as OnCommonTextChanged reads them, so a fraction such as "1.5"
            // is rounded to a whole value.
            PixcavatorFacade.area = Convert.ToInt32(double.Parse(txtArea.Text));
            PixcavatorFacade.contrast = Convert.ToInt32(double.Parse(txtContrast.Text));
            PixcavatorFacade.roundness = 0;
            // Saliency is the image-based default when that option is checked, and 0 otherwise.
            PixcavatorFacade.saliency = (DefaultSaliencyRadioButton.IsChecked.Value == true ? _defaultSalience : 0);
            PixcavatorFacade.channel = 2;
            PixcavatorFacade.analysisComplete = Callback;

            // Dispatch the analysis in a separate thread.
            Thread thread = new Thread(PixcavatorFacade.Analysis);
            // The callback's Dispatcher.Invoke waits for the UI thread to pump messages, which
            // first happens inside ShowDialog below, so _progressWnd is assigned before
            // UpdateUiCallback closes it.
            thread.Start();

            // Display the progress monitor.
            _progressWnd = new ProgressWindow();
            _progressWnd.WorkerThread = thread;

            _progressWnd.Owner = this;
            // Blocks until UpdateUiCallback closes the window.
            _progressWnd.ShowDialog();
        }

        // Keeps the text box in step with the slider that has been moved.
        private void OnCommonValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The box's handler is detached while its text is set, so the new text does not feed
            // back into the slider. A contrast slider at 50 gives 255 * (1 - ln 51 / ln 101),
            // which rounds to 38. The null checks cover events raised before the boxes exist.
            if (sender == sliderArea && txtArea != null)
            {
                DetachEventHandler(txtArea);
                txtArea.Text = Convert.ToString(FromSlider(sliderArea.Value, 0, _areaMax));
                AttachEventHandler(txtArea);
            }

            if (sender == sliderContrast && txtContrast != null)
            {
                DetachEventHandler(txtContrast);
                txtContrast.Text = Convert.ToString(FromSlider(sliderContrast.Value, 0, 255));
                AttachEventHandler(txtContrast);
            }
        }

        // Keeps the slider in step with the text box that has been edited.
        private void OnCommonTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            double value = 0;
            // Unparseable text is replaced with "0". That re-enters this handler, which moves the
            // slider to 0, and the outer call then also uses the value 0.
            try { value = double.Parse(textBox.Text); }
            catch { textBox.Text = "0"; }

            if (sender == txtArea)
            {
                DetachEventHandler(sliderArea);
                sliderArea.Value = ToSlider(value, 0, _areaMax);
                AttachEventHandler(sliderArea);
            }

            if (sender == txtContrast)
            {
                DetachEventHandler(sliderContrast);
                sliderContrast.Value = ToSlider(value, 0, 255);
                AttachEventHandler(sliderContrast);
            }
        }

        /// <summary>
        /// Runs on the analysis thread and blocks it until UpdateUiCallback has finished on the UI
        /// thread.
        /// </summary>
        private void Callback()
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateUi(UpdateUiCallback));
        }

        void ImageView_MouseMove(object sender, MouseEventArgs e)
        {
            // Display coordinates are divided by the view-to-pixel ratios. At a ratio of 0.5, a
            // pointer at (100, 40) shows as (200, 80).
            Point mousePoint = e.GetPosition(ImageView);

            double heightScaleFactor = ImageView.Source.Height == 0 ?
                1 : ImageView.ActualHeight / (ImageView.Source as BitmapFrame).PixelHeight;
            double widthScaleFactor = ImageView.Source.Width == 0 ?
                1 : ImageView.ActualWidth / (ImageView.Source as BitmapFrame).PixelWidth;

            int actualXCoord = (int)(mousePoint.X / widthScaleFactor);
            int actualYCoord = (int)(mousePoint.Y / heightScaleFactor);
            CoordinatesLabel.Content = string.Format("Mouse Position: ({0}, {1})", actualXCoord, actualYCoord);

            if (_selectingArea)
            {
                double deltaWidth = mousePoint.X - _selectedPoint.X;
                double deltaHeight = mousePoint.Y - _selectedPoint.Y;
                // The overlay's origin is the smaller of the anchor and pointer on each axis, so
                // dragging up or left still gives a positive width and height.
                _selectedArea.SetValue(Canvas.LeftProperty, deltaWidth < 0 ? mousePoint.X : _selectedPoint.X);
                _selectedArea.SetValue(Canvas.TopProperty, deltaHeight < 0 ? mousePoint.Y : _selectedPoint.Y);
                _selectedArea.Width = Math.Abs(deltaWidth);
                _selectedArea.Height = Math.Abs(deltaHeight);

                // The corners are ordered so that the first is always the top-left in image pixels,
                // whichever way the drag goes.
                int x1 = deltaWidth < 0 ? (int)(mousePoint.X / widthScaleFactor) :
                    (int)(_selectedPoint.X / widthScaleFactor);
                int y1 = deltaHeight < 0 ? (int)(mousePoint.Y / heightScaleFactor) :
                    (int)(_selectedPoint.Y / heightScaleFactor);

                int x2 = deltaWidth < 0 ? (int)(_selectedPoint.X / widthScaleFactor) :
                    (int)(mousePoint.X / widthScaleFactor);
                int y2 = deltaHeight < 0 ? (int)(_selectedPoint.Y / heightScaleFactor) :
                    (int)(mousePoint.Y / heightScaleFactor);

                _actualSelectedAreaTopLeft.X = x1;
                _actualSelectedAreaTopLeft.Y = y1;
                _actualSelectedAreaBottomRight.X = x2;
                _actualSelectedAreaBottomRight.Y = y2;
                RegionLabel.Content = string.Format("Region: Rectangle ({0}, {1}) - ({2}, {3})", x1, y1, x2, y2);

                // Update the processing time label.
                SetApproxTimeLabel();
            }
        }

        /// <summary>
        /// Reads the analysis output back. Each object takes nine properties from the output file,
        /// then ContourCount x,y pairs from the points file. Reading stops at the first failed
        /// property read, dropping that partly read object, or when the list reaches
        /// DataManager.MaxObjectsForAnalysis. Objects are numbered from 1.
        /// </summary>
        private void UpdateUiCallback()
        {
            // Open the output files and read the analysis result.
            ClearCollection();
            StreamReader sr = new StreamReader(PixcavatorFacade.outputFile);
            StreamReader srPoints = new StreamReader(PixcavatorFacade.outputPointsFile);

            int nloR = 0;
            int ndoR = 0;
            int noOfObjects = 1;

            int maxObjects = DataManager.MaxObjectsForAnalysis;

            double heightScaleFactor = ImageView.Source.Height == 0 ?
                1 : ImageView.ActualHeight / (ImageView.Source as BitmapFrame).PixelHeight;
            double widthScaleFactor = ImageView.Source.Width == 0 ?
                1 : ImageView.ActualWidth / (ImageView.Source as BitmapFrame).PixelWidth;

            // Calculate the offsets for cropped images.
            int xOffset = _analysisType == AnalysisType.CompleteAnalysis ? 0 :
                    (int)((double)_selectedArea.GetValue(Canvas.LeftProperty) / widthScaleFactor);
            int yOffset = _analysisType == AnalysisType.CompleteAnalysis ? 0 :
                    (int)((double)_selectedArea.GetValue(Canvas.TopProperty) / heightScaleFactor);

            do
            {
                PixObject pixObject = new PixObject(DrawingPanel, ImageView);

                if (!SetIntProperty(pixObject, "Birth", sr))
                    break;
                if (!SetIntProperty(pixObject, "Dim", sr))
                    break;
                if (!SetIntProperty(pixObject, "Frame", sr))
                    break;
                if (!SetIntProperty(pixObject, "Integral", sr))
                    break;
                if (!SetIntProperty(pixObject, "Length", sr))
                    break;
                if (!SetIntProperty(pixObject, "TotalIntegral", sr))
                    break;
                if (!SetIntProperty(pixObject, "Death", sr))
                    break;
                if (!SetIntProperty(pixObject, "Curvature", sr))
                    break;
                if (!SetIntProperty(pixObject, "ContourCount", sr))
                    break;

                pixObject.Number = noOfObjects++;
                for (int i = 0; i < pixObject.ContourCount; i++)
                {
                    int valueX = GetNextInt(srPoints);
                    int valueY = GetNextInt(srPoints);
                    Point point = new Point(valueX + xOffset, valueY + yOffset);
                    pixObject.Contour.Add(point);
                }

                pixObject.CalculateProperties();

                // Every object that is not Dark is counted as light.
                if (pixObject.Type == PixObjectType.Dark)
                    ndoR++;
                else
                    nloR++;

                pixObjects.Add(pixObject);
                pixObject.PropertyChanged += new PropertyChangedEventHandler(pixObject_PropertyChanged);
            } while (pixObjects.Count != maxObjects);

            PixcavatorFacade.ndoR = ndoR;
            PixcavatorFacade.nloR = nloR;

            sr.Close();
            srPoints.Close();

            // Erase the temporary output files, and the input file where one was written for a
            // modified image or a region.
            File.Delete(PixcavatorFacade.outputFile);
            File.Delete(PixcavatorFacade.outputPointsFile);
            // The input file is deleted only when it was the encoded copy, never the user's image.
            if (PixcavatorFacade.inputFile != _imagePath)
                File.Delete(PixcavatorFacade.inputFile);

            SetResultLabelText(PixcavatorFacade.ndoR + PixcavatorFacade.nloR, PixcavatorFacade.ndoR, PixcavatorFacade.nloR);
            ClearRegionButton.IsEnabled = true;

            // An Analysis record is built only for images that came from the database. It shares
            // the live pixObjects collection.
            if (_initialImage != null)
            {
                _analysis = new Analysis();
                _analysis.Type = _analysisType;
                _analysis.ImageId = _initialImage.Id;
                _analysis.Size = PixcavatorFacade.area;
                _analysis.Contrast = PixcavatorFacade.contrast;
                _analysis.Roundness = PixcavatorFacade.roundness;
                _analysis.Saliency = PixcavatorFacade.saliency;
                _analysis.LightObjects = PixcavatorFacade.nloR;
                _analysis.DarkObjects = PixcavatorFacade.ndoR;
                _analysis.TimeStamp = DateTime.Now;
                _analysis.Objects = pixObjects;
                btnSaveAnalysis.IsEnabled = true;
            }

            // Only a previously saved state becomes NotSaved, so an image opened from disk, which
            // is in the NotRequired state, never triggers the close prompt.
            if (_analysisSaveStatus == AnalysisSaveStatus.Saved)
                _analysisSaveStatus = AnalysisSaveStatus.NotSaved;

            _progressWnd.Close();
        }


        /// <summary>
        /// Recounts only visible objects. After any visibility toggle the summary shows visible
        /// counts, whereas the analysis itself reports all objects found.
        /// </summary>
        void pixObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "ObjectVisible")
                return;

            int noOfLightObjects = 0;
            int noOfDarkObjects = 0;

            foreach (PixObject item in pixObjects)
            {
                if (item.ObjectVisible)
                {
                    if (item.Type == PixObjectType.Dark)
                        noOfDarkObjects += 1;
                    else
                        noOfLightObjects += 1;
                }
            }
            SetResultLabelText(noOfLightObjects + noOfDarkObjects, noOfDarkObjects, noOfLightObjects);
        }

        private void ClearCollection()
        {
            foreach (PixObject item in pixObjects)
                item.DestroyShape();
            pixObjects.Clear();
        }

        /// <summary>
        /// Maps a value onto slider steps 0 to 100 on a logarithmic scale, returning 0 when the
        /// range is empty, as it is before an image is loaded. For 38 of 255: 1 - 38/255 = 0.851,
        /// exp(ln 101 * 0.851) - 1 is about 49.8, which rounds to 50, and 100 - 50 = 50, matching
        /// FromSlider(50).
        /// </summary>
        double ToSlider(double value, double minValue, double maxValue)
        {
            if (maxValue == 0)
                return 0;
            double realValueSegment = maxValue - minValue;
            double log = 1 - (value - minValue) / realValueSegment;
            double sliderPos = Math.Exp(Math.Log(PARAM_RESOLUTION + 1) * log) - 1;
            return (PARAM_RESOLUTION - Math.Round(sliderPos));
        }

        /// <summary>
        /// Inverse of ToSlider: 100 - sliderPos steps are turned back into a fraction of the range
        /// through ln(steps + 1) / ln 101, and the result is rounded to a whole value. Position 0
        /// gives minValue and position 100 gives maxValue.
        /// </summary>
        private double FromSlider(double sliderPos, double minValue, double maxValue)
        {
            double value = PARAM_RESOLUTION - sliderPos;
            double realValueSegment = maxValue - minValue;
            double logValue = Math.Log(value + 1) / Math.Log(PARAM_RESOLUTION + 1);
            return minValue + Math.Round((1 - logValue) * realValueSegment);
        }

        // Detach the text change handler from a UI element.
        private void DetachEventHandler(object obj)
        {
            // Both checks run, so the element's runtime type picks the event to detach.
            if (obj is TextBox)
            {
                TextBox textBox = (TextBox)obj;
                textBox.TextChanged -= OnCommonTextChanged;
            }

            if (obj is Slider)
            {
                Slider slider = (Slider)obj;
                slider.ValueChanged -= OnCommonValueChanged;
            }
        }

        // Attaches the text change handler to a UI element.
        private void AttachEventHandler(object obj)
        {
            if (obj is TextBox)
            {
                TextBox textBox = (TextBox)obj;
                textBox.TextChanged += OnCommonTextChanged;
            }

            if (obj is Slider)
            {
                Slider slider = (Slider)obj;
                slider.ValueChanged += OnCommonValueChanged;
            }
        }

        /// <summary>
        /// Keeps the overlay on the same image pixels after zooming or a resize, by rebuilding its
        /// display position and size from the stored pixel corners.
        /// </summary>
        private void ImageView_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Recalculate the selectedArea width and height.
            if (_analysisType != AnalysisType.RoiAnalysis)
                return;

            double heightScaleFactor = ImageView.Source.Height == 0 ?
                1 : ImageView.ActualHeight / (ImageView.Source as BitmapFrame).PixelHeight;
            double widthScaleFactor = ImageView.Source.Width == 0 ?
                1 : ImageView.ActualWidth / (ImageView.Source as BitmapFrame).PixelWidth;

            _selectedPoint.X = _actualSelectedAreaTopLeft.X * widthScaleFactor;
            _selectedPoint.Y = _actualSelectedAreaTopLeft.Y * heightScaleFactor;

            _selectedArea.SetValue(Canvas.LeftProperty, _selectedPoint.X);
            _selectedArea.SetValue(Canvas.TopProperty, _selectedPoint.Y);
            _selectedArea.Width = (_actualSelectedAreaBottomRight.X - _actualSelectedAreaTopLeft.X) * widthScaleFactor;
            _selectedArea.Height = (_actualSelectedAreaBottomRight.Y - _actualSelectedAreaTopLeft.Y) * heightScaleFactor;
        }

        protected void ImageView_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The window's PreviewMouseUp tunnels before this handler and has already validated
            // the drag.
            _selectingArea = false;

            // In theory we should perform some manipulations here but we are
            // doing it in MouseMove handling.
        }

        protected void ImageView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A drag starts only with the left button and no current analysis. A ClearRegion or a
            // database save has to clear _analysis before a new region can be drawn.
            if (e.LeftButton == MouseButtonState.Pressed && _analysis == null)
            {
                _selectingArea = true;
                _analysisType = AnalysisType.RoiAnalysis;

                // Start selecting the analysis region.
                if (!SelectionPanel.Children.Contains(_selectedArea))
                    SelectionPanel.Children.Add(_selectedArea);

                _selectedPoint = e.GetPosition(ImageView);
                _selectedArea.SetValue(Canvas.TopProperty, _selectedPoint.Y);
                _selectedArea.SetValue(Canvas.LeftProperty, _selectedPoint.X);
                _selectedArea.Width = 0;
                _selectedArea.Height = 0;
                _selectedArea.Stroke = System.Windows.Media.Brushes.Blue;
                _selectedArea.StrokeThickness = 2;
            }

            // Place a dot on the currently selected object.
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                double heightScaleFactor = ImageView.Source.Height == 0 ?
                    1 : ImageView.ActualHeight / (ImageView.Source as BitmapFrame).PixelHeight;
                double widthScaleFactor = ImageView.Source.Width == 0 ?
                    1 : ImageView.ActualWidth / (ImageView.Source as BitmapFrame).PixelWidth;

                Point mousePoint = e.GetPosition(ImageView);

                // For a region analysis, the region's display origin is subtracted from the click
                // before distances are measured.
                mousePoint.X -= (_analysis != null && _analysis.Type == AnalysisType.RoiAnalysis) ? (double)_selectedArea.GetValue(Canvas.LeftProperty) : 0;
                mousePoint.Y -= (_analysis != null && _analysis.Type == AnalysisType.RoiAnalysis) ? (double)_selectedArea.GetValue(Canvas.TopProperty) : 0;

                double minDist = Double.MaxValue;
                PixObject pObject = null;
                foreach (PixObject item in pixObjects)
                {
                    Point scaledLocation = new Point(item.Location.X * widthScaleFactor, item.Location.Y * heightScaleFactor);
                    double dist = ((scaledLocation.X - mousePoint.X) * (scaledLocation.X - mousePoint.X)) + ((scaledLocation.Y - mousePoint.Y) * (scaledLocation.Y - mousePoint.Y));
                    if (dist < minDist)
                    {
                        minDist = dist;
                        pObject = item;
                    }
                }
                if (pObject != null)
                    pObject.ObjectVisible = !pObject.ObjectVisible;
            }
        }

        // Updates the label that displays the number of detected objects.
        private void SetResultLabelText(long total, long darkObjects, long lightObjects)
        {
            // Arguments arrive as total, dark, light but are shown as dark, light, total.
            ResultLabel.Content = string.Format("Analysis summary: {0} dark objects, {1} light objects, {2} total.",
                darkObjects, lightObjects, total);
        }

        // Calculates the amount of time (an approximation) to analyze the image or
        // image region.
        private void SetApproxTimeLabel()
        {
            BitmapFrame bmpFrame = ImageView.Source as BitmapFrame;
            double width = bmpFrame.PixelWidth;
            double height = bmpFrame.PixelHeight;

            if (_analysisType == AnalysisType.RoiAnalysis)
            {
                width = Math.Abs(_actualSelectedAreaTopLeft.X - _actualSelectedAreaBottomRight.X);
                height = Math.Abs(_actualSelectedAreaTopLeft.Y - _actualSelectedAreaBottomRight.Y);
            }

            // Estimates 40 seconds per million pixels of the image or region. A 1000 x 800 image
            // shows 32.00 seconds, and a 200 x 100 region shows 0.80.
            double time = Math.Round((40 * width * height / 1000000), 2);
            AnalysisTimeLabel.Content = string.Format("Estimated processing time: {0} seconds", time.ToString("0.00"));
        }
    }
}
