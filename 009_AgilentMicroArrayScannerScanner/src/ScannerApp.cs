using System;
using System.Reflection;
using System.Windows;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Scanner
{
    /// <summary>
    /// How the program was started: Normal runs the operation screens only, AllowDiag adds the
    /// menu that switches to diagnostic mode, Diagnostic starts in diagnostic mode. Any mode other
    /// than Normal runs the scanner manager in diagnostic mode and asks for the diagnostic logon.
    /// </summary>
    public enum StartupMode
    {
        Normal,
        AllowDiag,
        Diagnostic
    }

    /// <summary>
    /// The application of Scanner.exe: reads the start mode from the command line, shows the
    /// splash screen and builds the main window, which runs the whole start-up.
    /// </summary>
    public class ScannerApp : Application
    {
        public StartupMode AppStartupMode
        {
            get;
            private set;
        }

        [STAThread]
        public static void Main(string[] args)
        {
            ScannerApp app = new ScannerApp();
            app.AppStartupMode = ParseStartupMode(args);
            app.Run();
        }

        /// <summary>
        /// The first argument that names a mode, case ignored and with or without a leading '-'
        /// or '/' (for example "Scanner.exe -Diagnostic"); Normal when no argument names one.
        /// </summary>
        public static StartupMode ParseStartupMode(string[] args)
        {
            foreach (string arg in args)
            {
                StartupMode mode;
                if (Enum.TryParse(arg.TrimStart('-', '/'), true, out mode) && Enum.IsDefined(typeof(StartupMode), mode))
                {
                    return mode;
                }
            }
            return StartupMode.Normal;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Every path of the program (configuration, logs, scripts, data) is taken from the
            // running program's own path.
            Globals.ExePath = Assembly.GetExecutingAssembly().Location;

            Splasher.ShowSplash();

            MainWindow wnd = new MainWindow();
            // The splash window was created first; the message boxes of the screens take the main
            // window as their owner.
            MainWindow = wnd;
            // A start that ends (failed configuration, logon cancelled, no scanner wanted) has
            // called Shutdown and left the constructor before InitializeComponent.
            if (wnd.IsInitialized)
            {
                wnd.Show();
            }
        }
    }
}
