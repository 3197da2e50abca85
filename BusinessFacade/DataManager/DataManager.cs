/*
 * Stores albums, images, analyses with their objects, and image versions in the current SQLite
 * database through SqliteProvider, and turns rows into model objects by column position. Albums
 * form a tree by ParentId whose top level is an unstored root with Id -1, and AlbumLinks and
 * ImageLinks let an album or image also appear under further albums. The three ThreadStart jobs,
 * ImportFolder, BulkAnalysis and InsertAnalysis, take their inputs and callbacks from one shared
 * set of public static fields, which must be set before the thread starts. GetFilesNumber and
 * GetImagesNumber count the same items that the import and bulk jobs later report one by one
 * through advancePositionMethod, so a caller can size its progress display first. Deletes cascade
 * by hand from albums to images to analyses and objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using BusinessFacade.Common;
using BusinessFacade.Model;
using BusinessFacade.Provider;
using Microsoft.Data.Sqlite;

namespace BusinessFacade.DataManager
{
    /// <summary>
    /// The facade the three programs use for the current database. The background jobs are
    /// ThreadStart entries that read their inputs from the static fields below.
    /// </summary>
    public static class DataManager
    {
        #region Background Job Inputs

        /// <summary>
        /// Read only by the private ImportFolder; its last path segment becomes the new album's
        /// name.
        /// </summary>
        public static string ImportFolderPath;
        /// <summary>
        /// ImportFolder uses it as the parent of the new album and BulkAnalysis as the album to
        /// analyse, and both pass it to RefreshAlbumsCallback when done; null stands for the root
        /// in both jobs.
        /// </summary>
        public static Album ParentAlbum;
        /// <summary>
        /// Read by the import and bulk jobs; GetFilesNumber and GetImagesNumber take the same
        /// choice as a parameter, and the two must agree for the counted total to match the
        /// reported steps.
        /// </summary>
        public static bool ProcessSubfolders;
        /// <summary>
        /// Called once per imported file with its path, once per bulk image with its Source, and by
        /// InsertAnalysis once per saved object with an empty string; none of these calls checks
        /// for null.
        /// </summary>
        public static AdvancePositionDelegate advancePositionMethod;
        /// <summary>
        /// Read only by BulkAnalysis, which calls it with an image's Source before that image is
        /// analysed.
        /// </summary>
        public static AdvancePositionDelegate initializePositionMethod;
        /// <summary>
        /// Called at the end of ImportFolder and BulkAnalysis, not by InsertAnalysis.
        /// </summary>
        public static RefreshAlbumsDelegate RefreshAlbumsCallback;
        /// <summary>
        /// Bulk parameters: AnalyseImage passes Area, Contrast and Roundness to the engine and
        /// stores them on each analysis, Area as its Size.
        /// </summary>
        public static int Area;
        public static int Contrast;
        public static int Roundness;
        /// <summary>
        /// When set, AnalyseImage derives the saliency from each image's pixel count; when clear,
        /// the saliency is 0.
        /// </summary>
        public static bool DefaultSaliency;
        /// <summary>
        /// Read by InsertAnalysis; its Objects must be set, and only those with ObjectVisible are
        /// saved.
        /// </summary>
        public static Analysis AnalysisToSave;
        /// <summary>
        /// Called by InsertAnalysis after SaveAnalysis has committed.
        /// </summary>
        public static AnalysisCompleteDelegate AnalysisCompleteCallback;

        #endregion

        #region Private Members

        /// <summary>
        /// The extensions of the programs' open dialogs.
        /// </summary>
        private static readonly string[] ImageExtensions = { ".tif", ".tiff", ".bmp", ".png", ".jpg", ".jpeg", ".gif", ".stk" };

        /// <summary>
        /// The PixObject values stored for each object, in the order of the Objects table.
        /// </summary>
        private static readonly string[] ObjectColumns = { "Number", "Birth", "Dim", "Frame", "Integral", "Length", "TotalIntegral", "Death", "Curvature", "ContourCount" };

        /// <summary>
        /// ReadAlbum reads these by position, so index 5 is ParentId; a change of order here must
        /// be matched in the record readers.
        /// </summary>
        private const string AlbumColumns = "Id, Name, Type, Annotation, SQLQuery, ParentId";
        /// <summary>
        /// ReadImage and the filtered query read these by position, index 4 being AlbumId.
        /// </summary>
        private const string ImageColumns = "Id, Source, Name, Annotation, AlbumId";
        /// <summary>
        /// ReadAnalysis reads these positions in this order, TimeStamp as ticks.
        /// </summary>
        private const string AnalysisColumns = "Id, ImageId, Type, Size, Contrast, Roundness, Saliency, LightObjects, DarkObjects, TimeStamp";
        /// <summary>
        /// Key of the setting behind MaxObjectsForAnalysis and SaveAnalysisSettings.
        /// </summary>
        private const string HistogramSensitivitySetting = "HistogramSensitivity";

        /// <summary>
        /// The SQL condition of the last Derived album searched; null shows every image.
        /// </summary>
        private static string _filter;

        #endregion

        #region Database

        /// <summary>
        /// False also where the current file is not an SQLite database.
        /// </summary>
        public static bool ValidateDatabase()
        {
            // A null path short-circuits before any file check; only HasSchema can raise
            // SqliteException here, as for a file that is not a database.
            string path = SqliteProvider.DatabasePath;
            try
            {
                return path != null && File.Exists(path) && SqliteProvider.HasSchema();
            }
            catch (SqliteException)
            {
                return false;
            }
        }

        public static string GetFileName(bool withoutExtension)
        {
            string path = SqliteProvider.DatabasePath;
            // Null when no database is open; RootAlbum then gets a null name.
            if (path == null)
            {
                return null;
            }
            return withoutExtension ? Path.GetFileNameWithoutExtension(path) : Path.GetFileName(path);
        }

        public static void OpenDatabase(string path)
        {
            // Only sets the path; nothing is checked until ValidateDatabase runs.
            SqliteProvider.DatabasePath = path;
        }

        /// <summary>
        /// Where the file cannot be created, the previous database stays the current one.
        /// </summary>
        public static void CreateDatabase(string path)
        {
            string previousPath = SqliteProvider.DatabasePath;
            // The path is set first because CreateSchema works on the current database path.
            SqliteProvider.DatabasePath = path;
            try
            {
                SqliteProvider.CreateSchema();
            }
            catch (Exception ex)
            {
                // Restores the old path so a failed create leaves the open database as it was; the
                // cause travels as InnerException.
                SqliteProvider.DatabasePath = previousPath;
                throw new ApplicationException("The database cannot be created.", ex);
            }
        }

        public static void DeleteDatabase()
        {
            // Pooled connections can keep the file open, which would make File.Delete fail while
            // it is in use; clearing every pool closes them first.
            SqliteConnection.ClearAllPools();
            File.Delete(SqliteProvider.DatabasePath);
            // With the path null, ValidateDatabase returns false and the album and image lists
            // come back empty.
            SqliteProvider.DatabasePath = null;
        }

        #endregion

        #region Albums

        public static ObservableCollection<Album> GetAlbumCollection(Album rootAlbum)
        {
            // An empty collection, not an exception, when no valid database is open.
            if (!ValidateDatabase())
            {
                return new ObservableCollection<Album>();
            }
            return GetChildAlbums(rootAlbum);
        }

        /// <summary>
        /// The albums stored under parent and those linked into it; null and the root both mean
        /// the top level.
        /// </summary>
        public static ObservableCollection<Album> GetChildAlbums(Album parent)
        {
            // The root has Id -1, the ParentId that IdOf stores for top-level albums.
            Album parentAlbum = parent ?? RootAlbum();
            // UNION drops duplicate rows, so an album both stored under and linked into parent
            // appears once, and ORDER BY sorts the combined result; every album read gets
            // parentAlbum as its ParentAlbum, a linked one too.
            return new ObservableCollection<Album>(SqliteProvider.Query(
                "SELECT " + AlbumColumns + " FROM Albums WHERE ParentId = $0 UNION " +
                "SELECT " + AlbumColumns + " FROM Albums WHERE Id IN (SELECT AlbumId FROM AlbumLinks WHERE TargetId = $0) ORDER BY Id",
                record => ReadAlbum(record, parentAlbum), parentAlbum.Id));
        }

        /// <summary>
        /// The album with its parents; null for an unknown id.
        /// </summary>
        public static Album ReadAlbum(long id)
        {
            // ReadAlbumOrRoot reads the parent the same way, so the whole chain of ancestors is
            // loaded with one query per level: an album two levels below the root costs two
            // queries.
            return SqliteProvider.Query("SELECT " + AlbumColumns + " FROM Albums WHERE Id = $0",
                record => ReadAlbum(record, ReadAlbumOrRoot(record.GetInt64(5))), id).FirstOrDefault();
        }

        public static void InsertAlbum(Album album)
        {
            // Execute's return value becomes the album's Id; ImportFolder relies on it being set
            // before images refer to the album.
            album.Id = SqliteProvider.Execute("INSERT INTO Albums (Name, Type, Annotation, SQLQuery, ParentId) VALUES ($0, $1, $2, $3, $4)",
                album.Name, (int)album.Type, album.Annotation, album.SQLQuery, IdOf(album.ParentAlbum));
        }

        /// <summary>
        /// The parent is stored only for a move: a rename sets OldParentAlbum to ParentAlbum, which
        /// keeps a linked album where it is stored.
        /// </summary>
        public static void UpdateAlbum(Album album)
        {
            // The ParentId clause is added only on a move, while $4 is passed either way.
            SqliteProvider.Execute("UPDATE Albums SET Name = $0, Type = $1, Annotation = $2, SQLQuery = $3" +
                (album.OldParentAlbum != album.ParentAlbum ? ", ParentId = $4" : string.Empty) + " WHERE Id = $5",
                album.Name, (int)album.Type, album.Annotation, album.SQLQuery, IdOf(album.ParentAlbum), album.Id);
        }

        public static void LinkAlbum(Album album, Album targetAlbum)
        {
            // INSERT OR IGNORE turns a row the table's constraints reject into a no-op rather than
            // an error.
            SqliteProvider.Execute("INSERT OR IGNORE INTO AlbumLinks (AlbumId, TargetId) VALUES ($0, $1)", album.Id, targetAlbum.Id);
        }

        public static void DeleteAlbum(Album album)
        {
            DeleteAlbum(album.Id);
        }

        #endregion

        #region Images

        public static ObservableCollection<DbImage> GetImages(Album album)
        {
            if (!ValidateDatabase())
            {
                return new ObservableCollection<DbImage>();
            }
            // Null means the root, so images stored with AlbumId -1 are listed.
            Album parentAlbum = album ?? RootAlbum();
            // As in GetChildAlbums, UNION lists an image once when it is both stored in and linked
            // into the album, and every image carries parentAlbum as its parent.
            return new ObservableCollection<DbImage>(SqliteProvider.Query(
                "SELECT " + ImageColumns + " FROM Images WHERE AlbumId = $0 UNION " +
                "SELECT " + ImageColumns + " FROM Images WHERE Id IN (SELECT ImageId FROM ImageLinks WHERE AlbumId = $0) ORDER BY Id",
                record => ReadImage(record, parentAlbum), parentAlbum.Id));
        }

        /// <summary>
        /// Filtered: a Derived album's SQL query becomes the filter, and every image of the
        /// database that meets it is returned with its own album, one instance per album.
        /// </summary>
        public static ObservableCollection<DbImage> GetImages(Album album, bool filtered)
        {
            // Unfiltered calls leave _filter as it is.
            if (!filtered)
            {
                return GetImages(album);
            }
            if (!ValidateDatabase())
            {
                return new ObservableCollection<DbImage>();
            }
            // Any other album keeps the previous filter, so a filtered call for a non-Derived
            // album repeats the last search, or lists every image after ClearFilter.
            if (album != null && album.Type == AlbumType.Derived && !string.IsNullOrEmpty(album.SQLQuery))
            {
                _filter = album.SQLQuery;
            }
            // Caches albums by AlbumId so each is read once per call: twenty images spread over
            // albums 3 and 7 cost two album reads.
            Dictionary<long, Album> albums = new Dictionary<long, Album>();
            // The filter is inserted as SQL text after WHERE; ordering by AlbumId keeps the images
            // of one album together.
            return new ObservableCollection<DbImage>(SqliteProvider.Query(
                "SELECT " + ImageColumns + " FROM Images" + (_filter == null ? string.Empty : " WHERE " + _filter) + " ORDER BY AlbumId, Id",
                record =>
                {
                    long albumId = record.GetInt64(4);
                    if (!albums.ContainsKey(albumId))
                    {
                        albums[albumId] = ReadAlbumOrRoot(albumId);
                    }
                    return ReadImage(record, albums[albumId]);
                }));
        }

        public static void ClearFilter()
        {
            // After this, filtered calls list every image until a Derived album sets a new filter.
            _filter = null;
        }

        /// <summary>
        /// The image with its album; null for an unknown id.
        /// </summary>
        public static DbImage ReadImage(long id)
        {
            // Index 4 is AlbumId; -1 gives a fresh root album.
            return SqliteProvider.Query("SELECT " + ImageColumns + " FROM Images WHERE Id = $0",
                record => ReadImage(record, ReadAlbumOrRoot(record.GetInt64(4))), id).FirstOrDefault();
        }

        public static void InsertImages(List<DbImage> images)
        {
            // Inserts one at a time, setting each image's Id in turn.
            foreach (DbImage image in images)
            {
                InsertImage(image);
            }
        }

        public static void InsertImage(DbImage image)
        {
            // The parent's Id is stored, -1 for a null parent, and the returned value becomes the
            // image's Id.
            image.Id = SqliteProvider.Execute("INSERT INTO Images (Source, Name, Annotation, AlbumId) VALUES ($0, $1, $2, $3)",
                image.Source, image.Name, image.Annotation, IdOf(image.ParentAlbum));
        }

        /// <summary>
        /// As UpdateAlbum, the album is stored only for a move.
        /// </summary>
        public static void UpdateImage(DbImage image)
        {
            // AlbumId is written only when OldParentAlbum differs from ParentAlbum; $3 is passed
            // either way.
            SqliteProvider.Execute("UPDATE Images SET Source = $0, Name = $1, Annotation = $2" +
                (image.OldParentAlbum != image.ParentAlbum ? ", AlbumId = $3" : string.Empty) + " WHERE Id = $4",
                image.Source, image.Name, image.Annotation, IdOf(image.ParentAlbum), image.Id);
        }

        public static void LinkImages(List<DbImage> images, Album album)
        {
            foreach (DbImage image in images)
            {
                // Adds links only: the image stays stored in its own album.
                SqliteProvider.Execute("INSERT OR IGNORE INTO ImageLinks (ImageId, AlbumId) VALUES ($0, $1)", image.Id, album.Id);
            }
        }

        public static void DeleteImage(DbImage image)
        {
            DeleteImage(image.Id);
        }

        #endregion

        #region Import Folder

        /// <summary>
        /// Counts the image files ImportFolder adds.
        /// </summary>
        public static int GetFilesNumber(string path, bool processSubfolders)
        {
            // Counts only files whose extension is in ImageExtensions, the same set ImportFolder
            // imports.
            int number = GetImageFiles(path).Count();
            if (processSubfolders)
            {
                // Recurses through every level, as ImportFolder does with ProcessSubfolders set: a
                // folder with 4 images and one subfolder with 2 gives 6.
                foreach (string folder in Directory.GetDirectories(path))
                {
                    number += GetFilesNumber(folder, true);
                }
            }
            return number;
        }

        /// <summary>
        /// ThreadStart entry: imports ImportFolderPath as an album under ParentAlbum.
        /// </summary>
        public static void ImportFolder()
        {
            // The static inputs are read at this point, so ImportFolderPath, ParentAlbum,
            // ProcessSubfolders and advancePositionMethod must be set before the thread starts.
            ImportFolder(ImportFolderPath, ParentAlbum);
            // Called only after the whole tree is imported; an exception during import skips it.
            RefreshAlbumsCallback(ParentAlbum);
        }

        #endregion

        #region Analyses

        /// <summary>
        /// The number of objects cellCounter reads from one analysis.
        /// </summary>
        public static int MaxObjectsForAnalysis
        {
            get
            {
                // Null when the setting was never saved, giving 1000; Convert.ToInt32 accepts
                // whichever numeric type comes back.
                object value = SqliteProvider.GetSetting(HistogramSensitivitySetting);
                return value == null ? 1000 : Convert.ToInt32(value);
            }
        }

        public static void SaveAnalysisSettings(int histogramSensitivity)
        {
            SqliteProvider.SetSetting(HistogramSensitivitySetting, histogramSensitivity);
        }

        /// <summary>
        /// The analysis, with its objects when readObjects is set; null for an unknown id.
        /// </summary>
        public static Analysis ReadAnalysis(long id, bool readObjects)
        {
            // ReadAnalysis here is the record reader overload, not this method.
            Analysis analysis = SqliteProvider.Query("SELECT " + AnalysisColumns + " FROM Analyses WHERE Id = $0", ReadAnalysis, id).FirstOrDefault();
            if (analysis != null && readObjects)
            {
                ReadObjects(analysis);
            }
            return analysis;
        }

        /// <summary>
        /// The image's analyses, newest first. Nothing of the filter is read.
        /// </summary>
        public static ObservableCollection<Analysis> GetAnalysisHistory(DbImage image, AnalysisFilterCriteria filter)
        {
            // The filter parameter is not used; ties on TimeStamp are broken by Id, so of two
            // analyses with the same time the later insert comes first.
            return new ObservableCollection<Analysis>(SqliteProvider.Query(
                "SELECT " + AnalysisColumns + " FROM Analyses WHERE ImageId = $0 ORDER BY TimeStamp DESC, Id DESC", ReadAnalysis, image.Id));
        }

        public static void DeleteAnalysis(Analysis analysis)
        {
            // Objects go first so no object row is left referring to a removed analysis.
            SqliteProvider.Execute("DELETE FROM Objects WHERE AnalysisId = $0", analysis.Id);
            SqliteProvider.Execute("DELETE FROM Analyses WHERE Id = $0", analysis.Id);
        }

        /// <summary>
        /// ThreadStart entry: saves AnalysisToSave with its visible objects.
        /// </summary>
        public static void InsertAnalysis()
        {
            List<int[]> values = new List<int[]>();
            List<List<Point>> contours = new List<List<Point>>();
            // Hidden objects are dropped while the visible ones keep their Number, so the saved
            // numbers can have gaps.
            foreach (PixObject item in AnalysisToSave.Objects)
            {
                if (item.ObjectVisible)
                {
                    // Reads each ObjectColumns property by reflection in that order; the unboxing
                    // cast needs each property to hold an int.
                    values.Add(ObjectColumns.Select(column => (int)typeof(PixObject).GetProperty(column).GetValue(item, null)).ToArray());
                    contours.Add(item.Contour);
                }
            }
            // advancePositionMethod is called once per saved object, so the progress total is the
            // count of visible objects.
            SaveAnalysis(AnalysisToSave, values, contours, advancePositionMethod);
            // Runs only after SaveAnalysis has committed.
            AnalysisCompleteCallback();
        }

        /// <summary>
        /// The images BulkAnalysis processes.
        /// </summary>
        public static int GetImagesNumber(Album album, bool processSubfolders)
        {
            // Builds the same list BulkAnalysis walks, so the count matches its progress steps.
            return GetBulkImages(album, processSubfolders).Count;
        }

        /// <summary>
        /// ThreadStart entry: analyses every image of ParentAlbum, and with ProcessSubfolders of
        /// its descendants, and saves each as a complete analysis.
        /// </summary>
        public static void BulkAnalysis()
        {
            // The whole list is collected before any image is analysed.
            foreach (DbImage image in GetBulkImages(ParentAlbum, ProcessSubfolders))
            {
                // Called before each image, deleted ones included.
                initializePositionMethod(image.Source);
                // Deleted images are skipped but still advance the position, so the step count
                // matches GetImagesNumber.
                if (!image.IsDeleted)
                {
                    AnalyseImage(image);
                }
                advancePositionMethod(image.Source);
            }
            // Called once after all images, with ParentAlbum.
            RefreshAlbumsCallback(ParentAlbum);
        }

        #endregion

        #region Image Versions

        public static void InsertImageVersions(ObservableCollection<ImageVersion> versions)
        {
            foreach (ImageVersion version in versions)
            {
                // Time is stored as ticks and the command only by its type number.
                SqliteProvider.Execute("INSERT INTO ImageVersions (PreviousImageId, NewImageId, Time, Command) VALUES ($0, $1, $2, $3)",
                    version.PreviousImage.Id, version.NewImage.Id, version.Time.Ticks, (int)version.AppliedCommand.Type);
            }
        }

        /// <summary>
        /// previousVersions: the versions that produced this image; else those made from it.
        /// </summary>
        public static ObservableCollection<ImageVersion> GetImageVersions(DbImage image, bool previousVersions)
        {
            // Each row costs two ReadImage calls, each loading its image's album chain; Time comes
            // back from ticks with DateTimeKind.Unspecified.
            return new ObservableCollection<ImageVersion>(SqliteProvider.Query(
                "SELECT PreviousImageId, NewImageId, Time, Command FROM ImageVersions WHERE " +
                (previousVersions ? "NewImageId" : "PreviousImageId") + " = $0 ORDER BY Time",
                record => new ImageVersion
                {
                    PreviousImage = ReadImage(record.GetInt64(0)),
                    NewImage = ReadImage(record.GetInt64(1)),
                    Time = new DateTime(record.GetInt64(2)),
                    AppliedCommand = new Command((Model.CommandType)record.GetInt32(3))
                }, image.Id));
        }

        #endregion

        #region Private Methods

        private static Album RootAlbum()
        {
            // A fresh instance on each call with Id -1, named after the database file without
            // extension; it is never stored.
            return new Album(-1, GetFileName(true), AlbumType.RegularAlbum, null, null);
        }

        private static long IdOf(Album album)
        {
            // -1 is the ParentId and AlbumId value that marks the top level.
            return album == null ? -1 : album.Id;
        }

        private static Album ReadAlbumOrRoot(long id)
        {
            return id == -1 ? RootAlbum() : ReadAlbum(id);
        }

        private static Album ReadAlbum(IDataRecord record, Album parentAlbum)
        {
            // Annotation and SQLQuery may be NULL and come back as null; Name is read without a
            // NULL check.
            return new Album(record.GetInt64(0), record.GetString(1), (AlbumType)record.GetInt32(2),
                record.IsDBNull(3) ? null : record.GetString(3), record.IsDBNull(4) ? null : record.GetString(4), parentAlbum);
        }

        private static DbImage ReadImage(IDataRecord record, Album parentAlbum)
        {
            // Source and Name are read without a NULL check; only Annotation may be NULL.
            return new DbImage(record.GetInt64(0), record.GetString(1), record.GetString(2),
                record.IsDBNull(3) ? null : record.GetString(3), parentAlbum);
        }

        private static void DeleteAlbum(long id)
        {
            // Depth first: child albums are removed, with their own images, before this album's
            // rows.
            foreach (long childId in SqliteProvider.Query("SELECT Id FROM Albums WHERE ParentId = $0", record => record.GetInt64(0), id))
            {
                DeleteAlbum(childId);
            }
            foreach (long imageId in SqliteProvider.Query("SELECT Id FROM Images WHERE AlbumId = $0", record => record.GetInt64(0), id))
            {
                // Images stored in this album are deleted fully; images only linked into it lose
                // just the link below.
                DeleteImage(imageId);
            }
            SqliteProvider.Execute("DELETE FROM ImageLinks WHERE AlbumId = $0", id);
            // Removes links both ways: this album linked elsewhere and other albums linked into
            // it.
            SqliteProvider.Execute("DELETE FROM AlbumLinks WHERE AlbumId = $0 OR TargetId = $0", id);
            SqliteProvider.Execute("DELETE FROM Albums WHERE Id = $0", id);
        }

        /// <summary>
        /// Deletes the image record with its links, analyses and versions; the file stays.
        /// </summary>
        private static void DeleteImage(long id)
        {
            // Objects are removed first, found through the analyses that still exist at this
            // point.
            SqliteProvider.Execute("DELETE FROM Objects WHERE AnalysisId IN (SELECT Id FROM Analyses WHERE ImageId = $0)", id);
            SqliteProvider.Execute("DELETE FROM Analyses WHERE ImageId = $0", id);
            SqliteProvider.Execute("DELETE FROM ImageLinks WHERE ImageId = $0", id);
            SqliteProvider.Execute("DELETE FROM ImageVersions WHERE PreviousImageId = $0 OR NewImageId = $0", id);
            SqliteProvider.Execute("DELETE FROM Images WHERE Id = $0", id);
        }

        private static IEnumerable<string> GetImageFiles(string path)
        {
            // Lower-casing makes the extension test case-insensitive, so photo.JPG counts; files
            // come sorted by path.
            return Directory.GetFiles(path).Where(file => ImageExtensions.Contains(Path.GetExtension(file).ToLowerInvariant())).OrderBy(file => file);
        }

        private static void ImportFolder(string path, Album parentAlbum)
        {
            // Trimming trailing separators keeps the folder name: C:\Data\Cells\ gives Cells,
            // where Path.GetFileName alone would return an empty string. long.MinValue is replaced
            // by InsertAlbum.
            Album album = new Album(long.MinValue, Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)),
                AlbumType.RegularAlbum, null, null, parentAlbum);
            // Inserted first so the album has its Id before its images refer to it.
            InsertAlbum(album);
            foreach (string file in GetImageFiles(path))
            {
                InsertImage(new DbImage(long.MinValue, file, Path.GetFileName(file), null, album));
                // Called after each insert with the file path, matching one step of
                // GetFilesNumber.
                advancePositionMethod(file);
            }
            // Reads the static ProcessSubfolders, not a parameter, at every level.
            if (ProcessSubfolders)
            {
                foreach (string folder in Directory.GetDirectories(path).OrderBy(folder => folder))
                {
                    ImportFolder(folder, album);
                }
            }
        }

        private static List<DbImage> GetBulkImages(Album album, bool processSubfolders)
        {
            // Images stored in or linked into album; a null album means the root.
            List<DbImage> images = new List<DbImage>(GetImages(album));
            if (processSubfolders)
            {
                // GetChildAlbums includes linked albums, so their images are gathered too.
                foreach (Album child in GetChildAlbums(album))
                {
                    images.AddRange(GetBulkImages(child, true));
                }
            }
            return images;
        }

        /// <summary>
        /// Runs the engine on one image with the bulk parameters and saves the objects it writes.
        /// The saliency is cellCounter's default of 40 per 2500 pixels.
        /// </summary>
        private static void AnalyseImage(DbImage image)
        {
            int saliency = 0;
            if (DefaultSaliency)
            {
                // The file is opened only to get its size and disposed straight after.
                using (System.Drawing.Image bitmap = System.Drawing.Image.FromFile(image.Source))
                {
                    // For 640 by 480 pixels: 307200 / 2500 = 122.88, times 40 = 4915.2, rounded to
                    // 4915.
                    saliency = (int)Math.Round((double)bitmap.Width * bitmap.Height / 2500 * 40);
                }
            }
            // The engine takes its inputs from static fields of PixcavatorFacade, so all are set
            // right before the call.
            PixcavatorFacade.inputFile = image.Source;
            // GetTempFileName creates the two files the engine writes; both are deleted after
            // reading.
            PixcavatorFacade.outputFile = Path.GetTempFileName();
            PixcavatorFacade.outputPointsFile = Path.GetTempFileName();
            PixcavatorFacade.area = Area;
            PixcavatorFacade.contrast = Contrast;
            PixcavatorFacade.roundness = Roundness;
            PixcavatorFacade.saliency = saliency;
            PixcavatorFacade.channel = 2;
            PixcavatorFacade.analysisComplete = null;
            PixcavatorFacade.Analysis();

            List<int[]> values = new List<int[]>();
            List<List<Point>> contours = new List<List<Point>>();
            using (StreamReader reader = new StreamReader(PixcavatorFacade.outputFile))
            using (StreamReader pointsReader = new StreamReader(PixcavatorFacade.outputPointsFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Number, then the engine's nine lines in ObjectColumns' order.
                    int[] objectValues = new int[ObjectColumns.Length];
                    // Number is not in the engine's output; objects are numbered 1, 2, 3 in the
                    // order read.
                    objectValues[0] = values.Count + 1;
                    objectValues[1] = Int32.Parse(line);
                    for (int i = 2; i < objectValues.Length; i++)
                    {
                        objectValues[i] = Int32.Parse(reader.ReadLine());
                    }
                    List<Point> contour = new List<Point>();
                    // ContourCount, the last value, sets how many x and y line pairs to read from
                    // the points file: a count of 3 reads 6 lines.
                    for (int i = 0; i < objectValues[objectValues.Length - 1]; i++)
                    {
                        contour.Add(new Point(Int32.Parse(pointsReader.ReadLine()), Int32.Parse(pointsReader.ReadLine())));
                    }
                    values.Add(objectValues);
                    contours.Add(contour);
                }
            }
            // Deleted only after both readers are closed by their using blocks.
            File.Delete(PixcavatorFacade.outputFile);
            File.Delete(PixcavatorFacade.outputPointsFile);

            Analysis analysis = new Analysis();
            analysis.Type = AnalysisType.CompleteAnalysis;
            analysis.ImageId = image.Id;
            analysis.Size = Area;
            analysis.Contrast = Contrast;
            analysis.Roundness = Roundness;
            analysis.Saliency = saliency;
            analysis.DarkObjects = PixcavatorFacade.ndoR;
            analysis.LightObjects = PixcavatorFacade.nloR;
            // Local time; SaveAnalysis stores it as ticks.
            analysis.TimeStamp = DateTime.Now;
            // No progress callback: bulk progress advances per image, not per object.
            SaveAnalysis(analysis, values, contours, null);
        }

        /// <summary>
        /// Writes the analysis and its objects, given as ObjectColumns' values and contour points,
        /// in one transaction, and sets the analysis Id. advance, where given, is called once per
        /// object.
        /// </summary>
        private static void SaveAnalysis(Analysis analysis, List<int[]> values, List<List<Point>> contours, AdvancePositionDelegate advance)
        {
            // The analysis and object inserts share this connection and transaction, so they
            // commit together; disposing without Commit, as after an exception, rolls them back.
            using (SqliteConnection connection = SqliteProvider.OpenConnection())
            using (SqliteTransaction transaction = connection.BeginTransaction())
            {
                SqliteProvider.CreateCommand(connection, "INSERT INTO Analyses (ImageId, Type, Size, Contrast, Roundness, Saliency, LightObjects, DarkObjects, TimeStamp) VALUES ($0, $1, $2, $3, $4, $5, $6, $7, $8)",
                    analysis.ImageId, (int)analysis.Type, analysis.Size, analysis.Contrast, analysis.Roundness, analysis.Saliency,
                    analysis.LightObjects, analysis.DarkObjects, analysis.TimeStamp.Ticks).ExecuteNonQuery();
                // last_insert_rowid is per connection, so it is read on this one and before the
                // object inserts, which would replace it.
                analysis.Id = (long)SqliteProvider.CreateCommand(connection, "SELECT last_insert_rowid()").ExecuteScalar();

                // Parameters $0 to $11: AnalysisId, the ten ObjectColumns values, then Contour,
                // ObjectColumns.Length + 2 in all.
                string sql = "INSERT INTO Objects (AnalysisId, " + string.Join(", ", ObjectColumns) + ", Contour) VALUES (" +
                    string.Join(", ", Enumerable.Range(0, ObjectColumns.Length + 2).Select(i => "$" + i)) + ")";
                for (int i = 0; i < values.Count; i++)
                {
                    List<object> parameters = new List<object> { analysis.Id };
                    parameters.AddRange(values[i].Cast<object>());
                    // Points are stored as "x y" joined by ';': (3,4) and (5,6) give "3 4;5 6",
                    // and no points give an empty string.
                    parameters.Add(string.Join(";", contours[i].Select(point => point.X + " " + point.Y)));
                    SqliteProvider.CreateCommand(connection, sql, parameters.ToArray()).ExecuteNonQuery();
                    if (advance != null)
                    {
                        advance(string.Empty);
                    }
                }
                transaction.Commit();
            }
        }

        private static Analysis ReadAnalysis(IDataRecord record)
        {
            Analysis analysis = new Analysis();
            analysis.Id = record.GetInt64(0);
            analysis.ImageId = record.GetInt64(1);
            analysis.Type = (AnalysisType)record.GetInt32(2);
            analysis.Size = record.GetInt32(3);
            analysis.Contrast = record.GetInt32(4);
            analysis.Roundness = record.GetInt32(5);
            analysis.Saliency = record.GetInt32(6);
            analysis.LightObjects = record.GetInt32(7);
            analysis.DarkObjects = record.GetInt32(8);
            // Ticks back to a DateTime, the inverse of SaveAnalysis.
            analysis.TimeStamp = new DateTime(record.GetInt64(9));
            return analysis;
        }

        /// <summary>
        /// Loads the objects as visible, with their properties calculated and no canvas yet.
        /// </summary>
        private static void ReadObjects(Analysis analysis)
        {
            analysis.Objects = new ObservableCollection<PixObject>(SqliteProvider.Query(
                "SELECT " + string.Join(", ", ObjectColumns) + ", Contour FROM Objects WHERE AnalysisId = $0 ORDER BY Number",
                record =>
                {
                    PixObject item = new PixObject();
                    for (int i = 0; i < ObjectColumns.Length; i++)
                    {
                        // Sets each ObjectColumns property by reflection from the column at the
                        // same index.
                        typeof(PixObject).GetProperty(ObjectColumns[i]).SetValue(item, record.GetInt32(i), null);
                    }
                    string contour = record.GetString(ObjectColumns.Length);
                    // RemoveEmptyEntries makes an empty Contour yield no points; each entry splits
                    // at the space into x and y.
                    foreach (string point in contour.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] coordinates = point.Split(' ');
                        item.Contour.Add(new Point(Double.Parse(coordinates[0]), Double.Parse(coordinates[1])));
                    }
                    item.CalculateProperties();
                    return item;
                }, analysis.Id));
        }

        #endregion
    }
}
