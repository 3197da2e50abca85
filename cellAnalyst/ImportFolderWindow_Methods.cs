/*
 * Asks the user, through a modal dialog, for a folder to import, a parent album from the tree in
 * MainWindow.Albums, and whether to include subfolders. GetFolder seeds the preselected album,
 * fills the combo box, shows the window and reads the results once it closes. The OK handler
 * validates and stores the choices, while Cancel clears the folder so the caller receives null.
 */
using System.Windows;
using System.Windows.Controls;
using BusinessFacade.Model;

namespace cellAnalyst
{
	public partial class ImportFolderWindow : Window
	{
		#region attributes

		private string _folder;
		private Album _selectedAlbum;

		#endregion attributes

		public ImportFolderWindow()
		{
			this.InitializeComponent();
		}
		private void PopulateComboBox()
		{
			foreach (Album album in MainWindow.Albums)
			{
				PopulateChildAlbums(album, null);
			}
		}
		/// <summary>
		/// Adds the album, then its descendants depth-first, each labelled with its full path; for
		/// example, child Paris under Trips shows as "Trips -&gt; Paris". The item Tag carries the
		/// Album that OK reads back.
		/// </summary>
		private void PopulateChildAlbums(Album parentAlbum, string prefix)
		{
			string sPrefix = ((prefix == null) ? string.Empty : (prefix + " -> ")) + parentAlbum.Name;
			ComboBoxItem item = new ComboBoxItem();
			item.Content = sPrefix;
			item.Tag = parentAlbum;
			this.ParentAlbumComboBox.Items.Add(item);

			foreach (Album childAlbum in parentAlbum.ChildAlbums)
			{
				PopulateChildAlbums(childAlbum, sPrefix);
			}

			// match the parent album
			if (parentAlbum == this._selectedAlbum)
			{
				this.ParentAlbumComboBox.SelectedItem = item;
			}
		}
		private void OnBrowseClick(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			folderBrowserDialog.ShowDialog();
			if (folderBrowserDialog.SelectedPath == string.Empty)
			{
				return;
			}

			this.PathTextBox.Text = folderBrowserDialog.SelectedPath;
			ToolTip toolTip = new ToolTip();
			toolTip.Content = folderBrowserDialog.SelectedPath;
			toolTip.IsEnabled = true;
			this.PathTextBox.ToolTip = toolTip;
		}
		public string GetFolder(ref Album ParentAlbum, out bool processSubfolders)
		{
			// Set before filling the combo box so PopulateChildAlbums can preselect the matching
			// item.
			this._selectedAlbum = ParentAlbum;
			this.PopulateComboBox();
			this.ShowDialog();
			ParentAlbum = this._selectedAlbum;
			processSubfolders = this.ProcessSubfoldersCheckBox.IsChecked.Value;
			return this._folder;
		}
		private void OnOKClick(object sender, RoutedEventArgs e)
		{
			if (this.ParentAlbumComboBox.SelectedItem == null)
			{
				MessageBox.Show("Please select a parent album for an imported folder.", "Select Parent Album");
				return;
			}

			// A typed path must name an existing folder, or counting its files fails.
			if (!System.IO.Directory.Exists(this.PathTextBox.Text))
			{
				MessageBox.Show("Please select a folder to import.", "Select Folder");
				return;
			}

			this._selectedAlbum = (Album)((ComboBoxItem)this.ParentAlbumComboBox.SelectedItem).Tag;
			this._folder = this.PathTextBox.Text;

			this.Close();
		}
		private void OnCancelClick(object sender, RoutedEventArgs e)
		{
			// The album passed in comes back unchanged, because _selectedAlbum is only replaced in
			// OK.
			this._folder = null;
			this.Close();
		}
	}
}
