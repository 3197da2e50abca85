/*
 * Shows one DbImage in a window, using its Image as the picture and its Source as the caption.
 * SelectedPhoto must be set before the window loads, because WindowLoaded reads it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using BusinessFacade.Model;

namespace cellAnalyst
{
	/// <summary>
	/// Interaction logic for ImageView.xaml
	/// </summary>
	
	public partial class PhotoView : Window
	{
		private DbImage _photo;

		internal DbImage SelectedPhoto
		{
			get
			{
				return _photo;
			}
			set
			{
				_photo=value;
			}
		}
		public PhotoView()
		{
			this.InitializeComponent();
		}
		void WindowLoaded(object sender, RoutedEventArgs e)
		{
			ViewedPhoto.Source=_photo.Image;
			ViewedCaption.Content=_photo.Source;
		}
	}
}
