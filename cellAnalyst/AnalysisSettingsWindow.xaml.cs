using System;
using System.Globalization;
using System.Windows;
using BusinessFacade.DataManager;

namespace cellAnalyst
{
    /// <summary>
    /// Interaction logic for AnalysisSettingsWindow.xaml
    /// </summary>
    public partial class AnalysisSettingsWindow : Window
    {
        #region Private Members

        private int _histogramSensitivity;

        #endregion

        #region Initialization

        public AnalysisSettingsWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Button Event Handlers

        /// <summary>
        /// Returning early keeps the dialog open for correction. Setting DialogResult closes it;
        /// Cancel (IsCancel) and closing the window leave DialogResult false.
        /// </summary>
        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            // Only digits, so signs, fractions and out-of-range numbers are refused.
            if (!Int32.TryParse(HistogramSensitivityTextBox.Text,
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite,
                CultureInfo.CurrentCulture, out _histogramSensitivity))
            {
                MessageBox.Show("Please specify a whole number for the histogram sensitivity.", "Analysis Settings");
                return;
            }

            DialogResult = true;
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Shows the dialog prefilled with the stored value. True with the new value after OK,
        /// false after Cancel or closing the window.
        /// </summary>
        public bool GetAnalysisSettings(out int histogramSensitivity)
        {
            HistogramSensitivityTextBox.Text = DataManager.MaxObjectsForAnalysis.ToString(CultureInfo.CurrentCulture);

            bool accepted = ShowDialog() == true;

            histogramSensitivity = _histogramSensitivity;
            return accepted;
        }

        #endregion
    }
}
