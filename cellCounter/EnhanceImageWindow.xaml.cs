/*
 * Shows a modal dialog that previews gamma, saturation, colour-balance, brightness and contrast
 * adjustments to an image file and returns the adjusted image. GetEnhancedImage stores the file
 * name, shows the image in both panes and blocks in ShowDialog. Each slider change reruns
 * ApplyFilter on a reduced copy for the preview. OK reruns it at full size into _newSource, which
 * GetEnhancedImage then returns.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace cellCounter {

    /// <summary>
    /// Interaction logic for EnhanceImageWindow.xaml
    /// </summary>
    public partial class EnhanceImageWindow : Window {

        private string _originalFileName;
        private string _tempFileName;
        private BitmapFrame _newSource;

        public EnhanceImageWindow() {
            InitializeComponent();
        }

        /// <summary>
        /// Returns null after Cancel, or if the window is closed without OK before any OK.
        /// </summary>
        public BitmapFrame GetEnhancedImage(string fileName) {
            _originalFileName = fileName;
            BitmapFrame source = BitmapFrame.Create(new Uri(fileName));
            OriginalImage.Source = source;
            NewImage.Source = source;
            ShowDialog();
            return _newSource;
        }

        /// <summary>
        /// Resets every slider and restores the unfiltered image in the preview pane.
        /// </summary>
        private void OnSetDefaultValue(object sender, RoutedEventArgs e) {
            BrightnessSlider.Value = 0;
            ContrastSlider.Value = 0;
            SaturationSlider.Value = 0;
            GammaCorrectionSlider.Value = 1.75;
            ColorBalanceRSlider.Value = 0;
            ColorBalanceGSlider.Value = 0;
            ColorBalanceBSlider.Value = 0;
            NewImage.Source = OriginalImage.Source;
        }

        /// <summary>
        /// Uses ApplyFilter's default, so the returned image keeps the original dimensions.
        /// </summary>
        private void OnOK(object sender, RoutedEventArgs e) {
            _newSource = BitmapFrame.Create(ApplyFilter());
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e) {
            _newSource = null;
            Close();
        }

        /// <summary>
        /// Always reloads the file from _originalFileName, so every adjustment starts from the
        /// unmodified image.
        /// </summary>
        private BitmapImage ApplyFilter(bool preserveDimensions = true) {

            int brightnessDelta = (int)BrightnessSlider.Value;
            int contrastDelta = (int)ContrastSlider.Value;
            int saturationDelta = (int)SaturationSlider.Value;
            // Scaling by 20 and truncating keeps gamma in 0.05 steps: 1.75 gives 35, which is
            // passed back as 1.75f.
            int gamma = (int)(GammaCorrectionSlider.Value * 20);
            int rDelta = (int)ColorBalanceRSlider.Value;
            int gDelta = (int)ColorBalanceGSlider.Value;
            int bDelta = (int)ColorBalanceBSlider.Value;

            System.Drawing.Image image = System.Drawing.Image.FromFile(_originalFileName);

            // resize the image if necessary
            double widthRatio = preserveDimensions ? 1 : image.Width / 244.0;
            double heightRatio = preserveDimensions ? 1 : image.Height / 184.0;
            // For previews the image fits a 244 by 184 box: 488 by 184 gives ratios 2 and 1, so
            // 244 by 92; smaller images are enlarged.
            double maxRatio = widthRatio > heightRatio ? widthRatio : heightRatio;
            int newWidth = (int)(image.Width / maxRatio);
            int newHeight = (int)(image.Height / maxRatio);
            System.Drawing.Image newImage = new System.Drawing.Bitmap(image, newWidth, newHeight);
            image.Dispose();

            ImageProcLib imageLib = new ImageProcLib();
            if (gamma != 0) {
                newImage = imageLib.AdjustGamma(newImage, gamma / 20.0f);
            }
            if (saturationDelta != 0) {
                imageLib.AdjustSaturation(newImage, saturationDelta / 20.0f);
            }
            newImage = imageLib.CtrlColorBalance(newImage, rDelta, gDelta, bDelta);
            newImage = imageLib.AdjustBrightness(newImage, brightnessDelta, 100);
            newImage = imageLib.AdjustBrightness(newImage, contrastDelta, 200);

            // I can't find a function to convert from image to BitmapImage directly,
            // this extra step here is code smell. 
            _tempFileName = System.IO.Path.GetTempFileName();
            // Only the generated name is reused, with a .jpg extension, because Save picks the
            // format explicitly.
            System.IO.File.Delete(_tempFileName);
            _tempFileName = _tempFileName + ".jpg";
            newImage.Save(_tempFileName, System.Drawing.Imaging.ImageFormat.Jpeg);
            newImage.Dispose();
            Uri fileUri = new Uri(_tempFileName);
            BitmapImage bitmapCopy = new BitmapImage();
            bitmapCopy.BeginInit();
            bitmapCopy.UriSource = fileUri;
            // OnLoad reads the whole file during EndInit, so the temporary file can be deleted
            // straight after.
            bitmapCopy.CacheOption = BitmapCacheOption.OnLoad;
            bitmapCopy.EndInit();
            System.IO.File.Delete(_tempFileName);

            return bitmapCopy;
        }

        private void OnCommonValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // Guards slider change events raised before GetEnhancedImage has set a file.
            if (_originalFileName == null) {
                return;
            }
            NewImage.Source = ApplyFilter(false);
        }
    }
}
