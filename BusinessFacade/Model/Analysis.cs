using System;
using System.Collections.ObjectModel;

namespace BusinessFacade.Model
{
    /// <summary>
    /// One analysis of an image with the objects it found.
    /// </summary>
    public class Analysis
    {
        #region Properties

        public long Id { get; set; }
        public AnalysisType Type { get; set; }
        public long ImageId { get; set; }
        public int Size { get; set; }
        public int Contrast { get; set; }
        public int Roundness { get; set; }
        public int Saliency { get; set; }
        public int LightObjects { get; set; }
        public int DarkObjects { get; set; }
        public DateTime TimeStamp { get; set; }
        public ObservableCollection<PixObject> Objects { get; set; }

        #endregion

        /// <summary>
        /// The line the Analysis History list shows.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1} dark, {2} light objects (size {3}, contrast {4}, saliency {5})",
                TimeStamp, DarkObjects, LightObjects, Size, Contrast, Saliency);
        }
    }

    /// <summary>
    /// Passed to GetAnalysisHistory; a null filter means all analyses.
    /// </summary>
    public class AnalysisFilterCriteria
    {
    }
}
