namespace BusinessFacade.Model
{
    public enum AlbumType
    {
        RegularAlbum,
        Standard = RegularAlbum,
        Derived,
        DigitalAlbum
    }

    public enum AnalysisType
    {
        CompleteAnalysis,
        RoiAnalysis
    }

    public enum PixObjectType
    {
        Dark,
        Light
    }

    /// <summary>
    /// The filters cellViewer applies; stored as integers, so the order must stay.
    /// </summary>
    public enum CommandType
    {
        CannyEdge,
        Mean,
        Median,
        Blurring,
        Rotation,
        Fft
    }
}
