/*
 * Shows two lists for one image: GetImageVersions with true fills the previous-versions list and
 * with false the new-versions list. ShowHistory binds each list and opens the window.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using BusinessFacade.DataManager;
using BusinessFacade.Model;

namespace cellAnalyst {
	public partial class ImageHistory : Window {
		#region Internal properties

		ObservableCollection<ImageVersion> _previousVersions;
		ObservableCollection<ImageVersion> _newVersions;

		#endregion

		public ImageHistory() {
			InitializeComponent();
		}

		public void ShowHistory(DbImage image) {

			// Two separate queries, one per list; the flag picks which set of versions is
			// returned.
			_previousVersions = DataManager.GetImageVersions(image, true);
			_newVersions = DataManager.GetImageVersions(image, false);

			PreviousVersionsListBox.DataContext = _previousVersions;
			NewVersionsListBox.DataContext = _newVersions;

			Show();

		}

		#region Routed EventHandlers

		private void OnOKClick(object sender, RoutedEventArgs e) {
			Close();
		}
		#endregion

	}
}
