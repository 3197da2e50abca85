using System;
using System.Windows;
using BusinessFacade.DataManager;
using BusinessFacade.Model;

namespace cellCounter
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        #region Private Methods

        /// <summary>
        /// Records the executable path under HKLM, where cellAnalyst looks for cellCounter. Any
        /// exception, including lack of write access, is ignored so startup continues.
        /// </summary>
        private void WriteRegistryInfo()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\cellCounter"))
                {
                    if (key == null)
                        return;

                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

                    key.SetValue("Path", fileInfo.DirectoryName + "\\cellCounter.exe");
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The window opens first, so cellCounter stays usable and empty when arguments are missing
        /// or not numeric. args[0] is the image id, args[1] the album id and the optional args[2]
        /// the id of an analysis of that image to show.
        /// </summary>
        private void App_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            WriteRegistryInfo();
            MainWindow wnd = new MainWindow();
            wnd.Show();

            string[] args = e.Args;

            Int64 imageId = Int64.MinValue;

            try
            {
                imageId = Convert.ToInt64(args[0]);
            }
            catch
            {
                return;
            }

            Int64 albumId = Int64.MinValue;

            try
            {
                albumId = Convert.ToInt64(args[1]);
            }
            catch
            {
                return;
            }

            DbImage dbImage = DataManager.ReadImage(imageId);

            if (dbImage == null)
                return;

            // An album id of -1 gets a local placeholder album instead of a database read.
            dbImage.ParentAlbum = (albumId == -1) ? new Album(-1, "", AlbumType.DigitalAlbum, null, null, null) : DataManager.ReadAlbum(albumId);

            if (dbImage.ParentAlbum == null)
                return;

            if (!System.IO.File.Exists(dbImage.Source))
                return;

            // Set so a new analysis is saved against this database record, and Saved so that
            // analysis counts as unsaved and is offered for saving on close.
            wnd._initialImage = dbImage;
            wnd._analysisSaveStatus = AnalysisSaveStatus.Saved;
            wnd.OpenImage(dbImage.Source);

            if (args.Length < 3)
                return;

            Int64 analysisId = Int64.MinValue;

            try
            {
                analysisId = Convert.ToInt64(args[2]);
            }
            catch
            {
                return;
            }

            wnd.OpenAnalysis(analysisId);
        }

        #endregion
    }
}
