/*
 * Modal dialog that asks which album to link a list of images to. GetLinkAlbum stores the images,
 * fills the combo box with the album tree, shows the dialog and returns the chosen album. The
 * result is null after Cancel or after OK with nothing selected.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BusinessFacade.Model;

namespace cellAnalyst {
	/// <summary>
	/// Interaction logic for LinkImage.xaml
	/// </summary>
	public partial class LinkImage : Window {
		#region Internal properties

		private Album _linkAlbum;
		private List<DbImage> _selectedImages;

		#endregion

		public LinkImage() {
			InitializeComponent();
		}


		#region Utility functions

		private void PopulateComboBox() {
			foreach (Album album in MainWindow.Albums) {
				PopulateChildAlbums(album, null);
			}
		}

		/// <summary>
		/// Needs _selectedImages set and non-empty, so GetLinkAlbum must run first. Only the first
		/// image's parent album is checked, and returning before the recursion also leaves out that
		/// album's whole subtree.
		/// </summary>
		private void PopulateChildAlbums(Album parentAlbum, String prefix) {
			// Dont add the current selected parent album
			if (parentAlbum.Id == _selectedImages[0].ParentAlbum.Id)
				return;

			String albumName = prefix == null ? String.Empty : prefix + " -> ";
			albumName += parentAlbum.Name;

			ComboBoxItem cmbItem = new ComboBoxItem();
			cmbItem.Content = albumName;
			cmbItem.Tag = parentAlbum;
			this.ParentAlbumComboBox.Items.Add(cmbItem);

			// Populate Child Albums of the current Album
			foreach (Album child in parentAlbum.ChildAlbums) {
				PopulateChildAlbums(child, albumName);
			}
		}

		#endregion

		#region Routed EventHandlers

		private void OnOKClick(object sender, RoutedEventArgs e) {
			if (this.ParentAlbumComboBox.SelectedItem != null) {
				// The Tag holds the Album object stored when the item was created.
				_linkAlbum = (Album)((ComboBoxItem)this.ParentAlbumComboBox.SelectedItem).Tag;
			}

			this.Close();
		}

		private void OnCancelClick(object sender, RoutedEventArgs e) {
			this.Close();
		}

		#endregion

		public Album GetLinkAlbum(List<DbImage> imagesToLink) {
			_selectedImages = imagesToLink;
			PopulateComboBox();
			this.ShowDialog();
			// Null unless OK was clicked with an album selected.
			return _linkAlbum;
		}
	}
}
