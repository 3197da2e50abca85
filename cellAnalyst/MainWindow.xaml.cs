/*
 * Declares the fields shared by the MainWindow partial: the shown images, the tree's root and
 * source collection, the drag flag, the album waiting for rename after its timer, and the current
 * mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using BusinessFacade.Model;
using BusinessFacade.DataManager;
using System.Windows.Threading;
using System.Threading;
using BusinessFacade.Provider;

namespace cellAnalyst
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Lets EditAlbumAfterAdding be passed to Dispatcher.Invoke from the timer callback.
        /// </summary>
        private delegate void EditAlbumAfterAddingDelegate(Album newAlbum);
        /// <summary>
        /// Handlers clear and refill this collection rather than replacing it, so bindings to it
        /// keep working.
        /// </summary>
        public DbImageCollection DbImages;
        /// <summary>
        /// Static, so it is shared by every MainWindow instance. It is replaced when a database is
        /// opened or created.
        /// </summary>
        public static ObservableCollection<Album> Albums = new ObservableCollection<Album>();
        /// <summary>
        /// True from the start of a drag until a drop on the tree or a left-button release in the
        /// window.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Album with Id -1 whose ChildAlbums are the top-level albums.
        /// </summary>
        private Album rootNode;
        public static CollectionViewFactoryConverter CollectionViewFactoryConverter = new CollectionViewFactoryConverter();
        /// <summary>
        /// Set by OnNewAlbumClick and read by the timer callback on its way to
        /// EditAlbumAfterAdding.
        /// </summary>
        private Album albumToEdit;
        private GuiMode _guiMode;
        private System.Threading.Timer timer;
    }
}
