/*
 * Progress dialog; ShowProgress blocks the caller until the window closes.
 */
using System.Windows;

namespace cellViewer
{
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }
        public void ShowProgress()
        {
            ShowDialog();
        }
    }
}
