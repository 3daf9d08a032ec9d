using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Agilent.MicroArrayScanner.Scanner
{
    /// <summary>
    /// The splash screen shown while the main window starts up: a message line and a progress
    /// bar. The start-up runs on the UI thread, so each update lets the dispatcher draw the window.
    /// </summary>
    public static class Splasher
    {
        private static TextBlock m_Message;
        private static ProgressBar m_Progress;

        /// <summary>
        /// The splash window while it is shown (owner of the start-up dialogs), else null.
        /// </summary>
        public static Window SplashWnd
        {
            get;
            private set;
        }

        public static void ShowSplash()
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = "Scan Control", FontSize = 22 });
            m_Message = new TextBlock { Margin = new Thickness(0, 12, 0, 6), TextWrapping = TextWrapping.Wrap };
            panel.Children.Add(m_Message);
            m_Progress = new ProgressBar { Height = 14, Minimum = 0, Maximum = 100 };
            panel.Children.Add(m_Progress);

            SplashWnd = new Window
            {
                Content = panel,
                Width = 420,
                SizeToContent = SizeToContent.Height,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false
            };
            SplashWnd.Show();
            DoEvents();
        }

        public static void SetMessage(string msg)
        {
            if (SplashWnd != null)
            {
                m_Message.Text = msg;
                DoEvents();
            }
        }

        public static void SetProgress(int percent)
        {
            if (SplashWnd != null)
            {
                m_Progress.Value = percent;
                DoEvents();
            }
        }

        public static void CloseSplash()
        {
            if (SplashWnd != null)
            {
                Window wnd = SplashWnd;
                SplashWnd = null;
                wnd.Close();
            }
        }

        private static void DoEvents()
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }
    }
}
