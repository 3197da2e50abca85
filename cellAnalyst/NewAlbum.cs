/*
 * Dialog that gathers an album's name, type, annotation, SQL query and parent, either for a new
 * album through CreateNewAlbum or for an existing one passed to the editing constructor and then
 * EditAlbum. The parent list is built by walking MainWindow.Albums recursively, after a blank
 * first entry whose null Tag means no parent. OK builds a new Album or writes the fields back into
 * the edited one. Cancel clears the result, so the show methods return null after the modal dialog
 * closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using BusinessFacade.Model;

namespace cellAnalyst
{
	/// <summary>
	/// Interaction logic for NewAlbum.xaml
	/// </summary>
	public partial class NewAlbum : Window
	{
		private Album _selectedAlbum;
		/// <summary>
		/// Null while creating and set to the edited album while editing; the edited album is also
		/// left out of the parent list.
		/// </summary>
		private Album _newAlbum;

		public NewAlbum()
		{
			this.InitializeComponent();
		}
		public NewAlbum(Album AlbumToEdit)
			: this()
		{
			_newAlbum=AlbumToEdit;
			_selectedAlbum=AlbumToEdit.ParentAlbum;
			PopulateComboBox();
			StandardRadioButton.IsChecked=AlbumToEdit.Type==AlbumType.Standard;
			DerivedRadioButton.IsChecked=AlbumToEdit.Type==AlbumType.Derived;
			NameTextBox.Text=AlbumToEdit.Name;
			AnnotationTextBox.Text=AlbumToEdit.Annotation;
			SQLQueryTextBox.Text=AlbumToEdit.SQLQuery;
			Title="Edit Album";
			HeaderText.Text="Edit Album";
		}
		private void PopulateComboBox()
		{
			ComboBoxItem newRootAlbumItem=new ComboBoxItem();
			ParentAlbumComboBox.Items.Add(newRootAlbumItem);
			foreach(Album parentAlbum in MainWindow.Albums)
			{
				PopulateChildAlbums(parentAlbum,null);
			}
			if(ParentAlbumComboBox.SelectedItem==null)
			{
				ParentAlbumComboBox.SelectedItem=newRootAlbumItem;
			}
		}
		/// <summary>
		/// Returning early for the edited album also skips its children, so its whole subtree is
		/// left out and no descendant can be chosen as its parent.
		/// </summary>
		private void PopulateChildAlbums(Album parentAlbum,string prefix)
		{
			//Albums cannot be made its own parent
			if(_newAlbum!=null && _newAlbum.Id==parentAlbum.Id)
			{
				return;
			}
			// Builds the path label: a root album A with a child B gives "A -> B".
			string childAlbumPrefix=(prefix==null?string.Empty:prefix+" -> ")+parentAlbum.Name;
			ComboBoxItem newItem=new ComboBoxItem();
			newItem.Content=childAlbumPrefix;
			newItem.Tag=parentAlbum;
			ParentAlbumComboBox.Items.Add(newItem);

			foreach(Album childAlbum in parentAlbum.ChildAlbums)
			{
				PopulateChildAlbums(childAlbum,childAlbumPrefix);
			}
			if(parentAlbum==_selectedAlbum)
			{
				ParentAlbumComboBox.SelectedItem=newItem;
			}
		}
		/// <summary>
		/// Creates a new album.
		/// </summary>
		/// <param name="selectedAlbum">Selected parent album</param>
		/// <returns>BusinessFacade.Model.Album which is having the value as entered by the user</returns>
		public Album CreateNewAlbum(Album selectedAlbum)
		{
			// The editing constructor already fills the list, so use this only on an instance made
			// with the parameterless constructor, or every entry appears twice.
			_selectedAlbum=selectedAlbum;
			PopulateComboBox();
			ShowDialog();
			return _newAlbum;
		}

		/// <summary>
		/// Edits an existing album
		/// </summary>
		/// <returns>BusinessFacade.Model.Album which is having the new value</returns>
		public Album EditAlbum()
		{
			ShowDialog();
			return _newAlbum;
		}

		private void OnCancelClick(object sender,RoutedEventArgs e)
		{
			_newAlbum=null;
			Close();
		}
		private void OnOKClick(object sender,RoutedEventArgs e)
		{
			if(NameTextBox.Text==string.Empty)
			{
				MessageBox.Show("Please enter a name for the new Album.","Enter Name");
				return;
			}
			if(_newAlbum==null)
			{
				_newAlbum=new Album(long.MinValue,NameTextBox.Text,StandardRadioButton.IsChecked.Value?AlbumType.Standard:AlbumType.Derived,AnnotationTextBox.Text,SQLQueryTextBox.Text,(Album)((ComboBoxItem)ParentAlbumComboBox.SelectedItem).Tag);
			}
			else
			{
				_newAlbum.Name=NameTextBox.Text;
				_newAlbum.Type=StandardRadioButton.IsChecked.Value?AlbumType.Standard:AlbumType.Derived;
				_newAlbum.Annotation=AnnotationTextBox.Text;
				_newAlbum.SQLQuery=SQLQueryTextBox.Text;
				// Saved before ParentAlbum is overwritten, so the previous parent stays known.
				_newAlbum.OldParentAlbum=_newAlbum.ParentAlbum;
				_newAlbum.ParentAlbum=(Album)((ComboBoxItem)ParentAlbumComboBox.SelectedItem).Tag;
			}
			Close();
		}
	}
}
