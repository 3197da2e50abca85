using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using BusinessFacade.DataManager;
using BusinessFacade.Model;
using BusinessFacade.Provider;
using Xunit;

namespace tests
{
    /// <summary>
    /// Analyses and image versions. InsertAnalysis and ReadAnalysis with objects need PixObject,
    /// which Mono cannot create, so analyses are made by BulkAnalysis as cellAnalyst starts it.
    /// </summary>
    public class AnalysisTests : DatabaseTest
    {
        /// <summary>
        /// Source paths passed to the position callbacks, kept in call order so a test can check
        /// which images a run reports and in what order.
        /// </summary>
        private readonly List<string> _initialized = new List<string>();
        private readonly List<string> _advanced = new List<string>();
        private Album _refreshed;

        /// <summary>
        /// Every DataManager setting is assigned on each call, so a second run in one test uses its
        /// own contrast. Size is checked against the Area of 4.
        /// </summary>
        private void RunBulkAnalysis(Album album, bool processSubfolders, int contrast, bool defaultSaliency)
        {
            DataManager.ParentAlbum = album;
            DataManager.ProcessSubfolders = processSubfolders;
            DataManager.Area = 4;
            DataManager.Contrast = contrast;
            DataManager.Roundness = 0;
            DataManager.DefaultSaliency = defaultSaliency;
            DataManager.initializePositionMethod = _initialized.Add;
            DataManager.advancePositionMethod = _advanced.Add;
            DataManager.RefreshAlbumsCallback = parent => _refreshed = parent;
            DataManager.BulkAnalysis();
        }

        /// <summary>
        /// Counts the rows in Objects directly, apart from ReadAnalysis. The unboxing cast holds
        /// only while Scalar returns COUNT(*) as a long.
        /// </summary>
        private static long ObjectCount(Analysis analysis)
        {
            return (long)SqliteProvider.Scalar("SELECT COUNT(*) FROM Objects WHERE AnalysisId = $0", analysis.Id);
        }

        /// <summary>
        /// 58 is the saliency expected with DefaultSaliency on. With it off, 0 is stored.
        /// </summary>
        [Theory]
        [InlineData(true, 58)]
        [InlineData(false, 0)]
        public void BulkAnalysisSavesEachImageThatExists(bool defaultSaliency, int saliency)
        {
            Album cells = NewAlbum("Cells", _root);
            Album day1 = NewAlbum("Day1", cells);
            DbImage image = new DbImage(-1, NewImageFile("a.png", Color.Black), "a.png", null, cells);
            DataManager.InsertImage(image);
            // This image is reported to the callbacks like any other but must get no analysis.
            DbImage missing = NewImage("gone.png", cells);
            // Lies in a subfolder, so a run without ProcessSubfolders must skip it.
            DbImage nested = new DbImage(-1, NewImageFile("b.png", Color.Black), "b.png", null, day1);
            DataManager.InsertImage(nested);
            Assert.Equal(2, DataManager.GetImagesNumber(cells, false));
            Assert.Equal(3, DataManager.GetImagesNumber(cells, true));

            RunBulkAnalysis(cells, false, 10, defaultSaliency);

            // Only the album's own images are reported, in this order, and each one advanced
            // exactly once.
            Assert.Equal(new[] { image.Source, missing.Source }, _initialized);
            Assert.Equal(_initialized, _advanced);
            Assert.Same(cells, _refreshed);
            Assert.Empty(DataManager.GetAnalysisHistory(missing, null));
            Assert.Empty(DataManager.GetAnalysisHistory(nested, null));
            Analysis analysis = DataManager.GetAnalysisHistory(image, null).Single();
            Assert.Equal(AnalysisType.CompleteAnalysis, analysis.Type);
            Assert.Equal(4, analysis.Size);
            Assert.Equal(10, analysis.Contrast);
            Assert.Equal(saliency, analysis.Saliency);
            // The all-black image is expected to give exactly one dark object.
            Assert.Equal(1, analysis.DarkObjects);
            // The stored object rows must match the counts kept on the analysis.
            Assert.Equal(analysis.DarkObjects + analysis.LightObjects, ObjectCount(analysis));
            Assert.Equal(analysis.Saliency, DataManager.ReadAnalysis(analysis.Id, false).Saliency);
        }

