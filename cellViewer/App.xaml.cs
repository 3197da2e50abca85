/*
 * Starts the viewer: records the executable's path in the registry, shows the main window and,
 * when the command line holds an image id and an album id, opens that database image's file with
 * the viewer tied to it. A missing or non-numeric argument, a missing image or album record, or a
 * missing file leaves an empty viewer open.
 */
using System;
using System.Windows;
using BusinessFacade.DataManager;
using BusinessFacade.Model;

namespace cellViewer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        #region Publics
        /// <summary>
        /// Writes under HKEY_LOCAL_MACHINE; any exception, such as denied access, is swallowed so
        /// startup goes on.
        /// </summary>
        private void WriteRegistryInfo()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\5DViewer"))
                {
                    if (key == null)
                        return;

                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

                    key.SetValue("Path", fileInfo.DirectoryName + "\\cellViewer.exe");
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Event Handlers

        private void App_Startup(object sender, System.Windows.StartupEventArgs e)
        {
			WriteRegistryInfo();
            cellViewerClass wnd = new cellViewerClass();
            wnd.Show();

            string[] args = e.Args;
            

            Int64 imageId = Int64.MinValue;
            
            try
            {
                // No arguments throws here and is caught, so the plain viewer stays open.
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

            // An album id of -1 builds an in-memory album instead of reading one from the
            // database.
            dbImage.ParentAlbum = (albumId == -1) ? new Album(-1, "", AlbumType.DigitalAlbum, null, null, null) : DataManager.ReadAlbum(albumId);

            if (dbImage.ParentAlbum == null)
                return;

            if ((args.Length > 0) && (System.IO.File.Exists(dbImage.Source)))
            {
                // Set before OpenImage so saves and filter history are recorded against this
                // database image.
                wnd._initialImage = dbImage;
                wnd.OpenImage(dbImage.Source);
            }
        }

        #endregion

    }
}
