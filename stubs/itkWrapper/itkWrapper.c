/*
 * itkWrapper.c - stand-in for the outside native filter library that cellViewer
 * calls through FilterFacade (DllImport "itkWrapper.dll"). That library cannot be
 * had, so this one gives the same six entry points, built on MagickWand 6.
 *
 * Every filter takes argv as cellViewer passes it: argv[0] is the input JPEG,
 * argv[1] the output path (written as BMP), and argv[2], argv[3] the parameters
 * as the dialogs write them (invariant-culture numbers). Each returns 0 on
 * success and non-zero on failure.
 */
#include <math.h>
#include <wand/MagickWand.h>

/* Reads the image at path into a new wand; NULL on failure. */
static MagickWand *open_wand(const char *path)
{
    MagickWand *wand;

    if (path == NULL)
        return NULL;
    MagickWandGenesis();
    wand = NewMagickWand();
    if (MagickReadImage(wand, path) == MagickFalse)
    {
        DestroyMagickWand(wand);
        return NULL;
    }
    return wand;
}

/* Writes the wand's current image to path as BMP if ok, then frees the wand. */
static int write_wand(MagickWand *wand, MagickBooleanType ok, const char *path)
{
    if (ok != MagickFalse && path != NULL)
    {
        MagickSetImageFormat(wand, "BMP");
        ok = MagickWriteImage(wand, path);
    }
    else
        ok = MagickFalse;
    DestroyMagickWand(wand);
    return ok != MagickFalse ? 0 : 1;
}

/* Canny edges; argv[2] is the variance of the smoothing Gaussian. */
int CannyEdgeDetectionFilter(char **argv)
{
    MagickWand *wand = open_wand(argv[0]);
    MagickWand *result;
    ExceptionInfo *exception;
    Image *edges;
    double variance;

    if (wand == NULL)
        return 1;
    if (argv[2] == NULL)
        return write_wand(wand, MagickFalse, argv[1]);
    variance = InterpretLocaleValue(argv[2], NULL);
    /* Thresholds are fractions of the gradient range, as for convert -canny 0x1+10%+30%. */
    exception = AcquireExceptionInfo();
    edges = CannyEdgeImage(GetImageFromMagickWand(wand), 0.0,
                           variance > 0.0 ? sqrt(variance) : 0.5, 0.10, 0.30, exception);
    exception = DestroyExceptionInfo(exception);
    if (edges == NULL)
        return write_wand(wand, MagickFalse, argv[1]);
    result = NewMagickWandFromImage(edges);
    DestroyImage(edges);
    DestroyMagickWand(wand);
    return write_wand(result, MagickTrue, argv[1]);
}

/* Gaussian blur; argv[2] is the variance, argv[3] the maximum kernel width. */
int DiscreteGaussianImageFilter(char **argv)
{
    MagickWand *wand = open_wand(argv[0]);
    double variance, width;

    if (wand == NULL)
        return 1;
    if (argv[2] == NULL || argv[3] == NULL)
        return write_wand(wand, MagickFalse, argv[1]);
    variance = InterpretLocaleValue(argv[2], NULL);
    width = InterpretLocaleValue(argv[3], NULL);
    /* A kernel of 2 * radius + 1 pixels stays within the maximum width. */
    return write_wand(wand,
                      MagickGaussianBlurImage(wand, width >= 3.0 ? floor((width - 1.0) / 2.0) : 0.0,
                                              variance > 0.0 ? sqrt(variance) : 0.0),
                      argv[1]);
}

/* Magnitude of the Fourier transform, scaled back to the input size. */
int FFTImageFilter(char **argv)
{
    MagickWand *wand = open_wand(argv[0]);
    size_t width, height;
    MagickBooleanType ok;

    if (wand == NULL)
        return 1;
    width = MagickGetImageWidth(wand);
    height = MagickGetImageHeight(wand);
    /* Normalised forward, the centre is the mean gray. The transform pads to an even square;
       the magnitude is the first of its images. */
    ok = MagickSetImageArtifact(wand, "fourier:normalize", "forward");
    if (ok != MagickFalse)
        ok = MagickForwardFourierTransformImage(wand, MagickTrue);
    if (ok != MagickFalse)
        ok = MagickSetIteratorIndex(wand, 0);
    if (ok != MagickFalse &&
        (MagickGetImageWidth(wand) != width || MagickGetImageHeight(wand) != height))
        ok = MagickResizeImage(wand, width, height, LanczosFilter, 1.0);
    return write_wand(wand, ok, argv[1]);
}

/* Mean over a 3x3 neighbourhood. */
int MeanImageFilter(char **argv)
{
    MagickWand *wand = open_wand(argv[0]);

    if (wand == NULL)
        return 1;
    return write_wand(wand, MagickStatisticImage(wand, MeanStatistic, 3, 3), argv[1]);
}

/* Median over a 3x3 neighbourhood. */
int MedianImageFilter(char **argv)
{
    MagickWand *wand = open_wand(argv[0]);

    if (wand == NULL)
        return 1;
    return write_wand(wand, MagickStatisticImage(wand, MedianStatistic, 3, 3), argv[1]);
}

/* Rotation by argv[2] degrees, clockwise; uncovered corners are black. */
int RotationFilter(char **argv)
{
    MagickWand *wand = open_wand(argv[0]);
    PixelWand *background;
    MagickBooleanType ok;

    if (wand == NULL)
        return 1;
    if (argv[2] == NULL)
        return write_wand(wand, MagickFalse, argv[1]);
    background = NewPixelWand();
    PixelSetColor(background, "black");
    ok = MagickRotateImage(wand, background, InterpretLocaleValue(argv[2], NULL));
    DestroyPixelWand(background);
    return write_wand(wand, ok, argv[1]);
}
