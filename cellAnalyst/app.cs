/*
 * Shows the splash screen, builds the main window from the DbImages resource data, then switches
 * to the main window once at least five seconds have passed.
 */
using System;
using System.Windows;
using BusinessFacade.Model;

namespace cellAnalyst
{
	public partial class app : Application
	{	
		private void OnApplicationStartup(object sender,StartupEventArgs args)
		{
			SplashscreenWindow splashscreenWindow=new SplashscreenWindow();
			splashscreenWindow.Show();

			DateTime startTime=System.DateTime.Now;
			MainWindow mainWindow=new MainWindow();
			mainWindow.DbImages=(DbImageCollection)(this.Resources["DbImages"] as System.Windows.Data.ObjectDataProvider).Data;
			mainWindow.InitializeBinding();
			DateTime endTime=System.DateTime.Now;
			TimeSpan timeDifference=endTime-startTime;
			// Pads the splash time to five seconds: if setup took 1200 ms, the UI thread sleeps
			// for 3800 ms.
			if(timeDifference.TotalMilliseconds<5000)
			{
				System.Threading.Thread.Sleep(5000-(int)timeDifference.TotalMilliseconds);
			}
			// The splash, created first, is the main window until here.
			this.MainWindow=mainWindow;
			splashscreenWindow.Close();
			mainWindow.Show();
		}
	}
}
