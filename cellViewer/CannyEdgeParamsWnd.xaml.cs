/*
 * Modal dialog that asks for the Canny variance and writes it into a caller's argument array.
 * GetFilterParams blocks in ShowDialog. The OK handler checks that the text parses and clears the
 * cancelled flag before closing. Only after that is the text parsed again and stored.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace cellViewer
{
    public partial class CannyEdgeParamsWnd : Window
    {
        /// <summary>
        /// Starts true, so closing the window any way other than a valid OK reports a cancel.
        /// </summary>
        private bool _formCancelled = true;

        public CannyEdgeParamsWnd()
        {
            InitializeComponent();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The default is built with the current culture's separator, e.g. "2,0" in a comma
            // culture, so the current-culture parse accepts it.
            VarianceTextBox.Text = "2" + culture.NumberFormat.CurrencyDecimalSeparator + "0";
        }

        public bool GetFilterParams(ref string[] args)
        {
            ShowDialog();
            if (!_formCancelled)
            {
                double variance = Convert.ToDouble(VarianceTextBox.Text);
                // Written in en-US form, so 2,5 typed in a comma culture becomes "2.5" in args[2];
                // args must have at least three slots.
                args[2] = variance.ToString(new CultureInfo("en-US"));
            }
            return !_formCancelled;
        }
        #region Events

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            try
            {
                double variance = Convert.ToDouble(VarianceTextBox.Text);
            }
            catch
            {
                MessageBox.Show("Please provide a valid value for Variance parameter.", "Incorrect Value");
                return;
            }

            _formCancelled = false;
            Close();
        }
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            _formCancelled = true;
            Close();
        } 

        #endregion
    }
}
