using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using BusinessFacade.DataManager;
using BusinessFacade.Model;
using BusinessFacade.Provider;
using Xunit;

namespace tests
{
    /// <summary>
    /// Each test works on a new database in a temporary folder, through DataManager as the
    /// programs call it.
    /// </summary>
    public abstract class DatabaseTest : IDisposable
    {
        protected readonly string _folder;
        protected readonly Album _root;

        protected DatabaseTest()
        {
            _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(_folder);
            DataManager.CreateDatabase(Path.Combine(_folder, "cells.sqlite"));
            DataManager.ClearFilter();
            _root = new Album(-1, DataManager.GetFileName(true), AlbumType.RegularAlbum, null, null);
        }

        public void Dispose()
        {
            if (DataManager.ValidateDatabase())
            {
                DataManager.DeleteDatabase();
            }
            Directory.Delete(_folder, true);
        }

        protected Album NewAlbum(string name, Album parent, AlbumType type = AlbumType.RegularAlbum, string query = null)
        {
            Album album = new Album(long.MinValue, name, type, null, query, parent);
            DataManager.InsertAlbum(album);
            return album;
        }

        protected string NewImageFile(string name, Color color)
        {
            string path = Path.Combine(_folder, name);
            using (Bitmap bitmap = new Bitmap(60, 60))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.FillEllipse(new SolidBrush(color), 20, 20, 12, 12);
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }

        protected DbImage NewImage(string name, Album album)
        {
            DbImage image = new DbImage(-1, Path.Combine(_folder, name), name, null, album);
            DataManager.InsertImage(image);
            return image;
        }
    }

    public class DataManagerTests : DatabaseTest
    {
        private static string[] Names(IEnumerable<Album> albums)
        {
            return albums.Select(album => album.Name).ToArray();
        }

        private static string[] Names(IEnumerable<DbImage> images)
        {
            return images.Select(image => image.Name).ToArray();
        }

        [Fact]
        public void CreateOpenAndDeleteDatabase()
        {
            string path = Path.Combine(_folder, "cells.sqlite");
            Assert.True(DataManager.ValidateDatabase());
            Assert.Equal("cells", DataManager.GetFileName(true));

            string other = Path.Combine(_folder, "other.sqlite");
            DataManager.CreateDatabase(other);
            NewAlbum("Blood", _root);
            DataManager.OpenDatabase(path);
            Assert.Empty(DataManager.GetAlbumCollection(_root));
            DataManager.OpenDatabase(other);
            Assert.Equal(new[] { "Blood" }, Names(DataManager.GetAlbumCollection(_root)));

            DataManager.DeleteDatabase();
            Assert.False(File.Exists(other));
            Assert.False(DataManager.ValidateDatabase());
            Assert.Null(DataManager.GetFileName(true));
            DataManager.OpenDatabase(path);
        }

        [Theory]
        [InlineData("not a database")]
        [InlineData("")]
        public void OpenFileThatIsNotCellAnalystDatabase(string content)
        {
            string path = Path.Combine(_folder, "other.sqlite");
            File.WriteAllText(path, content);
            DataManager.OpenDatabase(path);
            Assert.False(DataManager.ValidateDatabase());
            Assert.Empty(DataManager.GetAlbumCollection(_root));
            Assert.Empty(DataManager.GetImages(_root));
            Assert.Empty(DataManager.GetImages(null, true));
            SqliteProvider.DatabasePath = null;
            Assert.Empty(DataManager.GetImages(null, true));
            DataManager.OpenDatabase(Path.Combine(_folder, "cells.sqlite"));
        }

        [Fact]
        public void CreateDatabaseWhereItCannotWrite()
        {
            Assert.Throws<ApplicationException>(() => DataManager.CreateDatabase(Path.Combine(_folder, "missing", "cells.sqlite")));
            Assert.Equal("cells", DataManager.GetFileName(true));
        }

        [Fact]
        public void NewAlbumUnderRootAndUnderParent()
        {
            Album cells = NewAlbum("Cells", _root);
            Album blood = NewAlbum("Blood", cells);
            Assert.NotEqual(cells.Id, blood.Id);

            Album top = DataManager.GetChildAlbums(_root).Single();
            Assert.Equal(cells.Id, top.Id);
            Assert.Same(_root, top.ParentAlbum);
            Assert.Equal(-1, DataManager.GetChildAlbums(null).Single().ParentAlbum.Id);
            Assert.Equal(new[] { "Blood" }, Names(top.ChildAlbums));
            Assert.Same(top, top.ChildAlbums[0].ParentAlbum);
            Assert.Equal(cells.Id, DataManager.ReadAlbum(blood.Id).ParentAlbum.Id);
            Assert.Equal(-1, DataManager.ReadAlbum(cells.Id).ParentAlbum.Id);
        }

        [Fact]
        public void EditAlbumMovesAndRenames()
        {
            Album cells = NewAlbum("Cells", _root);
            Album blood = NewAlbum("Blood", _root);
            blood.Name = "Blood 2";
            blood.SQLQuery = "Name LIKE '%x%'";
            blood.OldParentAlbum = blood.ParentAlbum;
            blood.ParentAlbum = cells;
            DataManager.UpdateAlbum(blood);

            Assert.Equal(new[] { "Cells" }, Names(DataManager.GetChildAlbums(_root)));
            Album moved = DataManager.GetChildAlbums(cells).Single();
            Assert.Equal("Blood 2", moved.Name);
            Assert.Equal("Name LIKE '%x%'", moved.SQLQuery);
        }

