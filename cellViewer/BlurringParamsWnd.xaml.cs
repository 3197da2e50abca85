/*
 * Modal dialog asking for the variance and maximum kernel width of the blurring filter.
 * GetFilterParams shows it, and on OK parses both texts in the current culture and writes them
 * into args[2] and args[3] in en-US form. It returns false when the dialog is cancelled or closed
 * any other way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Globalization;

namespace cellViewer
{
    /// <summary>
    /// Interaction logic for BlurringParamsWnd.xaml
    /// </summary>
    public partial class BlurringParamsWnd : System.Windows.Window
    {
        #region Fields

        /// <summary>
        /// Starts true so closing the window by its title bar counts as a cancel.
        /// </summary>
        bool _formCancelled = true;

        #endregion


        #region Constructor

        public BlurringParamsWnd()
        {
            InitializeComponent();

            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            VarianceTextBox.Text = "2" + culture.NumberFormat.CurrencyDecimalSeparator + "0";
            MaxKernelWidthTextBox.Text = "10" + culture.NumberFormat.CurrencyDecimalSeparator + "0";
        }

        #endregion


        #region Publics

        public bool GetFilterParams(ref string[] args)
        {
            ShowDialog();

            if (!_formCancelled)
            {
                double variance = Convert.ToDouble(VarianceTextBox.Text);
                // en-US formatting gives a '.' separator whatever the user's culture, so "2,5"
                // typed under a comma-decimal culture is passed on as "2.5".
                args[2] = variance.ToString(new CultureInfo("en-US"));

                double maxKernelWidth = Convert.ToDouble(MaxKernelWidthTextBox.Text);
                args[3] = maxKernelWidth.ToString(new CultureInfo("en-US"));
            }

            return !_formCancelled;
        }

        #endregion


        #region EventHandlers

        
        /// <summary>
        /// Checks that both fields parse before closing; the values are discarded and parsed again
        /// in GetFilterParams.
        /// </summary>
        private void OnOKClick(object sender, System.Windows.RoutedEventArgs e)
        {
            double temp;
            
            try
            {
                temp = Convert.ToDouble(VarianceTextBox.Text);
            }
            catch
            {
                MessageBox.Show ("Please provide a valid value for Variance parameter.", "Incorrect Value");
                return;
            }

            try
            {
                temp = Convert.ToDouble(MaxKernelWidthTextBox.Text);
            }
            catch
            {
                MessageBox.Show("Please provide a valid value for Maximum Kernel Width parameter.", "Incorrect Value");
                return;
            }

            _formCancelled = false;
            Close();
        }

        private void OnCancelClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Any invalid text is never parsed, because GetFilterParams skips conversion when the
            // dialog is cancelled.
            _formCancelled = true;
            Close();
        }

        #endregion
    }
}