        [Fact]
        public void HistoryIsNewestFirstAndDeleteAnalysis()
        {
            Album cells = NewAlbum("Cells", _root);
            DbImage image = new DbImage(-1, NewImageFile("a.png", Color.Black), "a.png", null, cells);
            DataManager.InsertImage(image);
            RunBulkAnalysis(cells, false, 10, false);
            RunBulkAnalysis(cells, false, 20, false);

            ObservableCollection<Analysis> history = DataManager.GetAnalysisHistory(image, null);
            // Newest first: the contrast-20 run came second.
            Assert.Equal(new[] { 20, 10 }, history.Select(analysis => analysis.Contrast).ToArray());

            DataManager.DeleteAnalysis(history[0]);
            Assert.Equal(10, DataManager.GetAnalysisHistory(image, null).Single().Contrast);
            // Deleting an analysis also removes its object rows.
            Assert.Equal(0, ObjectCount(history[0]));
            Assert.Null(DataManager.ReadAnalysis(history[0].Id, true));

            DataManager.DeleteImage(image);
            // Deleting the image removes the objects of its remaining analysis too.
            Assert.Equal(0, ObjectCount(history[1]));
        }

        [Fact]
        public void AnalysisSettingsRoundTripWithoutDatabase()
        {
            SqliteProvider.DatabasePath = null;
            // The setting is cleared before and after, so this test and others start from the
            // default of 1000.
            SqliteProvider.SetSetting("HistogramSensitivity", null);
            Assert.Equal(1000, DataManager.MaxObjectsForAnalysis);
            DataManager.SaveAnalysisSettings(250);
            // A second save replaces the first.
            DataManager.SaveAnalysisSettings(300);
            Assert.Equal(300, DataManager.MaxObjectsForAnalysis);
            SqliteProvider.SetSetting("HistogramSensitivity", null);
        }

        [Fact]
        public void ImageVersionsBothWays()
        {
            Album cells = NewAlbum("Cells", _root);
            DbImage original = NewImage("a.png", cells);
            DbImage filtered = NewImage("a_1.png", cells);
            DbImage rotated = NewImage("a_2.png", cells);
            DataManager.InsertImageVersions(new ObservableCollection<ImageVersion>
            {
                new ImageVersion { PreviousImage = original, NewImage = filtered, Time = DateTime.Now, AppliedCommand = new Command(CommandType.Mean) },
                new ImageVersion { PreviousImage = filtered, NewImage = rotated, Time = DateTime.Now, AppliedCommand = new Command(CommandType.Rotation) }
            });

            // true gives the version that produced the image, and false the version made from it.
            ImageVersion previous = DataManager.GetImageVersions(filtered, true).Single();
            Assert.Equal(original.Id, previous.PreviousImage.Id);
            Assert.Equal(CommandType.Mean, previous.AppliedCommand.Type);
            ImageVersion next = DataManager.GetImageVersions(filtered, false).Single();
            Assert.Equal(rotated.Id, next.NewImage.Id);
            Assert.Equal(CommandType.Rotation, next.AppliedCommand.Type);
            Assert.Empty(DataManager.GetImageVersions(original, true));
        }

        [Fact]
        public void ReadImageAndAlbum()
        {
            Album cells = NewAlbum("Cells", _root);
            DbImage image = NewImage("a.png", _root);
            // An image placed in _root reads back with parent id -1.
            Assert.Equal(-1, DataManager.ReadImage(image.Id).ParentAlbum.Id);
            Assert.Equal("Cells", DataManager.ReadAlbum(cells.Id).Name);
            // These ids are taken to be past every row the test made, so the reads give null.
            Assert.Null(DataManager.ReadImage(image.Id + 100));
            Assert.Null(DataManager.ReadAlbum(cells.Id + 100));
        }
    }
}
