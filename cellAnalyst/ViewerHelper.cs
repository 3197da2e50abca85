using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using BusinessFacade.Model;

namespace cellAnalyst
{
    /// <summary>
    /// Starts cellViewer (5DViewer) and cellCounter. Each program writes its executable's path at
    /// start under HKLM\SOFTWARE\&lt;name&gt;, value Path; a program counts as installed when that
    /// value names an existing file. The arguments are "imageId albumId [analysisId]", with album
    /// id -1 for the root.
    /// </summary>
    public static class ViewerHelper
    {
        #region Registry Keys

        private const string ViewerKey = "SOFTWARE\\5DViewer";
        private const string CounterKey = "SOFTWARE\\cellCounter";

        #endregion

        #region Public Interface

        public static bool Is5DViewerInstalled()
        {
            return GetProgramPath(ViewerKey) != null;
        }

        public static bool IscellCounterInstalled()
        {
            return GetProgramPath(CounterKey) != null;
        }

        public static void OpenImageIn5DViewer(DbImage image)
        {
            StartProgram(ViewerKey, String.Format("{0} {1}", image.Id, image.ParentAlbum.Id));
        }

        public static void OpenImageIncellCounter(DbImage image)
        {
            StartProgram(CounterKey, String.Format("{0} {1}", image.Id, image.ParentAlbum.Id));
        }

        public static void OpenAnalysisIncellCounter(Analysis analysis, Album album)
        {
            StartProgram(CounterKey, String.Format("{0} {1} {2}", analysis.ImageId, album.Id, analysis.Id));
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Null when the key or value is missing, unreadable, or names no existing file.
        /// </summary>
        private static string GetProgramPath(string keyName)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    if (key == null)
                    {
                        return null;
                    }
                    string path = key.GetValue("Path") as string;
                    return (path != null && File.Exists(path)) ? path : null;
                }
            }
            catch
            {
                return null;
            }
        }

        private static void StartProgram(string keyName, string arguments)
        {
            string path = GetProgramPath(keyName);
            if (path == null)
            {
                return;
            }
            Process.Start(path, arguments);
        }

        #endregion
    }
}
