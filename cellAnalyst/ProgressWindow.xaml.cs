using System;
using System.Windows;
using System.Threading;
using System.Windows.Threading;

namespace cellAnalyst
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : System.Windows.Window
    {
        #region Attributes

        private Thread _workerThread;
        private delegate void RefreshWindowDelegate();
        private delegate void ShowFileNameDelegate(String fileName);

        #endregion

        public Thread WorkerThread
        {
            get { return _workerThread; }
            set { _workerThread = value; }
        }

        /// <summary>
        /// The line above the bar; the XAML's default suits Import Folder.
        /// </summary>
        public string Header
        {
            get { return HeaderText.Text; }
            set { HeaderText.Text = value; }
        }

        public ProgressWindow()
        {
            InitializeComponent();
        }

        #region Public API

        /// <summary>
        /// Shows the file the worker starts on. Called from the worker thread, which Invoke blocks
        /// until the window has shown it.
        /// </summary>
        /// <param name="fileName">the name of the current file</param>
        internal void InitializeProgressBar(String fileName)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new ShowFileNameDelegate(ShowFileName), fileName);
        }

        /// <summary>
        /// Advances the progress bar by one tick. Called from the worker thread, once per file.
        /// </summary>
        /// <param name="fileName">the name of the current file</param>
        internal void AdvanceProgressBarPosition(String fileName)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new RefreshWindowDelegate(RefreshWindow));
        }

        #endregion

        #region Private Methods

        private void ShowFileName(String fileName)
        {
            FileNameText.Text = fileName;
        }

        /// <summary>
        /// The window closes when the value reaches Maximum, the number of files.
        /// </summary>
        private void RefreshWindow()
        {
            ImportProgressBar.Value += 1;

            if (ImportProgressBar.Value == ImportProgressBar.Maximum)
            {
                Close();
            }
        }

        /// <summary>
        /// WorkerThread is assigned right after Show, before any click can be handled. Abort stops
        /// the job before the window closes.
        /// </summary>
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            _workerThread.Abort();
            Close();
        }

        #endregion
    }
}
