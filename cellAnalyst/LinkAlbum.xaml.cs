/*
 * Shows a modal dialog for choosing an album to link to a given album. GetLinkAlbum fills the
 * combo box with every album in MainWindow.Albums except the given one and its descendants. It
 * then waits in ShowDialog and returns the album picked with OK, or null otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BusinessFacade.Model;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBox = System.Windows.MessageBox;

namespace cellAnalyst
{
    public partial class LinkAlbum : Window
    {
        #region Public Members
        #endregion

        #region Private Members

        /// <summary>
        /// The album being linked; its Id decides which branch is left out of the list.
        /// </summary>
        Album _selectedAlbum = null;
        /// <summary>
        /// Set only by a successful OK, so it stays null on Cancel or when the window is closed.
        /// </summary>
        Album _linkAlbum = null;

        #endregion

        #region Initialization

        public LinkAlbum(Album SelectedAlbum)
        {
            InitializeComponent();
            _selectedAlbum = SelectedAlbum;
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
            // Returning before the item is added and before the recursion drops the matching album
            // together with all of its child albums, so neither it nor any descendant can be
            // picked.
            if (_selectedAlbum != null && _selectedAlbum.Id == parentAlbum.Id)
            {
                return;
            }

            // Labels join ancestor names with " -> ", so a child B under A reads "A -> B".
            string sPrefix = (prefix == null ? string.Empty : prefix + " -> ") + parentAlbum.Name;
            ComboBoxItem item = new ComboBoxItem();
            item.Content = sPrefix;
            item.Tag = parentAlbum;
            ParentAlbumComboBox.Items.Add(item);

            foreach (Album album in parentAlbum.ChildAlbums)
            {
                PopulateChildAlbums(album, sPrefix);
            }

            if (parentAlbum == _selectedAlbum)
            {
                ParentAlbumComboBox.SelectedItem = item;
            }
        }
        #endregion

        #region Public Interface

        public Album GetLinkAlbum()
        {
            this.PopulateComboBox();
            this.ShowDialog();
            return _linkAlbum;
        }

        #endregion

        #region Button Handlers

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            if (ParentAlbumComboBox.SelectedItem == null)
            {
                MessageBox.Show("Please select an album to link.", "Select Album");
                return;
            }

            // The item's Tag carries the Album that PopulateChildAlbums attached to it.
            _linkAlbum = (Album)((ComboBoxItem)ParentAlbumComboBox.SelectedItem).Tag;
            this.Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
