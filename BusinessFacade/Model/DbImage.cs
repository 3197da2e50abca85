using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace BusinessFacade.Model
{
    /// <summary>
    /// An image record of the database; the file itself stays where Source points.
    /// </summary>
    public class DbImage : ModelBase
    {
        #region Private Members

        private string _name;
        private bool _isInEditMode;

        #endregion

        #region Constructors

        public DbImage(long id, string source, string name, string annotation, Album parentAlbum)
        {
            Id = id;
            Source = source;
            _name = name;
            Annotation = annotation;
            ParentAlbum = parentAlbum;
        }

        #endregion

        #region Properties

        public long Id { get; set; }
        public string Source { get; set; }
        public string Annotation { get; set; }
        public Album ParentAlbum { get; set; }
        public Album OldParentAlbum { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool IsInEditMode
        {
            get { return _isInEditMode; }
            set
            {
                _isInEditMode = value;
                OnPropertyChanged("IsInEditMode");
            }
        }

        /// <summary>
        /// True when the file at Source no longer exists.
        /// </summary>
        public bool IsDeleted
        {
            get { return !File.Exists(Source); }
        }

        public BitmapImage Image
        {
            get { return new BitmapImage(new Uri(Source)); }
        }

        #endregion
    }

    /// <summary>
    /// The image list cellAnalyst shows; app.xaml creates it through an ObjectDataProvider.
    /// </summary>
    public class DbImageCollection : System.Collections.ObjectModel.ObservableCollection<DbImage>
    {
    }
}
