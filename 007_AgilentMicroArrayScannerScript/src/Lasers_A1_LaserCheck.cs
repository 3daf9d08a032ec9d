/*
 * Runs a life check on a scanner's red and green lasers and writes the results to a hardware test
 * report. Setup must be called first, because it stores the environment and instrument and builds
 * the report helper that Run writes through. Run powers both lasers. For each laser it then
 * reports usage hours, initial and present current draw with a pass/fail against a relative
 * increase limit, the percent increase, and internal and external power against fixed windows.
 * Each line goes to both the report result and the summary block, and the finally block puts the
 * lasers in standby and closes the report however Run ends.
 */
using System;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
namespace Agilent.MicroArrayScanner.Script
{
    public class Lasers_A1_LaserCheck
    {
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;
        RedLaserClass RL;
        GreenLaserClass GL;
        /// <summary>
        /// Created in Setup. Run dereferences Env and this helper before its try block, so calling
        /// Run without Setup throws outside the catch and finally.
        /// </summary>
        private UtilLib.HWTestLibSupport HTLS;



        /// <summary>
        /// Starts empty and is passed by ref to SetupReport, which may replace it.
        /// </summary>
        private string outputFolder = "";

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;

            // create test report object and send setup information to it so it can determine how to format its output.
            HTLS = new UtilLib.HWTestLibSupport(Instr.SerialNumber);
            // Make, model and serial number are copied onto the helper before Run calls
            // SetupReport.
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
            HTLS.SerialNumber = Instr.SerialNumber;
            RL = Instr.RedLaser;
            GL = Instr.GreenLaser;
        }


        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Lasers Test A1: Laser Life Check Status.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "Lasers", "Laser Life ", "Laser Check Status");
            //write blank line that goes into result file.
            HTLS.WriteReportResult("");

            try
            {
                // first power up the lasers
                RL.Enable();
                RL.SetPower();
                GL.Enable();
                GL.SetPower();
                // The waits come only after both lasers are enabled and powered, so all readings
                // below are taken once both waits have returned.
                RL.WaitForPowerStable();
                GL.WaitForPowerStable();



                // first open the summary comment block for the lasers life check summary, then write all the summary information needed.
                HTLS.OpenSummaryCommentBlock();

                // Convert old current values to mA, for new laser >= SW 3.4

                double GL_lineCurrentDraw   = GL.CurrentDraw * 1000 / 4096.0 / 5.0;
                // Raw readings are scaled to mA for display only, with green using a factor of
                // 1000 and red 500. For example, a raw value of 2048 gives 2048*1000/4096/5 = 100
                // mA for green and 50 mA for red. The pass/fail tests below still compare raw
                // values.
                double RL_lineCurrentDraw   = RL.CurrentDraw *  500 / 4096.0 / 5.0;
                double GL_lineInitialCurrentDraw = GL.LaserParams.InitialCurrentDraw * 1000 / 4096.0 / 5.0;
                double RL_lineInitialCurrentDraw = RL.LaserParams.InitialCurrentDraw *  500 / 4096.0 / 5.0;

                // Read laser usage hours


                double RL_lineUsage = ScannerMgr.InstrumentConfig.GetDouble((int)UtilLib.Lexicon.StateMachines.UsageTracking.UsageParams.HoursOfRedLaserUsage);
                // Usage hours come from the instrument configuration, keyed by the integer value
                // of the usage-tracking enum.
                double GL_lineUsage = ScannerMgr.InstrumentConfig.GetDouble((int)UtilLib.Lexicon.StateMachines.UsageTracking.UsageParams.HoursOfGreenLaserUsage);

                string lstr = String.Format("{0:0.00} Hours", GL_lineUsage);
                HTLS.WriteReportResult(string.Format("GreenLaserUsage: {0}", lstr));
                HTLS.WriteSummaryResult(string.Format("Green_Laser_Usage: {0}", lstr));

                // only display initial laser current when it has really been set to a value
                // this catches cases where things were not calibrated/initialized properly
                {
                    //SW 3.4
                    lstr = String.Format("{0:0.00} mA", GL_lineInitialCurrentDraw);
                    // A non-positive raw initial value only appends an error text to the line; the
                    // test carries on.
                    if (GL.LaserParams.InitialCurrentDraw <= 0)
                    {
                        lstr += " [Error: Laser current unitinialized]";
                    }
                    HTLS.WriteReportResult(string.Format("GreenLaserInitialCurrent: {0}", lstr));
                    HTLS.WriteSummaryResult(string.Format("Green_Laser_InitialCurrent: {0}", lstr));
                }

                // The current test is relative: the raw rise above the initial value must be
                // strictly less than MFGDeltaCurrent times the initial value. With initial 1000,
                // MFGDeltaCurrent 0.2 and present 1150, the rise of 150 is under 200 and passes.
                // With an initial value of 0 the limit is 0, so any non-negative rise fails.
                double deltaLimit = GL.MFGDeltaCurrent * GL.LaserParams.InitialCurrentDraw;
                double deltaGreen = GL.CurrentDraw - GL.LaserParams.InitialCurrentDraw;

                bool bPassGLCurrent = deltaGreen < deltaLimit;

                // The displayed limit is the same bound in mA, the initial mA times (1 +
                // MFGDeltaCurrent); for example, 100 mA and 0.2 give 120 mA.
                double limitGL = GL_lineInitialCurrentDraw + (GL_lineInitialCurrentDraw * GL.MFGDeltaCurrent);

                lstr = String.Format("{0:0.00} mA [ <{1:0.00} mA][{2}]",
                    GL_lineCurrentDraw,
                    limitGL,
                    (bPassGLCurrent ? "Pass" : "Fail"));
                HTLS.WriteReportResult(string.Format("GreenLaserCurrentDraw: {0}", lstr));
                HTLS.WriteSummaryResult(string.Format("Green_Laser_CurrentDraw: {0}", lstr));

                {
                    // The guard skips the percentage line rather than dividing by a zero or
                    // negative initial value.
                    if (GL.LaserParams.InitialCurrentDraw > 0)
                    {
                        // The 0.00% format multiplies by 100, so a rise of 150 over an initial
                        // 1000 prints 15.00%.
                        lstr = String.Format("{0:0.00%}", deltaGreen / GL.LaserParams.InitialCurrentDraw);
                        HTLS.WriteReportResult(string.Format("IncreaseInGreenLaserCurrent: {0}", lstr));
                        HTLS.WriteSummaryResult(string.Format("IncreaseIn_Green_Laser_Current: {0}", lstr));
                    }
                }
                // now write out this test section's data
                limitGL = GL.InternalPower * 1000;
                // Internal power is scaled by 1000 and must lie within 12.74 to 13.26 inclusive,
                // so 12.74 passes and 12.73 fails.
                bool bPassGLPower = ((limitGL <= 13.26) && (limitGL >= 12.74));
                HTLS.WriteReportResult(string.Format("GreenLaserPower: {0:0.00} mW [13 +/- 0.26 mW][{1}]",
                limitGL, (bPassGLPower ? "Pass" : "Fail")));
                HTLS.WriteSummaryResult(string.Format("Green_Laser_Power: {0:0.00} mW [13 +/- 0.26  mW][{1}]",
                limitGL, (bPassGLPower ? "Pass" : "Fail")));
                double ExtPower = 0;
                ExtPower = GL.ExternalPower * 1000;
                // After the same scaling, external power passes only when strictly above 11.0, so
                // exactly 11.00 fails.
                bool bPassGLExtPower = (ExtPower > 11.0);
                HTLS.WriteReportResult(string.Format("GreenLaserExternalPower: {0:0.00} mW [ > 11.0 mW][{1}]",
                    ExtPower, (bPassGLExtPower ? "Pass" : "Fail")));
                HTLS.WriteSummaryResult(string.Format("Green_Laser_External_Power: {0:0.00} mW [ > 11.0 mW][{1}]",
                    ExtPower, (bPassGLExtPower ? "Pass" : "Fail")));
                // These empty lines separate the green block from the red block in both outputs.
                HTLS.WriteReportResult(string.Format("", ""));
                HTLS.WriteSummaryResult(string.Format("", ""));

                // now do the red laser data
                lstr = String.Format("{0:0.00} Hours", RL_lineUsage);
                HTLS.WriteReportResult(String.Format("RedLaserUsage: {0}", lstr));
                HTLS.WriteSummaryResult(String.Format("Red_Laser_Usage: {0}", lstr));

                // only display initial laser current when it has really been set to a value
                // this catches cases where things were not calibrated/initialized properly
                {
                    //SW 3.4
                    lstr = String.Format("{0:0.00} mA", RL_lineInitialCurrentDraw);
                    if (RL.LaserParams.InitialCurrentDraw <= 0)
                    {
                        lstr += " [Error: Laser current unitinialized]";
                    }
                    HTLS.WriteReportResult(string.Format("RedLaserInitialCurrent: {0}", lstr));
                    HTLS.WriteSummaryResult(string.Format("Red_Laser_InitialCurrent: {0}", lstr));
                }

                // The red checks reuse deltaLimit, deltaGreen and limitGL from the green block, so
                // each is reassigned from red laser values before use.
                deltaLimit = RL.MFGDeltaCurrent * RL.LaserParams.InitialCurrentDraw;
                deltaGreen = RL.CurrentDraw - RL.LaserParams.InitialCurrentDraw;

                bool bPassRLCurrent = deltaGreen < deltaLimit;

                limitGL = RL_lineInitialCurrentDraw + (RL_lineInitialCurrentDraw * RL.MFGDeltaCurrent);

                lstr = String.Format("{0:0.00} mA [ <{1:0.00} mA][{2}]",
                    RL_lineCurrentDraw,
                    limitGL,
                    (bPassRLCurrent ? "Pass" : "Fail"));
                HTLS.WriteReportResult(string.Format("RedLaserCurrentDraw: {0}", lstr));
                HTLS.WriteSummaryResult(string.Format("Red_Laser_CurrentDraw: {0}", lstr));

                {
                    if (RL.LaserParams.InitialCurrentDraw > 0)
                    {
                        lstr = String.Format("{0:0.00%}", deltaGreen / RL.LaserParams.InitialCurrentDraw);
                        HTLS.WriteReportResult(String.Format("IncreaseInRedLaserCurrent: {0}", lstr));
                        HTLS.WriteSummaryResult(String.Format("IncreaseIn_Red_Laser_Current: {0}", lstr));
                    }
                }
                // now write out this test section's data
                limitGL = RL.InternalPower * 1000;
                bool bPassRLPower = ((limitGL <= 13.26) && (limitGL >= 12.74));
                HTLS.WriteReportResult(string.Format("RedLaserPower: {0:0.00} mW [13 +/- 0.26 mW][{1}]",
                limitGL, (bPassRLPower ? "Pass" : "Fail")));
                HTLS.WriteSummaryResult(string.Format("Red_Laser_Power: {0:0.00} mW [13 +/- 0.26  mW][{1}]",
                limitGL, (bPassRLPower ? "Pass" : "Fail")));
                ExtPower = RL.ExternalPower * 1000;
                bool bPassRLExtPower = (ExtPower > 11.0);
                HTLS.WriteReportResult(String.Format("RedLaserExternalPower: {0:0.00} mW [ > 11.0 mW][{1}]",
                    ExtPower, (bPassRLExtPower ? "Pass" : "Fail")));
                HTLS.WriteSummaryResult(String.Format("Red_Laser_External_Power: {0:0.00} mW [ > 11.0 mW][{1}]",
                    ExtPower, (bPassRLExtPower ? "Pass" : "Fail")));


                // ok, close the summary comment block since there is no more summary data for the laser life check
                HTLS.CloseSummaryCommentBlock();
                // This return still runs the finally block below.
                return;
            }
            catch (System.Exception ex)
            {
                // An exception from any laser call or report write stops the checks at that point,
                // logs only its message and marks the script Fail. The summary block close in the
                // try is not reached on this path.
                this.Env.Report.WriteLine(ex.Message);
                this.Env.ScriptResult = "Fail";
                return;
            }
            finally
            {
                // Runs on success and on failure, so Standby is called on both lasers and the
                // report is closed even after a partial run.
                GL.Standby();  // turn lasers off
                RL.Standby();  // turn lasers off

                HTLS.CloseReport();
            }
        }
    }
}
