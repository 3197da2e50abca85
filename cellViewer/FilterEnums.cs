/*
 * Display choices: images by slice or by time, one or two images.
 */
namespace cellViewer
{
    enum ImageDisplayMode
    {
        ShowBySlice,
        ShowByTime
    }
    enum GuiMode
    {
        OneImage,
        TwoImage
    }
}
