namespace cellAnalyst
{
    /// <summary>
    /// What fills the image list: the album selected in the tree, or the search filter.
    /// </summary>
    public enum GuiMode
    {
        AlbumMode,
        FilteredMode
    }
}
