using BusinessFacade.Model;

namespace BusinessFacade.Common
{
    /// <summary>
    /// Called by a background job once per processed file.
    /// </summary>
    public delegate void AdvancePositionDelegate(string fileName);

    /// <summary>
    /// Called by a background job when it has finished with the album it worked on.
    /// </summary>
    public delegate void RefreshAlbumsDelegate(Album parentAlbum);

    /// <summary>
    /// Called when an analysis has been computed or saved.
    /// </summary>
    public delegate void AnalysisCompleteDelegate();
}
