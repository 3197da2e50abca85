/*
 * Modal dialog for adding images to an album or editing one image. AddImages and EditImage each
 * fill the album combo box from MainWindow.Albums, show the dialog, and return fields that only OK
 * fills or changes. In edit mode OK changes the passed image in place, and Cancel clears it so
 * null is returned. Browse stores the chosen files, and in add mode OK builds one DbImage per
 * file.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;
using BusinessFacade.Model;
using BusinessFacade.DataManager;

namespace cellAnalyst {
	public partial class NewImage : Window {

		#region Internal properties

		private Album _selectedAlbum;
		private List<DbImage> _newImages;
		private DbImage _editImage;
		/// <summary>
		/// Filled only by Browse; if the user typed a path instead, it stays null and OK turns the
		/// typed path into a single file.
		/// </summary>
		private String[] _fileNames;
		#endregion

		public NewImage() {
			InitializeComponent();
		}

		#region Utility functions

		private void PopulateComboBox() {
			foreach (Album album in MainWindow.Albums) {
				PopulateChildAlbums(album, null);
			}
		}

		private void PopulateChildAlbums(Album parentAlbum, String prefix) {
			// Builds the full path shown in the combo box, e.g. root "A" with child "B" gives "A
			// -> B".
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

			// If this item is to be preselected
			if (parentAlbum == _selectedAlbum || (_editImage != null && _editImage.ParentAlbum == parentAlbum)) {
				// In add mode this preselects the album passed to AddImages; in edit mode it
				// preselects the image's current album. Both are reference comparisons.
				this.ParentAlbumComboBox.SelectedItem = cmbItem;
			}
		}

		#endregion

		//   public API
		public List<DbImage> AddImages(Album ParentAlbum) {
			_selectedAlbum = ParentAlbum;
			PopulateComboBox();
			this.ShowDialog();
			// Null if the dialog closed without a successful OK.
			return _newImages;
		}

		public DbImage EditImage(DbImage ImageToEdit) {
			_editImage = ImageToEdit;
			PopulateComboBox();

			NameTextBox.Text = _editImage.Name;
			PathTextBox.Text = _editImage.Source;
			AnnotationTextBox.Text = _editImage.Annotation;

			this.Title = "Edit Image";
			HeaderText.Text = "Edit Image";
			this.ShowDialog();
			// Returns the same object OK changed in place; if the window closes without OK or
			// Cancel, it comes back unchanged.
			return _editImage;
		}

		#region Routed EventHandlers
		private void OnOKClick(object sender, RoutedEventArgs e) {
			if (this.ParentAlbumComboBox.SelectedItem == null) {
				MessageBox.Show("Please select an Album for the Image.", "Select Album");
				return;
			}

			Album parentAlbum = (Album)((ComboBoxItem)this.ParentAlbumComboBox.SelectedItem).Tag;

			if (NameTextBox.Text == String.Empty) {
				MessageBox.Show("Please enter a name for the Image.", "Enter Name");
				return;
			}

			if (PathTextBox.Text == String.Empty) {
				MessageBox.Show("Please specify a path for the Image.", "Specify Path");
				return;
			}

			if (_editImage != null) {
				_editImage.Name = NameTextBox.Text;
				_editImage.Source = PathTextBox.Text;
				_editImage.Annotation = AnnotationTextBox.Text;
				// Records the album held before the change, even when the user keeps the same
				// album.
				_editImage.OldParentAlbum = _editImage.ParentAlbum;
				_editImage.ParentAlbum = parentAlbum;
			} else {
				if (_fileNames == null) {
					_fileNames = new String[] { PathTextBox.Text };
				}

				_newImages = new List<DbImage>(_fileNames.Length);
				foreach (String fileName in _fileNames) {
					var fileInfo = new FileInfo(fileName);
					// A single file takes the name typed in the box; with several files each takes
					// its file name including extension, e.g. "a.tif" and "b.png".
					var imageName = _fileNames.Length == 1 ? this.NameTextBox.Text : fileInfo.Name;
					// New images get -1 as their id.
					_newImages.Add(new DbImage(-1, fileName, imageName, AnnotationTextBox.Text, parentAlbum));
				}
			}

			this.Close();
		}

		private void OnCancelClick(object sender, RoutedEventArgs e) {
			_editImage = null;
			this.Close();
		}

		private void OnBrowseClick(object sender, RoutedEventArgs e) {
			var openDlg = new OpenFileDialog();
			openDlg.DefaultExt = ".tif";
			openDlg.Filter = "All Image Files|*.tif;*.tiff;*.bmp;*.png;*.jpg;*.jpeg;*.gif;*.stk";
			openDlg.Multiselect = _editImage == null;	//only one image may be edited at a time

			if (openDlg.ShowDialog() ?? false) {
				_fileNames = openDlg.FileNames;

				// The placeholder is only for display: in add mode with several files, OK reads
				// _fileNames and ignores this text.
				PathTextBox.Text = (_fileNames.Length > 1) ? "<Multiple Images Selected>" : _fileNames[0];
				var fileInfo = new FileInfo(_fileNames[0]);
				NameTextBox.Text = (_fileNames.Length > 1) ? "<File Name>" : fileInfo.Name;
				// The name can only be edited for a single file, because several files are named
				// after their own files.
				NameTextBox.IsEnabled = (_fileNames.Length == 1);
			}
		}
		#endregion

	}
}