        [Fact]
        public void LinkAlbumAndImagesOnce()
        {
            Album cells = NewAlbum("Cells", _root);
            Album blood = NewAlbum("Blood", _root);
            DbImage image = NewImage("a.png", cells);
            DataManager.LinkAlbum(blood, cells);
            DataManager.LinkAlbum(blood, cells);
            DataManager.LinkImages(new List<DbImage> { image }, blood);
            DataManager.LinkImages(new List<DbImage> { image }, blood);

            Album linked = DataManager.GetChildAlbums(cells).Single();
            Assert.Equal(blood.Id, linked.Id);
            Assert.Same(cells, linked.ParentAlbum);
            Assert.Equal(new[] { "Blood", "Cells" }, Names(DataManager.GetChildAlbums(_root)).OrderBy(name => name));
            DbImage linkedImage = DataManager.GetImages(blood).Single();
            Assert.Same(blood, linkedImage.ParentAlbum);

            // A rename of the linked album keeps it where it is stored.
            linked.Name = "Blood 2";
            linked.OldParentAlbum = linked.ParentAlbum;
            DataManager.UpdateAlbum(linked);
            Assert.Equal(-1, DataManager.ReadAlbum(blood.Id).ParentAlbum.Id);
        }

        [Fact]
        public void DeleteAlbumWithSubAlbumsAndImages()
        {
            Album cells = NewAlbum("Cells", _root);
            Album blood = NewAlbum("Blood", cells);
            Album other = NewAlbum("Other", _root);
            DbImage image = NewImage("a.png", blood);
            DbImage kept = NewImage("b.png", other);
            DataManager.LinkImages(new List<DbImage> { kept }, blood);
            DataManager.LinkAlbum(other, blood);

            DataManager.DeleteAlbum(cells);

            Assert.Null(DataManager.ReadAlbum(blood.Id));
            Assert.Null(DataManager.ReadImage(image.Id));
            Assert.NotNull(DataManager.ReadImage(kept.Id));
            Assert.Equal(new[] { "Other" }, Names(DataManager.GetChildAlbums(_root)));
            Assert.Empty(DataManager.GetImages(new Album(blood.Id, "Blood", AlbumType.RegularAlbum, null, null)));
        }

        [Fact]
        public void AddMoveAndDeleteImages()
        {
            Album cells = NewAlbum("Cells", _root);
            Album blood = NewAlbum("Blood", _root);
            List<DbImage> images = new List<DbImage>
            {
                new DbImage(-1, NewImageFile("a.png", Color.Black), "a.png", "first", cells),
                new DbImage(-1, Path.Combine(_folder, "gone.png"), "gone.png", null, cells)
            };
            DataManager.InsertImages(images);
            Assert.False(images[0].IsDeleted);
            Assert.True(images[1].IsDeleted);

            images[0].Name = "renamed";
            images[0].OldParentAlbum = images[0].ParentAlbum;
            images[0].ParentAlbum = blood;
            DataManager.UpdateImage(images[0]);
            DataManager.DeleteImage(images[1]);

            Assert.Empty(DataManager.GetImages(cells));
            DbImage moved = DataManager.GetImages(blood).Single();
            Assert.Equal("renamed", moved.Name);
            Assert.Equal("first", moved.Annotation);
            Assert.Null(DataManager.ReadImage(images[1].Id));
        }

        [Fact]
        public void SearchWithDerivedAlbumQuery()
        {
            Album cells = NewAlbum("Cells", _root);
            Album blood = NewAlbum("Blood", _root);
            NewImage("blood1.png", blood);
            NewImage("blood2.png", cells);
            NewImage("skin.png", cells);
            Album search = NewAlbum("Search", _root, AlbumType.Derived, "Name LIKE '%blood%'");

            ObservableCollection<DbImage> found = DataManager.GetImages(search, true);
            Assert.Equal(new[] { "blood2.png", "blood1.png" }, Names(found));
            Assert.Equal(new[] { "Cells", "Blood" }, found.Select(image => image.ParentAlbum.Name).ToArray());
            // The filter stays for other albums until it is cleared.
            Assert.Equal(2, DataManager.GetImages(cells, true).Count);
            Assert.Equal(2, DataManager.GetImages(cells, false).Count);

            DataManager.ClearFilter();
            found = DataManager.GetImages(null, true);
            Assert.Equal(3, found.Count);
            Assert.Same(found[0].ParentAlbum, found[1].ParentAlbum);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ImportFolder(bool processSubfolders)
        {
            string folder = Path.Combine(_folder, "Slides");
            Directory.CreateDirectory(Path.Combine(folder, "Day1"));
            File.WriteAllText(Path.Combine(folder, "a.TIF"), string.Empty);
            File.WriteAllText(Path.Combine(folder, "b.stk"), string.Empty);
            File.WriteAllText(Path.Combine(folder, "notes.txt"), string.Empty);
            File.WriteAllText(Path.Combine(folder, "Day1", "c.jpeg"), string.Empty);
            Album cells = NewAlbum("Cells", _root);
            List<string> advanced = new List<string>();
            Album refreshed = null;

            DataManager.ImportFolderPath = folder;
            DataManager.ParentAlbum = cells;
            DataManager.ProcessSubfolders = processSubfolders;
            DataManager.advancePositionMethod = advanced.Add;
            DataManager.RefreshAlbumsCallback = album => refreshed = album;
            DataManager.ImportFolder();

            Assert.Same(cells, refreshed);
            Assert.Equal(DataManager.GetFilesNumber(folder, processSubfolders), advanced.Count);
            Album slides = DataManager.GetChildAlbums(cells).Single();
            Assert.Equal("Slides", slides.Name);
            Assert.Equal(new[] { "a.TIF", "b.stk" }, Names(DataManager.GetImages(slides)));
            Assert.Equal(processSubfolders ? new[] { "Day1" } : new string[0], Names(slides.ChildAlbums));
            Assert.Equal(processSubfolders ? 3 : 2, advanced.Count);
        }
    }
}
