using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace cellAnalyst
{
    /// <summary>
    /// Gives the album tree a collection view over an album's ChildAlbums. The view follows the
    /// collection's changes, so rebuilding ChildAlbums in place updates the tree.
    /// </summary>
    public class CollectionViewFactoryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IList list = value as IList;
            if (list == null)
            {
                return null;
            }
            return new ListCollectionView(list);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
