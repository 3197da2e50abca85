using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

namespace cellCounter
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    public partial class ProgressWindow : System.Windows.Window
    {

    	#region Attributes
        
    	private String _fileName;
    	private Thread _workerThread;
        private delegate void RefreshWindowDelegate();

    	#endregion

    	public Thread WorkerThread
    	{
    	    get { return _workerThread; }
    	    set { _workerThread = value; }
    	}

        public ProgressWindow()
        {
            InitializeComponent();
        }

    	#region Public API
		
		/// <summary>
		/// Causes the progress window to refresh itself and advance the
		/// progress bar by one tick.
		/// </summary>
		/// <param name="fileName">the name of the current file</param>
		internal void AdvanceProgressBarPosition(String fileName)
        {
            // Runs the refresh on the window's UI thread, since the progress bar can only be
            // touched there. Invoke blocks the calling worker until the refresh has finished.
            Dispatcher.Invoke(DispatcherPriority.Normal, new RefreshWindowDelegate(RefreshWindow));
        }

		/// <summary>
		/// Instructs the window to refresh itself.
		/// </summary>
		private void RefreshWindow()
        {
        	// Advance the progress bar
        	ProgressBar.Value += 1;

        	// See if we're done
            if (ProgressBar.Value == ProgressBar.Maximum)
            {
                // The window closes only when the value lands exactly on Maximum, so Maximum
                // should equal the number of files.
                Close();
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            // WorkerThread must be assigned before Cancel is clicked. Abort stops the background
            // processing before the window closes.
            _workerThread.Abort();
            Close();
        }

    	#endregion

    }
}
