/*
 * Reads four fan speeds from the scanner manager: the laser fan, the EMOD1 and EMOD2 fans and the
 * system fan. It writes one report line per fan with the speed in counts, its warning and alarm
 * limits and a Pass or Fail mark. Run opens the report, wraps the checks in a summary comment
 * block, and sets the script result from HTLS.testPassed. An exception marks the script Fail, is
 * reported and rethrown, and the report is closed in every case.
 */
using System;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    #region SafetyChecks_A1_FanChecks

    public class SafetyChecks_A1_FanChecks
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

        private void SetTestParams()
        {
        }
        #endregion

        #region Run

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Fan Speed check Test");
            Env.Report.WriteLine("-");

            // Opens the report before the section header and results are written.
            HTLS.SetupReport(ref outputFolder, "SafetyChecks", "FanSpeed", "FanSpeed Test");
            SetTestParams();

            HTLS.ReportSectionHeader("FanSpeed Test");
            HTLS.WriteReportResult(""); //Skip a line

            try
            {
                HTLS.OpenSummaryCommentBlock();

                CheckFanSpeeds();

                HTLS.CloseSummaryCommentBlock();

                // The verdict comes from HTLS.testPassed; the Pass or Fail text in each line is
                // only written to the report here.
                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (Exception ex)
            {
                Env.ScriptResult = "Fail";
                string eMsg = string.Format("Exception Occurred: {0}", ex.Message);
                ScannerException fail = new ScannerException("FanChecks", ex);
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

        private void CheckFanSpeeds()
        {
            string NodeName;

            NodeName = "LaserFan";
            string testResult = "Pass";
            // Mirrors the temperature check in the other direction: a fan fails when it is slower
            // than either limit, and a speed exactly at a limit passes. Example: 1200 cts with
            // warning 1500 and alarm 1000 fails on the warning test alone.
            if (ScannerMgr.LaserFanSpeed < ScannerMgr.LaserFanWarningLimit ||
                ScannerMgr.LaserFanSpeed < ScannerMgr.LaserFanAlarmLimit )
            {
                testResult = "Fail";
            }
            // Produces a line such as "LaserFan: 1200.00 cts [Warning < 1500.00 or Alarm <
            // 1000.00] [Fail]".
            HTLS.WriteReportResult(NodeName + ": " + ScannerMgr.LaserFanSpeed.ToString("0.00") + " cts"
                            + " [Warning < " + ScannerMgr.LaserFanWarningLimit.ToString("0.00") + " or Alarm < " 
                            + ScannerMgr.LaserFanAlarmLimit.ToString("0.00") + "]"
                            + " [" + testResult + "]");

            // The EMOD1, EMOD2 and system fan blocks repeat the same rule, each with its own
            // reading and limits.
            NodeName = "EMOD1 Fan";
            testResult = "Pass";
            if (ScannerMgr.EMODFan1Speed < ScannerMgr.EMODFan1WarningLimit ||
                ScannerMgr.EMODFan1Speed < ScannerMgr.EMODFan1AlarmLimit)
            {
                testResult = "Fail";
            }
            HTLS.WriteReportResult(NodeName + ": " + ScannerMgr.EMODFan1Speed.ToString("0.00") + " cts"
                            + " [Warning < " + ScannerMgr.EMODFan1WarningLimit.ToString("0.00") + " or Alarm < " 
                            + ScannerMgr.EMODFan1AlarmLimit.ToString("0.00") + "]"
                            + " [" + testResult + "]");

            NodeName = "EMOD2 Fan";
            testResult = "Pass";
            if (ScannerMgr.EMODFan2Speed < ScannerMgr.EMODFan2WarningLimit ||
                ScannerMgr.EMODFan2Speed < ScannerMgr.EMODFan2AlarmLimit)
            {
                testResult = "Fail";
            }
            HTLS.WriteReportResult(NodeName + ": " + ScannerMgr.EMODFan2Speed.ToString("0.00") + " cts"
                            + " [Warning < " + ScannerMgr.EMODFan2WarningLimit.ToString("0.00") + " or Alarm < " 
                            + ScannerMgr.EMODFan2AlarmLimit.ToString("0.00") + "]"
                            + " [" + testResult + "]");

            NodeName = "System Fan";
            testResult = "Pass";
            if (ScannerMgr.SystemFanSpeed < ScannerMgr.SystemFanWarningLimit ||
                ScannerMgr.SystemFanSpeed < ScannerMgr.SystemFanAlarmLimit)
            {
                testResult = "Fail";
            }
            HTLS.WriteReportResult(NodeName + ":" + ScannerMgr.SystemFanSpeed.ToString("0.00") + " cts"
                            + " [Warning < " + ScannerMgr.SystemFanWarningLimit.ToString("0.00") + " or Alarm < " 
                            + ScannerMgr.SystemFanAlarmLimit.ToString("0.00") + "]"
                            + " [" + testResult + "]");
        }
        #endregion
    }

    #endregion
}
