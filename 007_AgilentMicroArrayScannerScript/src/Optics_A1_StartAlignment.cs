/*
 * Clears the results of the previous alignment from the shared Alignment folder and starts
 * AlignmentViewer.exe from there, reporting Pass once the process has started. The deleted
 * Output.txt is the file the finish-alignment step reads later. Clearing it first stops results
 * from an earlier run from being picked up.
 */
using System;
using System.IO;
using System.Diagnostics;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class Optics_A1_StartAlignment
    {
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            this.Env = env;
            this.ScannerMgr = scannerMgr;
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Optics Test A1: Start Alignment.");
            Env.Report.WriteLine("-");

            //start the optics alignment app
            try
            {
                Env.Report.WriteLine("Clearing output files...");
                string alignPath = Globals.CommonApplicationDataDir + "\\" + @"Alignment\";
                string[] fileNames = { "Output.txt", "LaserSpotImage.jpg", "PMTSpotImage.jpg", "CompositeSpotImage.jpg" };
                foreach (string fileName in fileNames)
                {
                    // Only files that exist are deleted, so a first run with none present goes
                    // straight on.
                    if (File.Exists(alignPath + fileName))
                        File.Delete(alignPath + fileName);
                }

                Env.Report.WriteLine("Starting optics alignment program...");
                ProcessStartInfo ps = new ProcessStartInfo();
                ps.FileName = alignPath + "AlignmentViewer.exe";
                ps.UseShellExecute = false;
                ps.RedirectStandardOutput = true;
                ps.CreateNoWindow = true;
                Process p = new Process();
                p.StartInfo = ps;
                // Start does not wait for the program to exit: Run returns while the viewer is
                // still running, and Pass means only that it launched.
                p.Start();
                Env.ScriptResult = "Pass";
            }
            catch (Exception e)
            {
                Env.ScriptResult = "Fail";
                string cmdStatus = String.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(cmdStatus);
                // Fail is recorded and the message reported before the exception is rethrown to
                // the caller.
                throw;
            }
        }
    }
}
