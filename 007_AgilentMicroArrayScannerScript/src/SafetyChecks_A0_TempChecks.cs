/*
 * Reads four temperatures held by the scanner manager: cassette, loader arm, door and driver. It
 * writes one report line each with the value, its warning and alarm limits and a Pass or Fail
 * mark. Run opens the report, wraps the checks in a summary comment block, and takes the overall
 * verdict from HTLS.testPassed rather than from the per-line marks. An exception marks the script
 * Fail and is rethrown, and the report is closed in every case.
 */
using System;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;


namespace Agilent.MicroArrayScanner.Script
{
    #region SafetyChecks_A0_TempChecks

    public class SafetyChecks_A0_TempChecks
    {
        #region Fields

        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;

        private HWTestLibSupport HTLS;

        private string outputFolder = "";
        #endregion

        #region Setup

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        /// <summary>
        /// Empty: this test sets no parameters.
        /// </summary>
        private void SetTestParams()
        {
        }
        #endregion

        #region Run

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Temperatures Test");
            Env.Report.WriteLine("-");

            // Opens the report before any header or result is written to it.
            HTLS.SetupReport(ref outputFolder, "SafetyChecks", "Temperatures", "Temperatures Test");
            SetTestParams();

            HTLS.ReportSectionHeader("Temperatures Test");
            HTLS.WriteReportResult(""); //Skip a line

            try
            {
                HTLS.OpenSummaryCommentBlock();

                CheckTemperatures();

                HTLS.CloseSummaryCommentBlock();

                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (Exception ex)
            {
                Env.ScriptResult = "Fail";
                string eMsg = string.Format("Exception Occurred: {0}", ex.Message);
                Env.Report.WriteLine(eMsg);
                HTLS.ExceptionOccurred = true;
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }
        #endregion

        #region public

        private void CheckTemperatures()
        {
            string NodeName;

            NodeName = "Cassette";
            string testResult = "Pass";
            // A reading fails when it exceeds either limit, and both checks are strict, so a
            // reading exactly at a limit passes. Example: 45.00 with warning 40.00 and alarm 50.00
            // is Fail on the warning test alone.
            if (ScannerMgr.ALCassetteDriverTemp > ScannerMgr.ALCassetteDriverTempAlarmLimit ||
                ScannerMgr.ALCassetteDriverTemp > ScannerMgr.ALCassetteDriverTempWarningLimit )
            {
                testResult = "Fail";
            }
            // Produces a line such as "Cassette: 45.00 deg C [Warning > 40.00 or Alarm > 50.00]
            // [Fail]", with all values to two decimals.
            HTLS.WriteReportResult(NodeName + ": " + ScannerMgr.ALCassetteDriverTemp.ToString("0.00") + " deg C"
                            + " [Warning > " + ScannerMgr.ALCassetteDriverTempWarningLimit.ToString("0.00") + " or Alarm > " 
                            + ScannerMgr.ALCassetteDriverTempAlarmLimit.ToString("0.00") + "]"
                            + " [" + testResult + "]");

            // Loader, door and driver below repeat the same rule and format, each with its own
            // reading and limits.
            NodeName = "Loader";
            testResult = "Pass";
            if (ScannerMgr.ALArmDriverTemp > ScannerMgr.ALArmDriverTempAlarmLimit ||
                ScannerMgr.ALArmDriverTemp > ScannerMgr.ALArmDriverTempWarningLimit)
            {
                testResult = "Fail";
            }
            HTLS.WriteReportResult(NodeName + ": " + ScannerMgr.ALArmDriverTemp.ToString("0.00") + " deg C"
                            + " [Warning > " + ScannerMgr.ALArmDriverTempWarningLimit.ToString("0.00") + " or Alarm > " 
                            + ScannerMgr.ALArmDriverTempAlarmLimit.ToString("0.00") + "]"
                            + " [" + testResult + "]");

            NodeName = "Door";
            testResult = "Pass";
            if (ScannerMgr.ALDoorDriverTemp > ScannerMgr.ALDoorDriverTempAlarmLimit ||
                ScannerMgr.ALDoorDriverTemp > ScannerMgr.ALDoorDriverTempWarningLimit)
            {
                testResult = "Fail";
            }
            HTLS.WriteReportResult(NodeName + ": " + ScannerMgr.ALDoorDriverTemp.ToString("0.00") + " deg C"
                            + " [Warning > " + ScannerMgr.ALDoorDriverTempWarningLimit.ToString("0.00") + " or Alarm > " 
                            + ScannerMgr.ALDoorDriverTempAlarmLimit.ToString("0.00") + "]"
                            + " [" + testResult + "]");

            // The driver check uses the scanner manager's DriverTemp and its limits rather than
            // one of the AL-prefixed readings.
            NodeName = "Driver";
            testResult = "Pass";
            if( ScannerMgr.DriverTemp > ScannerMgr.DriverTempAlarmLimit
                || ScannerMgr.DriverTemp > ScannerMgr.DriverTempWarningLimit )
            {
                testResult = "Fail";
            }
            HTLS.WriteReportResult( NodeName + ": " + ScannerMgr.DriverTemp.ToString("0.00") + " deg C"
                            + " [Warning > " + ScannerMgr.DriverTempWarningLimit.ToString("0.00") + " or Alarm > " 
                            + ScannerMgr.DriverTempAlarmLimit.ToString("0.00") + "]"
                            + " [" + testResult + "]");
        }
        #endregion
    }

    #endregion
}
