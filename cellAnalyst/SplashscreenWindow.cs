using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace cellAnalyst
{
	/// <summary>
	/// Interaction logic for SplashscreenWindow.xaml
	/// </summary>
	public partial class SplashscreenWindow : Window
	{
		/// <summary>
		/// Shown by app during startup and closed before the main window appears.
		/// </summary>
		public SplashscreenWindow()
		{
			this.InitializeComponent();
		}
	}
}
