/*
 * Loads the album tree of the current database into the window and shows the images of the
 * selected album, or the current filter result, in the image list. Menu, drag-and-drop and
 * inline-rename handlers read the selection from AlbumTree or ImagesListBox and change the store
 * through the static DataManager. They then reload the affected ChildAlbums collection or DbImages
 * from DataManager, so the bound controls show stored state rather than local edits. Bulk analysis
 * and folder import run DataManager methods on a worker thread; their inputs are placed in static
 * DataManager fields before Th.Start, and their completion callbacks return to the UI thread
 * through Dispatcher.Invoke. The two mode buttons set _guiMode, which decides whether the image
 * list follows the tree selection or the filter.
 */
using BusinessFacade.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.ComponentModel;
using BusinessFacade.DataManager;
using System.Windows.Threading;
using System.Threading;
using BusinessFacade.Provider;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;


namespace cellAnalyst
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : Window
    {
        #region Constructors

        /// <summary>
        /// The tree is built only when the database validates. Otherwise Albums keeps the empty
        /// collection from its static initializer, and the album, image and delete-database menus
        /// start disabled.
        /// </summary>
        public MainWindow()
        {
            bool dbExists = BusinessFacade.DataManager.DataManager.ValidateDatabase();

            if (dbExists) 
            {
                string dbName = BusinessFacade.DataManager.DataManager.GetFileName(true);

                // Id -1 marks the root album. The edit, link, delete and rename handlers check for
                // this Id and refuse to act on the root.
                rootNode = new Album(-1, dbName, AlbumType.RegularAlbum, null, null);
                rootNode.ChildAlbums = BusinessFacade.DataManager.DataManager.GetAlbumCollection(rootNode);
                Albums = new ObservableCollection<Album>();
                Albums.Add(rootNode);
            }
            // The named controls, ImagesListBox and the menu items, are created by
            // InitializeComponent, so they are used only after this call.
            InitializeComponent();
            ImagesListBox.SizeChanged += new SizeChangedEventHandler(ImagesListBox_SizeChanged);

            menuAlbum.IsEnabled = dbExists;
            menuImage.IsEnabled = dbExists;
            menuDeleteDatabase.IsEnabled = dbExists;
            AlbumModeButton.IsChecked = true;
        }
        #endregion
        
        #region Event Handlers
        
        /// <summary>
        /// The handler acts only when the sender is an Expander and the list is at least 150 wide.
        /// In that case the Expander's MaxWidth is capped at the list's width: a 400-wide list
        /// gives MaxWidth 400, while a 120-wide list leaves MaxWidth unchanged.
        /// </summary>
        void ImagesListBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Expander ex = sender as Expander;
            if (ex == null)
            {
                return;
            }
            if (ImagesListBox.ActualWidth < 150)
            {
                return;
            }
            ex.MaxWidth = ImagesListBox.ActualWidth;
        }

        #endregion

        #region Init Methods

        /// <summary>
        /// Wraps DbImages in a ListCollectionView grouped by ParentAlbum, so images from several
        /// albums appear under one header per album. Each call builds a new view and replaces the
        /// previous DataContext of root.
        /// </summary>
        public void InitializeBinding()
        {
            ListCollectionView view = new ListCollectionView(DbImages);
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(view);
            PropertyGroupDescription groupDescription = new PropertyGroupDescription();

            groupDescription.PropertyName = "ParentAlbum";
            collectionView.GroupDescriptions.Add(groupDescription);
            root.DataContext = collectionView;
        }
        #endregion

        #region Album Methods
        private void OnSelectedAlbumChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {            
            // In filtered mode the list shows the filter result, so changes to the tree selection
            // are ignored.
            if (_guiMode != GuiMode.AlbumMode)
            {
                return;
            }
            if (e.NewValue == null)
            {
                DbImages.Clear();
                return;
            }
            // A new value that is not an Album leaves the list as it was.
            Album SelectedAlbum = e.NewValue as Album;
            if (SelectedAlbum == null)
            {
                return;
            }
            // Images are fetched before the list is cleared, so if the fetch throws, the previous
            // contents stay visible.
            var list = BusinessFacade.DataManager.DataManager.GetImages(SelectedAlbum);

            DbImages.Clear();
            foreach (var dbimage in list)
            {
                DbImages.Add(dbimage);
            }
        }

        private void OnSearchClick(object sender, RoutedEventArgs e)
        {
            // Outside filtered mode the click only checks the filtered-mode button and returns. In
            // filtered mode it reloads the list with the current filter.
            if (_guiMode != GuiMode.FilteredMode)
            {
                FilteredModeButton.IsChecked = true;
                return;
            }
            RefreshGui();
        }

        private void OnClearSearchClick(object sender, RoutedEventArgs e)
        {
            // The filter is cleared in either mode. In filtered mode the window also switches back
            // to album mode.
            BusinessFacade.DataManager.DataManager.ClearFilter();
            if (_guiMode == GuiMode.FilteredMode)
            {
                AlbumModeButton.IsChecked = true;
            }
        }
        /// <summary>
        /// Asks the dialog for an album and analysis options, counts the images to process, then
        /// runs DataManager.BulkAnalysis on a new thread under a progress window.
        /// </summary>
        private void OnBulkAnalysisClick(object sender, RoutedEventArgs e)
        {
            Album SelectedAlbum = (Album)AlbumTree.SelectedValue;
            if (SelectedAlbum == null)
            {
                return;
            }

            BulkAnalysisWindow win = new BulkAnalysisWindow();
            bool processSubfolders;

            int area, contrast;
            bool defaultSaliency;
            // SelectedAlbum is passed by ref, so the dialog may replace it. The images are counted
            // for the returned analysisAlbum, but the worker receives the possibly replaced
            // SelectedAlbum as ParentAlbum. A null return ends the command.
            Album analysisAlbum = win.GetAlbum(ref SelectedAlbum, out processSubfolders, out area, out contrast, out defaultSaliency);

            if (analysisAlbum == null)
            {
                return;
            }

            // The count becomes the progress bar's maximum. A count of zero stops the command
            // before any window or thread is created.
            int totalFilesNumber = BusinessFacade.DataManager.DataManager.GetImagesNumber(analysisAlbum, processSubfolders);

            if (totalFilesNumber == 0)
            {
                MessageBox.Show("There are no images to process.", "Import Folder");
                return;
            }

            ProgressWindow progressWindow = new ProgressWindow();
            progressWindow.Owner = this;
            progressWindow.ImportProgressBar.Maximum = totalFilesNumber;
            progressWindow.Header = "Bulk Analysis...";
            progressWindow.Show();
            // The worker takes its inputs from static DataManager fields rather than from a thread
            // argument, so every field below must be set before Th.Start.
            Thread Th = new Thread(DataManager.BulkAnalysis);
            // The progress window keeps a reference to the worker thread it reports on.
            progressWindow.WorkerThread = Th;
            // These delegates are called by the worker, so the progress window's methods run on
            // the worker thread.
            DataManager.advancePositionMethod = new BusinessFacade.Common.AdvancePositionDelegate(progressWindow.AdvanceProgressBarPosition);
            DataManager.initializePositionMethod = new BusinessFacade.Common.AdvancePositionDelegate(progressWindow.InitializeProgressBar);
            DataManager.ParentAlbum = SelectedAlbum;
            DataManager.ProcessSubfolders = processSubfolders;
            DataManager.Area = area;
            DataManager.Contrast = contrast;
            // The dialog supplies no roundness value, so Roundness is set to 0 for every bulk run.
            DataManager.Roundness = 0;
            DataManager.DefaultSaliency = defaultSaliency;
            DataManager.RefreshAlbumsCallback = new BusinessFacade.Common.RefreshAlbumsDelegate(BulkAnalysisCallback);
            Th.Start();

        }

        /// <summary>
        /// Runs on the worker thread. Dispatcher.Invoke is synchronous, so the worker waits until
        /// the completion message box on the UI thread is closed.
        /// </summary>
        private void BulkAnalysisCallback(Album ParentAlbum)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new BusinessFacade.Common.RefreshAlbumsDelegate(BulkAnalysisComplete), null);
        }
        private void BulkAnalysisComplete(Album ParentAlbum)
        {
            MessageBox.Show("Bulk analysis has been completed successfully.", "Bulk Analysis");
        }

        /// <summary>
        /// Passes the selected album, which may be null, to the add-image dialog. The dialog
        /// returns the new images, or null if cancelled.
        /// </summary>
        private void OnAddImageClick(object sender, RoutedEventArgs e)
        {
            NewImage win = new NewImage();
            Album SelectedAlbum = (Album)AlbumTree.SelectedValue;
            var list = win.AddImages(SelectedAlbum);
            if (list == null)
            {
                return;
            }
            BusinessFacade.DataManager.DataManager.InsertImages(list);

            #region Show New Image in ImagesListBox if the New Image was Added to the Linked Album
            //Hack to show new image in ImagesListBox if the SelectedAlbum is same as ParentAlbum where the new image was saved
            if (SelectedAlbum == list[0].ParentAlbum)
            {
                // The list is reloaded from the store instead of having the new images appended,
                // so its contents and order match the stored state.
                DbImages.Clear();
                ObservableCollection<DbImage> ListOfImages = BusinessFacade.DataManager.DataManager.GetImages(SelectedAlbum);

                foreach (DbImage dbimage in ListOfImages)
                {
                    DbImages.Add(dbimage);
                }
            }
            #endregion
        }

        #endregion

        #region About

        private void OnAboutClick(object sender, RoutedEventArgs e)
        {
            string version = "Copyright: SyneTro, Inc.\r\nVersion: 2.0\r\nMay 1, 2008\r\n";
            
            MessageBox.Show(version, "About cellAnalyst");
        }
        #endregion

        #region Image Methods
        /// <summary>
        /// Edits the selected image through a dialog and stores the result. The shown list is
        /// reloaded when the image moved into or out of the selected album.
        /// </summary>
        private void OnEditImageClick(object sender, RoutedEventArgs e)
        {
            NewImage win = new NewImage();
            DbImage SelectedImage = (DbImage)ImagesListBox.SelectedValue;
            if (SelectedImage == null)
            {
                return;
            }
            DbImage image = win.EditImage(SelectedImage);
            if (image == null)
            {
                return;
            }
            BusinessFacade.DataManager.DataManager.UpdateImage(image);
            Album SelectedAlbum = (Album)AlbumTree.SelectedValue;

            #region Show updated Image in ImagesListBox
            // Testing both the new and the previous parent covers both directions: an image moved
            // away must disappear from the list, and an image moved in must appear.
            if (SelectedAlbum == image.ParentAlbum || SelectedAlbum == image.OldParentAlbum)
            {
                DbImages.Clear();
                ObservableCollection<DbImage> ListOfImages = BusinessFacade.DataManager.DataManager.GetImages(SelectedAlbum);

                foreach (DbImage dbimage in ListOfImages)
                {
                    DbImages.Add(dbimage);
                }
            }
            #endregion
        }
        /// <summary>
        /// A deleted file or a missing external counting program ends the command with a message.
        /// Otherwise the image is passed to ViewerHelper.
        /// </summary>
        private void OnAnalyzeClick(object sender, RoutedEventArgs e)
        {
            DbImage SelectedImage = (DbImage)ImagesListBox.SelectedValue;
            if (SelectedImage == null)
            {
                return;
            }
            if (SelectedImage.IsDeleted)
            {
                MessageBox.Show("This image cannot be analyzed as it was deleted from your file system.", "Analyze Image");
                return;
            }
            if (!ViewerHelper.IscellCounterInstalled())
            {
                MessageBox.Show("cellCounter software is not installed. Please contact technical support.");
                return;
            }
            ViewerHelper.OpenImageIncellCounter(SelectedImage);
        }

        private void OnAnalysisSettingsClick(object sender, RoutedEventArgs e)
        {
            AnalysisSettingsWindow win = new AnalysisSettingsWindow();
            int histogramSensitivity;
            // The sensitivity is saved only when the dialog reports success.
            bool result = win.GetAnalysisSettings(out histogramSensitivity);
            if (!result)
            {
                return;
            }
            BusinessFacade.DataManager.DataManager.SaveAnalysisSettings(histogramSensitivity);
        }

        private void OnAnalysisHistoryClick(object sender, RoutedEventArgs e)
        {
            DbImage SelectedImage = (DbImage)ImagesListBox.SelectedValue;
            if (SelectedImage == null)
            {
                return;
            }
            AnalysisHistory win = new AnalysisHistory();
            win.ShowHistory(SelectedImage);
        }
        #endregion    

        #region Album methods
        /// <summary>
        /// Creates an album named "New Album" under the selected album, stores it, reloads the
        /// parent's children, expands the parent, and then puts the new entry into inline rename
        /// after a short delay.
        /// </summary>
        private void OnNewAlbumClick(object sender, RoutedEventArgs e)
        {
            NewAlbum win = new NewAlbum();
            Album parentAlbum = (Album)AlbumTree.SelectedValue;
            if (parentAlbum == null)
            {
                return;
            }

            // The parent's container is found by matching the album Id while the tree still shows
            // it, before the child list is rebuilt.
            TreeViewItem selectedItem = GetItemFromAlbum(parentAlbum, null);

            Album album = new Album(long.MinValue, "New Album", AlbumType.RegularAlbum, null, null);
            album.ParentAlbum = parentAlbum;

            BusinessFacade.DataManager.DataManager.InsertAlbum(album);

            // ParentAlbum was just set to a non-null album, so this picks that album's
            // ChildAlbums, not the root's.
            ObservableCollection<Album> parentChildAlbums = album.ParentAlbum == null ? rootNode.ChildAlbums : album.ParentAlbum.ChildAlbums;
            parentChildAlbums.Clear();
            foreach (Album child in BusinessFacade.DataManager.DataManager.GetChildAlbums(album.ParentAlbum))
            {
                // The inserted album is found among the reloaded children by comparing Id values.
                if (album.Id == child.Id)
                {
                    // The reloaded instance replaces the local one because the tree's containers
                    // are generated for the objects in parentChildAlbums.
                    album = child;
                }
                parentChildAlbums.Add(child);
            }
            // The parent is expanded so that its children get containers that EditAlbumAfterAdding
            // can look up.
            selectedItem.IsExpanded = true;
            albumToEdit = album;
            // A one-shot timer (period Timeout.Infinite) fires after 300 ms. The delay gives the
            // expanded item time to generate containers for the rebuilt children. The timer is
            // kept in a field so that it stays referenced until it fires.
            timer = new System.Threading.Timer(new System.Threading.TimerCallback(OnTimer), null, 300, System.Threading.Timeout.Infinite);
        }
        /// <summary>
        /// Timer callbacks run on a thread-pool thread, so the rename is handed to the UI thread
        /// with albumToEdit as its argument.
        /// </summary>
        private void OnTimer(object stateInfo)
        {
            this.Dispatcher.Invoke(
               System.Windows.Threading.DispatcherPriority.Normal,
               new EditAlbumAfterAddingDelegate(EditAlbumAfterAdding),
                 albumToEdit);
        }
        private void EditAlbumAfterAdding(Album newAlbum)
        {
            TreeViewItem selectedItem = GetItemFromAlbum(newAlbum, null);
            // Without a container the new album cannot be selected, and the rename would act on
            // the selected album instead, so it is left to the user.
            if (selectedItem == null)
            {
                return;
            }
            // Selection comes first because the rename completion handler reads
            // AlbumTree.SelectedItem.
            selectedItem.IsSelected = true;
            newAlbum.IsInEditMode = true;
        }
        /// <summary>
        /// Edits the selected album through a dialog and stores it. It then reloads the children of
        /// both the new and the previous parent, so a moved album leaves one list and appears in
        /// the other.
        /// </summary>
        private void OnEditAlbum(object sender, RoutedEventArgs e)
        {
            Album SelectedAlbum = (Album)AlbumTree.SelectedValue;
            if (SelectedAlbum == null)
            {
                return;
            }
            if (SelectedAlbum.Id == -1)
            {
                MessageBox.Show("Root album cannot be edited.", "Edit Album");
                return;
            }
            NewAlbum win = new NewAlbum(SelectedAlbum);
            Album album = win.EditAlbum();

            if (album == null)
            {
                return;
            }

            BusinessFacade.DataManager.DataManager.UpdateAlbum(album);

            // A null parent maps to the root's children. For example, moving an album from A to B
            // reloads B.ChildAlbums and then A.ChildAlbums; if the parent is unchanged, the same
            // list is reloaded twice.
            ObservableCollection<Album> parentChildAlbums = album.ParentAlbum == null ? rootNode.ChildAlbums : album.ParentAlbum.ChildAlbums;
            parentChildAlbums.Clear();
            foreach (Album child in BusinessFacade.DataManager.DataManager.GetChildAlbums(album.ParentAlbum))
            {
                parentChildAlbums.Add(child);
            }

            parentChildAlbums = album.OldParentAlbum == null ? rootNode.ChildAlbums : album.OldParentAlbum.ChildAlbums;
            parentChildAlbums.Clear();
            foreach (Album child in BusinessFacade.DataManager.DataManager.GetChildAlbums(album.OldParentAlbum))
            {
                parentChildAlbums.Add(child);
            }
        }
        /// <summary>
        /// Links the selected album to a target chosen in a dialog. Only the target's children are
        /// reloaded, because it is the only list that gains an entry.
        /// </summary>
        private void OnLinkAlbum(object sender, RoutedEventArgs e)
        {
            Album SelectedAlbum = (Album)AlbumTree.SelectedValue;
            if (SelectedAlbum == null)
            {
                return;
            }

            if (SelectedAlbum.Id == -1)
            {
                MessageBox.Show("Root Album cannot be linked.", "Delete Album");
                return;
            }
            LinkAlbum win = new LinkAlbum(SelectedAlbum);
            Album targetAlbum = win.GetLinkAlbum();
            if (targetAlbum == null)
            {
                return;
            }
            BusinessFacade.DataManager.DataManager.LinkAlbum(SelectedAlbum, targetAlbum);
            targetAlbum.ChildAlbums.Clear();
            foreach (Album child in BusinessFacade.DataManager.DataManager.GetChildAlbums(targetAlbum))
            {
                targetAlbum.ChildAlbums.Add(child);
            }
        }
        private void OnLinkImageClick(object sender, RoutedEventArgs e)
        {
            // Every selected image is collected, so the link applies to a multi-selection. Nothing
            // is reloaded afterwards.
            List<DbImage> listOfImages = new List<DbImage>();
            foreach (object objImage in ImagesListBox.SelectedItems)
            {
                listOfImages.Add(((DbImage)objImage));
            }

            if (listOfImages.Count == 0)
            {
                return;
            }
            {
                LinkImage win = new LinkImage();    
                {
                    Album targetAlbum = win.GetLinkAlbum(listOfImages);
                    if (targetAlbum == null)
                    {
                        return;
                    }

                    BusinessFacade.DataManager.DataManager.LinkImages(listOfImages, targetAlbum);
                }
            }
        }
        /// <summary>
        /// Deletes the selected album after a Yes confirmation and removes it from the tree without
        /// reloading from the store.
        /// </summary>
        private void OnDeleteAlbum(object sender, RoutedEventArgs e)
        {
            Album SelectedAlbum = (Album)AlbumTree.SelectedValue;
            if (SelectedAlbum == null)
            {
                return;
            }

            if (SelectedAlbum.Id == -1)
            {
                MessageBox.Show("Root Album cannot be deleted.", "Delete Album");
                return;
            }
            MessageBoxResult result = MessageBox.Show(String.Format("Are you sure you want to delete the '{0}' album?", SelectedAlbum.Name), "Delete Album", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }
            // The album is removed from the collection that holds it. A null or root ParentAlbum
            // means it is a top-level entry among the root node's children.
            BusinessFacade.DataManager.DataManager.DeleteAlbum(SelectedAlbum);
            if (SelectedAlbum.ParentAlbum != null && SelectedAlbum.ParentAlbum.Id != -1)
            {
                SelectedAlbum.ParentAlbum.ChildAlbums.Remove(SelectedAlbum);
            }
            else
            {
                rootNode.ChildAlbums.Remove(SelectedAlbum);
            }
        }
        #endregion

        #region ImageMethods

        /// <summary>
        /// Deletes the selected image after a Yes confirmation. It removes the image from the store
        /// first and then from the shown list.
        /// </summary>
        private void OnDeleteImageClick(object sender, RoutedEventArgs e)
        {
            DbImage SelectedImage = (DbImage)ImagesListBox.SelectedValue;
            if (SelectedImage == null)
            {
                return;
            }

            MessageBoxResult result = MessageBox.Show(String.Format("Are you sure you want to delete the '{0}' image?", SelectedImage.Name), "Delete Image", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }
            BusinessFacade.DataManager.DataManager.DeleteImage(SelectedImage);
            DbImages.Remove(SelectedImage);
        }

        /// <summary>
        /// Opens the selected image in the external viewer when it is installed. Otherwise the
        /// built-in PhotoView window is shown without blocking the main window.
        /// </summary>
        private void OnOpenImage(object sender, RoutedEventArgs e)
        {
            DbImage SelectedImage = (DbImage)ImagesListBox.SelectedItem;
            if (SelectedImage == null)
            {
                return;
            }

            if (SelectedImage.IsDeleted)
            {
                MessageBox.Show("This image cannot be opened as it was deleted from your file system.", "Open Image");
                return;
            }

            if (ViewerHelper.Is5DViewerInstalled())
            {
                ViewerHelper.OpenImageIn5DViewer(SelectedImage);
                return;
            }
            PhotoView win = new PhotoView();        
            win.SelectedPhoto = SelectedImage;
            win.Show();
        }
        #endregion

        /// <summary>
        /// The title is set when the window loads, from the current database file name.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SetWindowTitle();
        }
        
        /// <summary>
        /// Walks the generated tree containers from the top and descends into the item under the
        /// pointer. IsMouseOver is also true when the pointer is over a descendant, so the search
        /// ends at the deepest hovered item. For a pointer over a grandchild, the root item
        /// matches, its child matches, and the grandchild has no hovered child, so the grandchild
        /// is returned.
        /// </summary>
        private TreeViewItem GetItemUnderMouse(TreeViewItem ParentItem)
        {
            ItemCollection items = ParentItem != null ? ParentItem.Items : AlbumTree.Items;

            foreach (Album album in items)
            {
                TreeViewItem tvi = ParentItem != null ? (TreeViewItem)ParentItem.ItemContainerGenerator.ContainerFromItem(album) : (TreeViewItem)AlbumTree.ItemContainerGenerator.ContainerFromItem(album);
                // An item without a generated container ends the search at that level with null.
                if (tvi == null)
                {
                    return null;
                }
                if (tvi.IsMouseOver)
                {
                    TreeViewItem chTVI = GetItemUnderMouse(tvi);
                    return chTVI == null ? tvi : chTVI;
                }

            }
            return null;
        }

        /// <summary>
        /// Depth-first search that matches albums by Id, not by reference, so a reloaded instance
        /// of the same album is still found. It descends only into items that have a container and
        /// children. The container returned for a match may be null if none has been generated yet.
        /// </summary>
        private TreeViewItem GetItemFromAlbum(Album searchAlbum, TreeViewItem ParentItem)
        {
            ItemCollection items = ParentItem != null ? ParentItem.Items : AlbumTree.Items;

            foreach (Album album in items)
            {
                TreeViewItem tvi = ParentItem != null ? (TreeViewItem)ParentItem.ItemContainerGenerator.ContainerFromItem(album) : (TreeViewItem)AlbumTree.ItemContainerGenerator.ContainerFromItem(album);
                if (searchAlbum.Id == album.Id)
                {
                    return tvi;
                }
                
                if (tvi != null && tvi.Items.Count > 0)
                {
                    TreeViewItem chTVI = GetItemFromAlbum(searchAlbum, tvi);
                    if (chTVI != null)
                    {
                        return chTVI;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// A right-click selects the album under the pointer, so context-menu commands, which read
        /// AlbumTree.SelectedValue, act on that album.
        /// </summary>
        private void AlbumTree_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem selectedItem = GetItemUnderMouse(null);
            if (selectedItem != null)
            {
                selectedItem.IsSelected = true;
            }
        }

        private void OnOpenDatabaseClick(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".sqlite";
            dlg.Filter = "SQLite Database|*.sqlite";

            if (dlg.ShowDialog() == true)
            {
                BusinessFacade.DataManager.DataManager.OpenDatabase(dlg.FileName);
                // Menu state and the tree follow validation of the opened file, not just the
                // dialog result: a file that is not a database shows no root album, as at start.
                bool databaseLoaded = BusinessFacade.DataManager.DataManager.ValidateDatabase();
                string dbName = BusinessFacade.DataManager.DataManager.GetFileName(true);

                rootNode = new Album(-1, dbName, AlbumType.RegularAlbum, null, null);
                // Children are loaded even when validation fails; in that case the root is simply
                // not added to Albums.
                rootNode.ChildAlbums = BusinessFacade.DataManager.DataManager.GetAlbumCollection(rootNode);
                Albums = new ObservableCollection<Album>();
                if (databaseLoaded)
                {
                    Albums.Add(rootNode);
                }
                // Albums is a new collection here, so ItemsSource is reassigned for the tree to
                // show it.
                AlbumTree.ItemsSource = Albums;
                SetWindowTitle();
                menuAlbum.IsEnabled = databaseLoaded;
                menuImage.IsEnabled = databaseLoaded;
                menuDeleteDatabase.IsEnabled = databaseLoaded;
            }
        }
        /// <summary>
        /// Creates a new database file and shows an empty tree containing only the root. The menus
        /// are enabled only if CreateDatabase does not throw an ApplicationException.
        /// </summary>
        private void OnCreateDatabaseClick(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".sqlite";
            dlg.Filter = "SQLite Database|*.sqlite";

            if (dlg.ShowDialog() == true)
            {
                try
                {

                    BusinessFacade.DataManager.DataManager.CreateDatabase(dlg.FileName);
                    string dbName = BusinessFacade.DataManager.DataManager.GetFileName(true);

                    rootNode = new Album(-1, dbName, AlbumType.RegularAlbum, null, null);
                    Albums = new ObservableCollection<Album>();
                    Albums.Add(rootNode);
                    AlbumTree.ItemsSource = Albums;
                    SetWindowTitle();
                    menuAlbum.IsEnabled = true;
                    menuImage.IsEnabled = true;
                    menuDeleteDatabase.IsEnabled = true;
                }
                catch (ApplicationException)
                {
                    MessageBox.Show("There was an error creating a new database.", "Database Error");
                    return;
                }
            }
        }

        /// <summary>
        /// _isDragging keeps further MouseMove events from starting a second drag while one is in
        /// progress. The flag is reset in AlbumTree_Drop and Window_PreviewMouseLeftButtonUp.
        /// </summary>
        private void AlbumTree_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragging && e.LeftButton == MouseButtonState.Pressed && AlbumTree.SelectedValue != null)
            {
                _isDragging = true;
                try
                {
                    // The payload is the selected Album object itself. DragOver and Drop recognise
                    // it by its type.
                    DragDrop.DoDragDrop(AlbumTree, AlbumTree.SelectedValue, DragDropEffects.Move);
                }
                catch (Exception ex)
                {
                    // The drop handler runs inside DoDragDrop, so a failed move ends here.
                    MessageBox.Show(ex.Message, "Move Album");
                }
    
            }
        }

        private void ImagesListBox_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragging && e.LeftButton == MouseButtonState.Pressed)
            {
                _isDragging = true;
                // The selected items are copied into a new ObservableCollection<object>, the type
                // DragOver and Drop test for, so selection changes during the drag do not alter
                // the payload.
                DragDrop.DoDragDrop(ImagesListBox, new ObservableCollection<object>(ImagesListBox.SelectedItems.Cast<object>()), DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Only album and image drags show the Move cursor over the tree.
        /// </summary>
        private void AlbumTree_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(Album)) || e.Data.GetDataPresent(typeof(ObservableCollection<object>)))
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Hit-tests the tree at a point relative to AlbumTree and returns the Album bound as
        /// DataContext of the element that was hit. If that DataContext is not an Album, the result
        /// is null.
        /// </summary>
        private Album GetItemAtLocation(Point location)
        {
            Album album = null;
            HitTestResult hitTestResult = VisualTreeHelper.HitTest(AlbumTree, location);

            if (hitTestResult.VisualHit is FrameworkElement)
            {
                object element = (hitTestResult.VisualHit as FrameworkElement).DataContext;
                if (element is Album)
                {
                    album = (Album)element;
                }
            }
            return album;            
        }

        private void ImagesListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Handles both payload kinds. An Album is moved under the album under the pointer; an
        /// image collection is moved into that album.
        /// </summary>
        private void AlbumTree_Drop(object sender, DragEventArgs e)
        {
            _isDragging = false;
            if (e.Data.GetDataPresent(typeof(Album)))
            {
                Album sourceAlbum = (Album)e.Data.GetData(typeof(Album));
                Album targetAlbum = GetItemAtLocation(MouseUtilities.GetMousePosition(AlbumTree));
                if (targetAlbum == null)
                {
                    return;
                }
                if (sourceAlbum != targetAlbum)
                {
                    // An album cannot move under itself or one of its descendants, nor can the
                    // root, which is every album's ancestor.
                    for (Album ancestor = targetAlbum; ancestor != null; ancestor = ancestor.ParentAlbum)
                    {
                        if (ancestor.Id == sourceAlbum.Id)
                        {
                            return;
                        }
                    }
                    // Dropping an album onto its current parent changes nothing, so nothing is
                    // stored.
                    if (sourceAlbum.ParentAlbum == targetAlbum)
                    {
                        return;
                    }
                    // The previous parent is recorded before the change, because UpdateAlbum and
                    // the reload below both use OldParentAlbum.
                    sourceAlbum.OldParentAlbum = sourceAlbum.ParentAlbum;
                    sourceAlbum.ParentAlbum = targetAlbum;
                    BusinessFacade.DataManager.DataManager.UpdateAlbum(sourceAlbum);

                    // The target's children are rebuilt from the store so that the moved album
                    // appears there.
                    targetAlbum.ChildAlbums.Clear();
                    foreach (Album child in BusinessFacade.DataManager.DataManager.GetChildAlbums(targetAlbum))
                    {
                        targetAlbum.ChildAlbums.Add(child);
                    }

                    // A null or root previous parent maps to the root's children.
                    ObservableCollection<Album> parentChildAlbums = sourceAlbum.OldParentAlbum == null || sourceAlbum.OldParentAlbum.Id == -1 ? rootNode.ChildAlbums : sourceAlbum.OldParentAlbum.ChildAlbums;
                    parentChildAlbums.Clear();
                    foreach (Album child in BusinessFacade.DataManager.DataManager.GetChildAlbums(sourceAlbum.OldParentAlbum))
                    {
                        parentChildAlbums.Add(child);
                    }
                }
            }
            if (e.Data.GetDataPresent(typeof(ObservableCollection<object>)))
            {
                ObservableCollection<object> SelectedListOfImages = (ObservableCollection<object>)e.Data.GetData(typeof(ObservableCollection<object>));
                // The drop target album is the one bound to the element under the pointer.
                Album targetAlbum = GetItemAtLocation(MouseUtilities.GetMousePosition(AlbumTree));
                if (targetAlbum == null)
                {
                    return;
                }
                foreach (DbImage image in SelectedListOfImages)
                {                    
                    // An image already in the target album is skipped; the others move, and the
                    // list is reloaded.
                    if (image.ParentAlbum == targetAlbum)
                    {
                        continue;
                    }
                    // OldParentAlbum is set before ParentAlbum changes, the same order used for
                    // album moves.
                    image.OldParentAlbum = image.ParentAlbum;
                    image.ParentAlbum = targetAlbum;
                    BusinessFacade.DataManager.DataManager.UpdateImage(image);
                }
                DbImages.Clear();
                // The list is reloaded for the album selected in the tree, not the drop target, so
                // images moved out of the shown album disappear from it.
                ObservableCollection<DbImage> listOfImages = BusinessFacade.DataManager.DataManager.GetImages((Album)AlbumTree.SelectedItem);
                foreach (DbImage dbimage in listOfImages)
                {
                    DbImages.Add(dbimage);
                }
            }
        }
        /// <summary>
        /// Preview events tunnel through the whole window, so any left-button release resets the
        /// drag flag, even one that does not end over the tree.
        /// </summary>
        private void Window_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isDragging = false;
        }


        private void OnExitClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SetWindowTitle()
        {
            string title = "cellAnalyst";          
            string fName = BusinessFacade.DataManager.DataManager.GetFileName(true);
            
            if (fName != null)
            {
                title = fName + " - " + title;
            }
            Title = title;
        }

        /// <summary>
        /// After a Yes confirmation the database is deleted and the window closes.
        /// </summary>
        private void OnDeleteDatabaseClick(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Are you sure you want to delete this database?", "Confirmation", MessageBoxButton.YesNo); 
            if (result != MessageBoxResult.Yes)
            {
                return;
            }
            BusinessFacade.DataManager.DataManager.DeleteDatabase();
            Close();
        }

        /// <summary>
        /// Runs on the import worker thread and hands ParentAlbum to ImportFolderComplete on the UI
        /// thread. Invoke blocks the worker until the UI thread has finished.
        /// </summary>
        private void ImportFolderCallback(Album ParentAlbum)
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new BusinessFacade.Common.RefreshAlbumsDelegate(ImportFolderComplete), ParentAlbum);
        }
        private void ImportFolderComplete(Album ParentAlbum)
        {
            // A null parent means the import went under the root, so the root's children are
            // rebuilt.
            ObservableCollection<Album> parentChildAlbums = ParentAlbum == null ? rootNode.ChildAlbums : ParentAlbum.ChildAlbums;
            parentChildAlbums.Clear();
            foreach (Album child in BusinessFacade.DataManager.DataManager.GetChildAlbums(ParentAlbum))
            {
                parentChildAlbums.Add(child);
            }
            MessageBox.Show("Folder tree structure was imported successfully.", "Import Folder");
        }

        /// <summary>
        /// The selected album may be null here. It is passed by ref, so the folder dialog may
        /// choose a different parent.
        /// </summary>
        private void OnImportFolderClick(object sender, RoutedEventArgs e)
        {
            Album SelectedAlbum = (Album)AlbumTree.SelectedValue;

            ImportFolderWindow win = new ImportFolderWindow();
            NewImage win1 = new NewImage();
            bool processSubfolders;
            string folderPath = win.GetFolder(ref SelectedAlbum, out processSubfolders);

            if (folderPath == null)
            {
                return;
            }

            // Counts the files under the chosen folder, including subfolders when requested. Zero
            // ends the command with a message.
            int totalFilesNumber = BusinessFacade.DataManager.DataManager.GetFilesNumber(folderPath, processSubfolders);

            if (totalFilesNumber == 0)
            {
                MessageBox.Show("There are no images to import.", "Import Folder");
                return;
            }

            ProgressWindow progressWindow = new ProgressWindow();
            progressWindow.Owner = this;
            progressWindow.ImportProgressBar.Maximum = totalFilesNumber;
            progressWindow.Show();
            // Same static-field handoff as bulk analysis, but this path sets only the advance
            // delegate, not the initialize delegate or a header.
            Thread Th = new Thread(DataManager.ImportFolder);
            progressWindow.WorkerThread = Th;
            DataManager.advancePositionMethod = new BusinessFacade.Common.AdvancePositionDelegate(progressWindow.AdvanceProgressBarPosition);            
            DataManager.ParentAlbum = SelectedAlbum;
            DataManager.ImportFolderPath = folderPath;
            DataManager.ProcessSubfolders = processSubfolders;
            DataManager.RefreshAlbumsCallback = new BusinessFacade.Common.RefreshAlbumsDelegate(ImportFolderCallback);
            Th.Start();
        }
        private void OnImageHistoryClick(object sender, RoutedEventArgs e)
        {
            DbImage SelectedImage = (DbImage)ImagesListBox.SelectedValue;
            if (SelectedImage == null)
            {
                return;
            }
            ImageHistory win = new ImageHistory();
            win.ShowHistory(SelectedImage);

        }

        /// <summary>
        /// Pressing Return makes the text box read-only, which ends editing until a double-click
        /// makes it writable again.
        /// </summary>
        private void keyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (txt == null)
            {
                return;
            }
            if (e.Key == Key.Return ||e.Key == Key.Return)
            {
                txt.IsReadOnly = true;
            }
        }

        private void doubleClickEvent(object sender, MouseButtonEventArgs e)
        {
            TextBox txt = sender as TextBox;
            if (txt == null)
            {
                return;
            }
            txt.IsReadOnly = false;
        }

        /// <summary>
        /// Stores the new album name only when the text differs from the current name.
        /// OldParentAlbum is set equal to ParentAlbum so the update is not treated as a move. Edit
        /// mode ends in either case.
        /// </summary>
        private void albumEditCompleted(object sender, RoutedEventArgs e)
        {
            TreeViewEditableItem.TreeViewEditableItem item = sender as TreeViewEditableItem.TreeViewEditableItem;
            if (item == null)
            {
                return;
            }
            // The album renamed is the one selected in the tree, not necessarily the one whose
            // editor raised the event.
            Album album = (Album)AlbumTree.SelectedItem;
            if (item.Text != album.Name)
            {
                album.Name = item.Text;
                album.OldParentAlbum = album.ParentAlbum;
                BusinessFacade.DataManager.DataManager.UpdateAlbum(album);
            }
            album.IsInEditMode = false; 
        }
        /// <summary>
        /// Same rule as for albums: the selected image is stored only when its name changed, with
        /// OldParentAlbum equal to ParentAlbum, and edit mode ends either way.
        /// </summary>
        private void imageEditCompleted(object sender, RoutedEventArgs e)
        {
            TreeViewEditableItem.TreeViewEditableItem item = sender as TreeViewEditableItem.TreeViewEditableItem;
            if (item == null)
            {
                return;
            }
            DbImage image = (DbImage)ImagesListBox.SelectedItem;
            if (item.Text != image.Name)
            {
                image.Name = item.Text;
                image.OldParentAlbum = image.ParentAlbum;
                BusinessFacade.DataManager.DataManager.UpdateImage(image);
            }
            image.IsInEditMode = false; 
        }

        private void OnRenameAlbum(object sender, RoutedEventArgs e)
        {
            Album SelectedAlbum = (Album)AlbumTree.SelectedValue;
            if (SelectedAlbum == null)
            {
                return;
            }
            if (SelectedAlbum.Id == -1)
            {
                MessageBox.Show("Root album cannot be renamed.", "Rename Album");
                return;
            }

            // Setting false before true makes the property actually change even when it was
            // already true, so editing restarts.
            SelectedAlbum.IsInEditMode = false;
            SelectedAlbum.IsInEditMode = true;
        }

        private void OnRenameImageClick(object sender, RoutedEventArgs e)
        {
            DbImage SelectedImage = (DbImage)ImagesListBox.SelectedItem;
            if (SelectedImage == null)
            {
                return;
            }
            // Same false-then-true reset as for albums, so inline editing restarts for the
            // selected image.
            SelectedImage.IsInEditMode = false;
            SelectedImage.IsInEditMode = true;
        }

        /// <summary>
        /// The two mode buttons behave as an exclusive pair: checking FilteredModeButton sets Album
        /// false and Filtered true, giving FilteredMode, and the list is then reloaded.
        /// </summary>
        private void OnModeCommonChecked(object sender, RoutedEventArgs e)
        {
            AlbumModeButton.IsChecked = sender == AlbumModeButton;
            FilteredModeButton.IsChecked = sender == FilteredModeButton;
            DetermineGuiMode();
            RefreshGui();
        }

        /// <summary>
        /// Unchecking a button checks the other one, so one of the pair stays checked. Unchecking
        /// AlbumModeButton, for example, leaves Filtered checked and switches to FilteredMode.
        /// </summary>
        private void OnModeCommonUnchecked(object sender, RoutedEventArgs e)
        {
            AlbumModeButton.IsChecked = sender != AlbumModeButton;
            FilteredModeButton.IsChecked = sender != FilteredModeButton;
            DetermineGuiMode();
            RefreshGui();
        }

        private void DetermineGuiMode()
        {
            // IsChecked.Value requires the button to be checked or unchecked; a null
            // (indeterminate) state would throw.
            _guiMode = AlbumModeButton.IsChecked.Value ? GuiMode.AlbumMode : GuiMode.FilteredMode;
        }

        /// <summary>
        /// Reloads DbImages for the current mode. Album mode with no selection clears the list.
        /// Otherwise GetImages receives the selected album, which may be null in filtered mode, and
        /// a flag telling it whether to apply the filter.
        /// </summary>
        private void RefreshGui()
        {
            Album SelectedAlbum = (Album)AlbumTree.SelectedValue;

            if (SelectedAlbum == null && _guiMode == GuiMode.AlbumMode)
            {
                if (DbImages != null)
                {
                    DbImages.Clear();
                }
                return;
            }

            var list = BusinessFacade.DataManager.DataManager.GetImages(SelectedAlbum, _guiMode == GuiMode.FilteredMode);

            DbImages.Clear();
            foreach (var dbimage in list)
            {
                DbImages.Add(dbimage);
            }
        }
    }
}
