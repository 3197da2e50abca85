/*
 * Loads an image stack of channels by slices by time points from an STK file or any WPF-readable
 * image, shows one or two of its frames side by side as picked by three sliders, saves a
 * single-frame result, and runs filters on the displayed frame. OpenImage reads the dimension
 * metadata, resets the sliders and then RefreshImages looks up frames by a time-major, then slice,
 * then channel index. A filter runs through BeginInvoke on a temporary JPEG copy of the frame
 * while a modal progress window waits. Callback then marshals to UpdateUiCallback, which swaps in
 * the filtered frame and, for an image opened from the database, records a version that the next
 * save stores.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using System.Collections.ObjectModel;
using BusinessFacade;
using BusinessFacade.Model;
using StkLoader;
using Microsoft.Win32;
using System.Windows.Threading;

namespace cellViewer
{
    /// <summary>
    /// Interaction logic for 5dviewer.xaml
    /// </summary>
    public partial class cellViewerClass : System.Windows.Window
    {
        #region Fields

        /// <summary>
        /// Set while RefreshSliders resets the slider values, so the ValueChanged handlers' calls
        /// to RefreshImages return early instead of indexing _stack with half-updated values.
        /// </summary>
        bool _refreshingSliders = false;
        GuiMode _guiMode = GuiMode.TwoImage;
        ImageDisplayMode _rightImageMode = ImageDisplayMode.ShowBySlice;

        /// <summary>
        /// Their product must equal the number of frames; OpenImage otherwise falls back to
        /// treating every frame as a slice.
        /// </summary>
        int _channelsNumber;
        int _slicesNumber;
        int _timePointsNumber;

        BitmapSource[] _stack;
        Guid _containerFormat;
        string _imagePath;
        /// <summary>
        /// The database image the viewer was opened for; null for a file picked in the dialog, in
        /// which case no version history is kept and saves are not recorded in the database.
        /// </summary>
        internal DbImage _initialImage;
        /// <summary>
        /// Filter applications since the last save; they are inserted with the saved image and
        /// cleared.
        /// </summary>
        ObservableCollection<ImageVersion> _history;

        /// <summary>
        /// These five carry state from OnApplyFilterClick and Callback to UpdateUiCallback. The
        /// modal progress window keeps a second filter from starting before they are consumed.
        /// </summary>
        private string outputFileName;
        private int imageIndex;
        private CommandType commandType;
        private ProgressWindow progressWnd;
        private Exception filterError;

        /// <summary>
        /// Filter methods take no parameters; their input and output file names travel through
        /// FilterFacade.Arguments.
        /// </summary>
        private delegate void ItkLibraryMethodDelegate();
        private delegate void UpdateUi();

        #endregion


        #region Constructor

        public cellViewerClass()
        {
            InitializeComponent();

            // set initial state
            NextSlice.IsChecked = true;
            TwoImageModeButton.IsChecked = true;

            _history = new ObservableCollection<ImageVersion>();

            // Stays disabled until OpenImage has filled _stack, since a filter reads the current
            // frame from it.
            ApplyFilterMenuItem.IsEnabled = false;
        }

        #endregion


        #region Event Handlers
        
        private void OnExit(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        internal void OpenImage(string imagePath)
        {
            BitmapFrame firstFrame = null;
            Uri imageUri = new Uri(imagePath);
            if (_stack != null)
                _stack = null;

            _imagePath = imagePath;
            
            TiffPropertyLoader propertyLoader = new TiffPropertyLoader(imagePath);
            StkLoader.FileInfo[] bounds = null;

            // A null result is treated as a file holding a single plane with one channel, slice
            // and time point.
            bounds = propertyLoader.GetDimensionBounds();
            if (bounds != null)
                bounds[0].url = imagePath;

            // Several bounds entries count one frame each; a single entry gives its own image
            // count.
            int images = (bounds == null) ? 1 : (bounds.GetLength(0) > 1 ? bounds.GetLength(0) : bounds[0].nImages);
            _channelsNumber = (bounds == null) ? 1 : bounds[0].nChannels;
            _slicesNumber = (bounds == null) ? 1 : bounds[0].nSlices;
            _timePointsNumber = (bounds == null) ? 1 : bounds[0].nTimePoints;

            // Example: 2 channels times 3 slices times 1 time point is 6; a file with 10 frames
            // fails this check and becomes 10 slices, 1 channel and 1 time point.
            if ((_channelsNumber * _slicesNumber * _timePointsNumber) != images)
            {
                _slicesNumber = images;
                _channelsNumber = 1;
                _timePointsNumber = 1;
            }

            RefreshSliders(images);

            // Other formats are decoded by WPF and every decoder frame is copied; the container
            // format is kept so a save writes the same format back.
            if (!imagePath.ToUpper().Contains(".STK"))
            {
                firstFrame = BitmapFrame.Create(imageUri);
                _containerFormat = firstFrame.Decoder.CodecInfo.ContainerFormat;
                
                _stack = new BitmapFrame[firstFrame.Decoder.Frames.Count];
                for (int i = 0; i < firstFrame.Decoder.Frames.Count; i++)
                    _stack[i] = firstFrame.Decoder.Frames[i];
            }
            else
            {
                StkLoader.StkLoader stk = new StkLoader.StkLoader(bounds[0]);
                _stack = stk.Open();
                // An STK file is a TIFF, so a single plane is saved as one.
                _containerFormat = new TiffBitmapEncoder().CodecInfo.ContainerFormat;
            }

            // With every slider back at 1 this shows the first frame on the left.
            RefreshImages();

            Title = new System.IO.FileInfo(imagePath).Name + " - cellViewer";

            ApplyFilterMenuItem.IsEnabled = true;
            // A single frame leaves nothing for the right image, so one-image mode hides its
            // column.
            if (_stack.Length == 1)
                OnModeCommonChecked(OneImageModeButton, null);
            else
                OnModeCommonChecked(TwoImageModeButton, null);
        }

        private void OnOpenImage(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.DefaultExt = ".tif";
            dlg.Filter = "All Image Files|*.tif;*.tiff;*.bmp;*.png;*.jpg;*.jpeg;*.gif;*.stk";

            Nullable<bool> fileSelected = dlg.ShowDialog();

            if (fileSelected == true)
            {
                // A file picked here is not tied to a database image.
                _initialImage = null;
                OpenImage(dlg.FileName);
            }
        }

        private void OnSaveImageClick(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_stack == null)
                return;

            // Only a single frame can be written back.
            if (_stack.Length > 1)
            {
                MessageBox.Show("Saving multi-frame images is not supported in this version.", "Save Image");
            }
            else
            {
                BitmapEncoder encoder = BitmapEncoder.Create(_containerFormat);
                encoder.Frames.Add(BitmapFrame.Create(_stack[0]));

                DateTime currentTime = DateTime.Now;
                // Fields are not zero-padded, so minute 5 appears as "5"; two saves within the
                // same second give the same name and the second overwrites the first because of
                // FileMode.Create.
                string timestamp = string.Format ("{0}.{1}.{2}_{3}.{4}.{5}", currentTime.Month.ToString (),
                                                                            currentTime.Day.ToString (),
                                                                            currentTime.Year.ToString (),
                                                                            currentTime.Hour.ToString (),
                                                                            currentTime.Minute.ToString (),
                                                                            currentTime.Second.ToString ()
                                                );
                // The copy goes next to the source with the same extension, for example cells.tif
                // becomes cells_ plus the timestamp plus .tif.
                string output = System.IO.Path.GetDirectoryName (_imagePath) + "\\" + System.IO.Path.GetFileNameWithoutExtension (_imagePath) + "_" + timestamp + System.IO.Path.GetExtension (_imagePath);

                FileStream stream = new FileStream(output, FileMode.Create, FileAccess.ReadWrite);

                encoder.Save(stream);
                stream.Close();

                if (_initialImage != null)
                {
                    // A new record for the saved file, placed in the same album as the image it
                    // came from.
                    DbImage newImage = new DbImage (Int64.MinValue, output,
                                                        System.IO.Path.GetFileName (output), string.Empty, _initialImage.ParentAlbum);
                    BusinessFacade.DataManager.DataManager.InsertImage (newImage);

                    // Each pending version now points from its previous image to the file just
                    // saved.
                    foreach (ImageVersion version in _history)
                        version.NewImage = newImage;

                    BusinessFacade.DataManager.DataManager.InsertImageVersions (_history);
                    _history.Clear ();

                    // Later filters and saves chain from the saved image.
                    _initialImage = newImage;
                }
            }
        }

        /// <summary>
        /// A dimension of size 1 gets Maximum 2 and a disabled slider, so its value stays at 1
        /// while the slider still has a range.
        /// </summary>
        private void RefreshSliders(int images)
        {
            _refreshingSliders = true;

            sliderChannel.Maximum = (_channelsNumber == 1) ? 2 : _channelsNumber;
            sliderTime.Maximum = (_timePointsNumber == 1) ? 2 : _timePointsNumber;
            sliderZOrder.Maximum = (_slicesNumber == 1) ? 2 : _slicesNumber;

            sliderChannel.Value = 1;
            sliderTime.Value = 1;
            sliderZOrder.Value = 1;

            sliderChannel.IsEnabled = (_channelsNumber == 1) ? false : true;
            sliderTime.IsEnabled = (_timePointsNumber == 1) ? false : true;
            sliderZOrder.IsEnabled = (_slicesNumber == 1) ? false : true;
    
            _refreshingSliders = false;
        }

        private void RefreshSliders()
        {
            RefreshSliders(_stack.GetUpperBound(0));
        }

        private void RefreshImages()
        {
            // Do not update images now
            if (_refreshingSliders)
                return;

            int channel = (int) sliderChannel.Value;
            int timePoint = (int) sliderTime.Value;
            int zOrder = (int) sliderZOrder.Value;

            // Example: with 2 channels, 3 slices and 4 time points, t = 2, z = 3, ch = 2 gives 1*6
            // + 2*2 + 1 = 11.
            int leftIndex = (timePoint - 1) * _slicesNumber * _channelsNumber + (zOrder - 1) * _channelsNumber + (channel - 1);
            // The right image shows the same channel at the next slice (a step of one channel
            // block) or at the next time point (a step of one whole slice block).
            int offset = (_rightImageMode == ImageDisplayMode.ShowBySlice) ? _channelsNumber : _channelsNumber * _slicesNumber;
            int counter = (_rightImageMode == ImageDisplayMode.ShowBySlice) ? zOrder + 1 : timePoint + 1;
            int limit = (_rightImageMode == ImageDisplayMode.ShowBySlice) ? _slicesNumber : _timePointsNumber;
             
            LeftImage.Source = _stack[leftIndex];
            // Continuing the example by slice, counter is 4 and limit 3, so the right image is
            // left empty rather than indexing past the last slice.
            RightImage.Source = (counter > limit) ? null : _stack[leftIndex + offset];

            int secondZOrder = (_rightImageMode == ImageDisplayMode.ShowBySlice) ? zOrder + 1 : zOrder;
            int secondTimePoint = (_rightImageMode == ImageDisplayMode.ShowBySlice) ? timePoint : timePoint + 1;

            LeftImageLabel.Content = string.Format("z: {0} / {1}        t: {2} / {3}        ch: {4} / {5}",
                                                    zOrder, _slicesNumber, timePoint, _timePointsNumber, channel, _channelsNumber);
            RightImageLabel.Content = string.Format("z: {0} / {1}        t: {2} / {3}        ch: {4} / {5}",
                                                    secondZOrder, _slicesNumber, secondTimePoint, _timePointsNumber, channel, _channelsNumber);
            // Replaces the label text set just above when there is no next slice or time point.
            if (RightImage.Source == null)
                RightImageLabel.Content = "No Image";
        }

        /// <summary>
        /// Column 1 is the gap and column 2 the right image; one-image mode collapses both,
        /// two-image mode gives the gap 50 units and the right column the left column's width.
        /// </summary>
        private void RefreshGui()
        {
            switch (_guiMode)
            {
                case GuiMode.OneImage:
                    ImageGrid.ColumnDefinitions[1].Width = new GridLength(0);
                    ImageGrid.ColumnDefinitions[2].Width = new GridLength(0);
                    break;

                case GuiMode.TwoImage:
                    ImageGrid.ColumnDefinitions[1].Width = new GridLength(50);
                    ImageGrid.ColumnDefinitions[2].Width = ImageGrid.ColumnDefinitions[0].Width;
                    break;
            }
        }

        private void DetermineRightImageMode()
        {
            _rightImageMode = (NextSlice.IsChecked.Value) ? ImageDisplayMode.ShowBySlice : ImageDisplayMode.ShowByTime;
        }

        private void DetermineGuiMode()
        {
            _guiMode = (OneImageModeButton.IsChecked.Value) ? GuiMode.OneImage : GuiMode.TwoImage;
        }

        /// <summary>
        /// Makes the two toggles act as a radio pair: the one checked stays on and the other goes
        /// off. Setting IsChecked here can raise these handlers again, but once both hold their
        /// target values no further change is raised.
        /// </summary>
        private void CommonChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            NextSlice.IsChecked = (sender == NextSlice);
            NextFrame.IsChecked = (sender == NextFrame);

            DetermineRightImageMode();

            if (_stack != null)
                RefreshImages();
        }

        /// <summary>
        /// Unchecking one toggle checks the other, so exactly one stays checked.
        /// </summary>
        private void CommonUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            NextSlice.IsChecked = (sender != NextSlice);
            NextFrame.IsChecked = (sender != NextFrame);

            DetermineRightImageMode();

            if (_stack != null)
                RefreshImages();
        }

        /// <summary>
        /// Every slider handler skips refreshing until an image is loaded.
        /// </summary>
        private void OnFrameSliderValueChange(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_stack != null)
                RefreshImages();
        }

        private void OnZorderSlideValueChange(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_stack != null)
                RefreshImages();
        }
        
        private void OnTimeSliderValueChange(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_stack != null)
                RefreshImages();
        }

        private void OnChannelSliderValueChange(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_stack != null)
                RefreshImages();
        }

        /// <summary>
        /// Same radio-pair handling as CommonChecked, for the one-image and two-image toggles.
        /// </summary>
        private void OnModeCommonChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            OneImageModeButton.IsChecked = (sender == OneImageModeButton);
            TwoImageModeButton.IsChecked = (sender == TwoImageModeButton);
            DetermineGuiMode();
            RefreshGui();
        }

        private void OnModeCommonUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            OneImageModeButton.IsChecked = (sender != OneImageModeButton);
            TwoImageModeButton.IsChecked = (sender != TwoImageModeButton);
            DetermineGuiMode();
            RefreshGui();
        }

        /// <summary>
        /// GetTempFileName creates an empty file; only its name is reused with an extension
        /// appended, and the empty file is deleted. The .jpg and .bmp extensions match what is
        /// written and read here.
        /// </summary>
        private void OnApplyFilterClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ItkLibraryMethodDelegate filter = null;
            string[] args = null;

            string inputTempFileName = System.IO.Path.GetTempFileName();
            string inputFileName = inputTempFileName + ".jpg";
            File.Delete(inputTempFileName);
            string outputTempFileName = System.IO.Path.GetTempFileName();
            outputFileName = outputTempFileName + ".bmp";
            File.Delete(outputTempFileName);

            bool argsCorrect;

            // The parameter windows fill the remaining slots of args and return false when
            // cancelled, which leaves before any file is written.
            if (sender == CannyEdgeMenuItem)
            {
                args = new string[3];

                CannyEdgeParamsWnd cannyWnd = new CannyEdgeParamsWnd();
                argsCorrect = cannyWnd.GetFilterParams(ref args);

                if (!argsCorrect)
                    return;
                                
                args[0] = inputFileName;
                args[1] = outputFileName;

                filter = FilterFacade.CannyEdgeDetectionFilter;
                commandType = CommandType.CannyEdge;
            }
            if (sender == MeanMenuItem)
            {
                args = new string[2];
                
                args[0] = inputFileName;
                args[1] = outputFileName;

                filter = FilterFacade.MeanImageFilter;
                commandType = CommandType.Mean;
            }
            if (sender == MedianMenuItem)
            {
                args = new string[2];

                args[0] = inputFileName;
                args[1] = outputFileName;

                filter = FilterFacade.MedianImageFilter;
                commandType = CommandType.Median;
            }
            if (sender == BlurringMenuItem)
            {
                args = new string[4];

                BlurringParamsWnd blurringWnd = new BlurringParamsWnd();
                argsCorrect = blurringWnd.GetFilterParams(ref args);
                if (!argsCorrect)
                    return;

                args[0] = inputFileName;
                args[1] = outputFileName;

                filter = FilterFacade.DiscreteGaussianImageFilter;
                commandType = CommandType.Blurring;
            }
            if (sender == RotationMenuItem)
            {
                args = new string[3];

                RotationParamsWnd rotationWnd = new RotationParamsWnd();
                argsCorrect = rotationWnd.GetFilterParams(ref args);
                    if (!argsCorrect)
                        return;

                args[0] = inputFileName;
                args[1] = outputFileName;

                filter = FilterFacade.RotationFilter;
                commandType = CommandType.Rotation;
            }
			if (sender == ComputeFftMenuItem)
            {
                args = new string[3];
                
                args[0] = inputFileName;
                args[1] = outputFileName;

                filter = FilterFacade.FFTImageFilter;
                commandType = CommandType.Fft;
            }
			      
            // A sender matching no filter item does nothing.
            if (filter == null)
				return;

            var fs = new FileStream(inputFileName, FileMode.Create, FileAccess.ReadWrite);
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            // Highest quality keeps JPEG loss on the filter's input low.
            encoder.QualityLevel = 100;

            int channel = (int)sliderChannel.Value;
            int timePoint = (int)sliderTime.Value;
            int zOrder = (int)sliderZOrder.Value;

            // The same index as the left image, so the filter works on the displayed frame; it is
            // kept for UpdateUiCallback.
            imageIndex = (timePoint - 1) * _slicesNumber * _channelsNumber + (zOrder - 1) * _channelsNumber + (channel - 1);

            encoder.Frames.Add (BitmapFrame.Create (_stack[imageIndex]));
            encoder.Save (fs);

            fs.Close();

            // Callback reads Arguments[0] back to delete the input file.
            FilterFacade.Arguments = args;
            // BeginInvoke runs the filter on a thread-pool thread, and Callback runs there too; the
            // filter is handed on for its EndInvoke. ShowDialog blocks here until UpdateUiCallback
            // closes the window. progressWnd is assigned before ShowDialog pumps the dispatcher,
            // so the queued callback sees it.
            filter.BeginInvoke(new AsyncCallback(Callback), filter);

            progressWnd = new ProgressWindow();
            progressWnd.Owner = this;
            progressWnd.ShowDialog();
        }

        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke. Closing the progress window returns
        /// ShowDialog in OnApplyFilterClick.
        /// </summary>
        private void UpdateUiCallback()
        {
            progressWnd.Close();

            // A filter that failed leaves the frame as it was.
            if (filterError != null)
            {
                MessageBox.Show(filterError.Message, "Apply Filter", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Only the filtered frame is replaced, read back from the bitmap the filter wrote.
            // It is loaded whole, so the temporary file can be deleted.
            _stack[imageIndex] = BitmapFrame.Create(new Uri (outputFileName), BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            File.Delete(outputFileName);

            // Only the left image is set here.
            LeftImage.Source = _stack[imageIndex];

            // Versions are kept only for a database image; NewImage is filled in when the result
            // is saved.
            if (_initialImage != null)
            {
                ImageVersion version = new ImageVersion();
                version.PreviousImage = _initialImage;
                version.Time = DateTime.Now;
                version.AppliedCommand = new Command (commandType);
                _history.Add (version);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it touches no controls itself; Dispatcher.Invoke blocks
        /// it until UpdateUiCallback has finished.
        /// </summary>
        private void Callback(IAsyncResult ar)
        {
            // EndInvoke rethrows an error of the filter, which UpdateUiCallback then shows. The
            // filter's input file is no longer needed either way.
            filterError = null;
            try
            {
                ((ItkLibraryMethodDelegate)ar.AsyncState).EndInvoke(ar);
            }
            catch (Exception ex)
            {
                filterError = ex;
            }
            File.Delete(FilterFacade.Arguments[0]);

            this.Dispatcher.Invoke(DispatcherPriority.Normal,
                            new UpdateUi(UpdateUiCallback));
        }

        #endregion

    }
}
