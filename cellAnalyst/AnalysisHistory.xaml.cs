/*
 * Shows the analyses recorded for one image in a list box and lets the user delete, open, refresh
 * or filter them. ShowHistory must run first, because it stores the image that every handler later
 * reuses. Each reload asks DataManager for a new collection and rebinds it as the list box
 * DataContext. Opening passes the selected analysis and the image's parent album to the external
 * viewer, once a check confirms the viewer is installed.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using BusinessFacade.DataManager;
using BusinessFacade.Model;

namespace cellAnalyst
{
    /// <summary>
    /// Interaction logic for AnalysisHistory.xaml
    /// </summary>
    public partial class AnalysisHistory : Window
    {
        #region Internal properties

        private ObservableCollection<Analysis> _analysisHistory;
        private DbImage _image;
        private AnalysisFilterCriteria _filter;

        #endregion

        public AnalysisHistory()
        {
            InitializeComponent();
        }

        public void ShowHistory(DbImage image)
        {
            _analysisHistory = DataManager.GetAnalysisHistory(image, _filter);
            this.AnalysisHistoryListBox.DataContext = _analysisHistory;
            _image = image;
            // Only opening is blocked for a deleted image; its history can still be listed,
            // refreshed and have analyses deleted.
            this.OpenAnalysisButton.IsEnabled = !_image.IsDeleted;
            this.Show();
        }

        #region Routed EventHandlers

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnDeleteAnalysisClick(object sender, RoutedEventArgs e)
        {
            // SelectedValue is null when no row is selected, so the handler does nothing.
            Analysis selAnalysis = (Analysis)this.AnalysisHistoryListBox.SelectedValue;
            if (selAnalysis == null)
                return;

            MessageBoxResult choice = MessageBox.Show("Are you sure you want to delete the selected analysis?",
                                                      "Delete Analysis",
                                                      MessageBoxButton.YesNo);
            if (choice == MessageBoxResult.Yes)
            {
                DataManager.DeleteAnalysis(selAnalysis);
                // Reloads through ShowHistory so the deleted entry disappears; this also reapplies
                // the open-button rule and calls Show on the already open window.
                ShowHistory(_image);
            }
        }

        private void OnOpenAnalysisClick(object sender, RoutedEventArgs e)
        {
            Analysis selAnalysis = (Analysis)this.AnalysisHistoryListBox.SelectedValue;
            if (selAnalysis == null)
                return;

            // Checked before the viewer is launched, so a missing install produces a message
            // instead of an attempt to open.
            if (!ViewerHelper.IscellCounterInstalled())
            {
                MessageBox.Show("cellCounter software is not installed. Please contact technical support.");
                return;
            }
            ViewerHelper.OpenAnalysisIncellCounter(selAnalysis, this._image.ParentAlbum);

        }

        private void OnRefreshAnalysisClick(object sender, RoutedEventArgs e)
        {
            // Replaces the bound collection instead of changing it, so the list reflects the
            // current stored data for the same image and filter.
            _analysisHistory = DataManager.GetAnalysisHistory(_image, _filter);
            this.AnalysisHistoryListBox.DataContext = _analysisHistory;
        }

        private void OnApplyFilterClick(object sender, RoutedEventArgs e)
        {
            _analysisHistory = DataManager.GetAnalysisHistory(_image, _filter);
            this.AnalysisHistoryListBox.DataContext = _analysisHistory;
        }

        #endregion
    }
}
