using System.Collections.Generic;
using BusinessFacade.Common;
using Pixcavator;

namespace BusinessFacade
{
    /// <summary>
    /// Runs the object-analysis engine on a background thread: set the static fields, then start
    /// <c>new Thread(PixcavatorFacade.Analysis)</c>. The fields are shared, so only one analysis
    /// runs at a time.
    /// </summary>
    public static class PixcavatorFacade
    {
        #region Attributes

        /// <summary>The image file to analyse.</summary>
        public static string inputFile;

        /// <summary>
        /// Receives nine lines per object: Birth, Dim, Frame, Integral, Length, TotalIntegral,
        /// Death, Curvature, ContourCount; most salient object first.
        /// </summary>
        public static string outputFile;

        /// <summary>Receives each object's ContourCount points as X and Y lines, in image pixels.</summary>
        public static string outputPointsFile;

        /// <summary>The least area, in pixels, of an object.</summary>
        public static int area;

        /// <summary>The least contrast (Death - Birth) of an object.</summary>
        public static int contrast;

        /// <summary>Accepted and ignored: roundness is not computed (0 means no filter).</summary>
        public static int roundness;

        /// <summary>The least area x contrast of an object.</summary>
        public static int saliency;

        /// <summary>The channel read as gray: 0 red, 1 green, 2 blue.</summary>
        public static int channel;

        /// <summary>The number of dark objects written by the last analysis.</summary>
        public static int ndoR;

        /// <summary>The number of light objects written by the last analysis.</summary>
        public static int nloR;

        /// <summary>Called, on the analysis thread, when the output files are written.</summary>
        public static AnalysisCompleteDelegate analysisComplete;

        #endregion

        #region Public API

        /// <summary>
        /// Analyses inputFile with the current parameters, writes the objects to outputFile and
        /// outputPointsFile, sets ndoR and nloR to the numbers of dark and light objects written,
        /// then calls analysisComplete where it is set.
        /// </summary>
        public static void Analysis()
        {
            List<DetectedObject> objects = Engine.Run(inputFile, outputFile, outputPointsFile,
                area, contrast, roundness, saliency, channel);

            int darkObjects = 0;
            int lightObjects = 0;
            foreach (DetectedObject item in objects)
            {
                if (item.Dim == Engine.DarkDim)
                    darkObjects++;
                else
                    lightObjects++;
            }
            ndoR = darkObjects;
            nloR = lightObjects;

            AnalysisCompleteDelegate callback = analysisComplete;
            if (callback != null)
                callback();
        }

        #endregion
    }
}
