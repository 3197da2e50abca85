/*
 * Shows a modal dialog that collects an album and analysis settings for a bulk run, and hands them
 * back through ref and out parameters. GetAlbum fills the combo box from MainWindow.Albums as a
 * tree of arrow-joined paths and preselects the album passed in. It then blocks in ShowDialog
 * until OK or Cancel closes the window. The OK handler checks the selection and parses area and
 * contrast into fields, which GetAlbum reads after the dialog returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BusinessFacade.Model;

namespace cellAnalyst
{
    public partial class BulkAnalysisWindow : Window
    {
        #region Private Members

        /// <summary>
        /// While the combo box is filled, this holds the album to preselect; after that it holds
        /// the album chosen by OK, which GetAlbum reads once the dialog closes.
        /// </summary>
        Album _selectedAlbum = null;
        /// <summary>
        /// Stays int.MinValue until a parse succeeds, and a value parsed during a rejected OK
        /// attempt is kept even if the dialog is then cancelled.
        /// </summary>
        private int _area = int.MinValue;
        private int _contrast = int.MinValue;

        #endregion

        #region Initialization

        public BulkAnalysisWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Button Event Handlers

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            if (ParentAlbumComboBox.SelectedItem == null)
            {
                MessageBox.Show("Please select an album for processing.", "Select Album");
                return;
            }
            else
            {
                try
                {
                    // Any parse failure, such as empty text, letters or a number beyond the Int32
                    // range, shows a message and leaves the window open.
                    _area = Int32.Parse(AreaTextBox.Text);
                }
                catch
                {
                    MessageBox.Show("Please specify a valid value for the area parameter.", "Select Album");
                    return;
                }

                try
                {
                    _contrast = Int32.Parse(ContrastTextBox.Text);
                }
                catch
                {
                    MessageBox.Show("Please specify a valid value for the contrast parameter.", "Select Album");
                    return;
                }

                // The album is stored only after both numbers parse, so a failed parse never hands
                // an album back.
                _selectedAlbum = (Album)((ComboBoxItem)ParentAlbumComboBox.SelectedItem).Tag;
            }

            this.Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            _selectedAlbum = null;

            this.Close();
        }

        #endregion

        #region Private Methods

        private void PopulateComboBox()
        {
            foreach (Album album in MainWindow.Albums)
            {
                PopulateChildAlbums(album, null);
            }
        }


        private void PopulateChildAlbums(Album parentAlbum, string prefix)
        {
            // Builds the path label, so a root A with a child B gives items reading "A" and "A ->
            // B".
            string sPrefix = (prefix == null ? string.Empty : prefix + " -> ") + parentAlbum.Name;
            ComboBoxItem item = new ComboBoxItem();
            item.Content = sPrefix;
            item.Tag = parentAlbum;
            ParentAlbumComboBox.Items.Add(item);

            foreach (Album album in parentAlbum.ChildAlbums)
            {
                PopulateChildAlbums(album, sPrefix);
            }

            // The check comes after the recursion, so the selected item is set once its whole
            // subtree has been added to the list.
            if (parentAlbum == _selectedAlbum)
            {
                ParentAlbumComboBox.SelectedItem = item;
            }
        }
        #endregion

        #region Public Interface

        public Album GetAlbum(ref Album ParentAlbum, out bool processSubfolders,
            out int area, out int contrast, out bool defaultSaliency)
        {
            _selectedAlbum = ParentAlbum;
            PopulateComboBox();
            // Only OK hands an album back; Cancel and closing the window leave it null.
            _selectedAlbum = null;

            // Blocks until one of the button handlers closes the window.
            this.ShowDialog();
            ParentAlbum = _selectedAlbum;

            // These values are read from the controls after the window has closed, whichever
            // button was used.
            processSubfolders = ProcessSubfoldersCheckBox.IsChecked.Value;
            area = _area;
            contrast = _contrast;
            defaultSaliency = DefaultSaliencyRadioButton.IsChecked.Value;

            return _selectedAlbum;
        }

        #endregion
    }
}
