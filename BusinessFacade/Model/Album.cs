using System.Collections.ObjectModel;

namespace BusinessFacade.Model
{
    /// <summary>
    /// An album of the database. The root album has Id -1 and is never stored.
    /// </summary>
    public class Album : ModelBase
    {
        #region Private Members

        private string _name;
        private bool _isInEditMode;
        private ObservableCollection<Album> _childAlbums;

        #endregion

        #region Constructors

        public Album(long id, string name, AlbumType type, string annotation, string sqlQuery)
            : this(id, name, type, annotation, sqlQuery, null)
        {
        }

        public Album(long id, string name, AlbumType type, string annotation, string sqlQuery, Album parentAlbum)
        {
            Id = id;
            _name = name;
            Type = type;
            Annotation = annotation;
            SQLQuery = sqlQuery;
            ParentAlbum = parentAlbum;
        }

        #endregion

        #region Properties

        public long Id { get; set; }
        public AlbumType Type { get; set; }
        public string Annotation { get; set; }
        public string SQLQuery { get; set; }
        public Album ParentAlbum { get; set; }
        /// <summary>
        /// The parent before an edit or a drag; UpdateAlbum moves the album only when it differs
        /// from ParentAlbum.
        /// </summary>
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
        /// Loaded from the database on first read.
        /// </summary>
        public ObservableCollection<Album> ChildAlbums
        {
            get
            {
                if (_childAlbums == null)
                {
                    _childAlbums = DataManager.DataManager.GetChildAlbums(this);
                }
                return _childAlbums;
            }
            set { _childAlbums = value; }
        }

        #endregion
    }
}
