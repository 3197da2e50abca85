/*
 * Modal dialog that collects a rotation angle and stores it in a caller's argument array.
 * GetFilterParams shows it and, only when OK passed validation, parses the text again and writes
 * it.
 */
using System;
using System.Globalization;
using System.Windows;

namespace cellViewer
{
    public partial class RotationParamsWnd : Window
    {
        /// <summary>
        /// Stays true unless OK parses successfully, so closing via the window frame reports a
        /// cancel.
        /// </summary>
        private bool _formCancelled = true;

        public RotationParamsWnd()
        {
            InitializeComponent();
        }

        public bool GetFilterParams(ref string[] args)
        {
            ShowDialog();
            if (!_formCancelled)
            {
                double angle = Convert.ToDouble(AngleTextBox.Text);
                // En-US form, e.g. 90,5 in a comma culture becomes "90.5" in args[2].
                args[2] = angle.ToString(new CultureInfo("en-US"));
            }
            return !_formCancelled;
        }
        #region Events

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Parsed only to validate; on failure the dialog stays open for correction.
                double angle = Convert.ToDouble(AngleTextBox.Text);
            }
            catch
            {
                MessageBox.Show("Please provide a valid value for Angle parameter.", "Incorrect Value");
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
