/*
 * Runs the fast stage motor under a reduced current limit at an off-center position and records
 * voltage monitor channels while it sits there. Run saves the stage's following-error tolerance,
 * PID, move and trajectory settings. It then re-initialises and homes the stage, slows it and caps
 * its current, sends a raw command, holds, moves to -0.05 and waits. After acquiring 10000 monitor
 * samples, it restores the saved settings and homes again. Only three channels are written to the
 * output folder. The script result comes from HTLS.testPassed, and the report is closed whether or
 * not an exception occurs.
 */
using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition;
using Agilent.MicroArrayScanner.CommLib;
using D = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;

namespace Agilent.MicroArrayScanner.Script
{
    using make = ScannerLexicon;

    public class DriverBoard_A3_CurrentMonitor
    {
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private DAQClass DAQ;
        private FastStageClass FS;
        private HWTestLibSupport HTLS;
        private ScannerLexicon Lex = ScannerLexicon.Instance;
        private string outputFolder = "";

        /// <summary>
        /// Used as DACLimit and KILimit, and to derive KI: 0.1 / 1250 = 0.00008.
        /// </summary>
        private double maxCurrent = 0.1;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            DAQ = Instr.DAQ;
            FS = Instr.FastStage;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }
        public void Run()
        {
            try
            {
                Env.Report.WriteLine("-");
                Env.Report.WriteLine("- Driver Board Test A3: Current Monitor.");
                Env.Report.WriteLine("-");

                HTLS.SetupReport(ref outputFolder, "DriverBoard", "CurrentMonitor", "Driver Board Current Monitor Report");

                HTLS.WriteReportResult("");
                HTLS.WriteReportResult("Test Params:");
                HTLS.WriteReportResult(String.Format("    MaxCurrent: {0}", maxCurrent));

                List<int> channels = new List<int>();
                channels.Add(2131100038);
                channels.Add(2131100036);
                channels.Add(2131100044);

                Dictionary<int, double[]> limits = new Dictionary<int, double[]>();
                limits.Add(2131100038, new double[] { 45, 0.1, 0.010 });
                limits.Add(2131100036, new double[] { 45, 0.1, 0.010 });
                limits.Add(2131100044, new double[] { 45, 0.1, 0.010 });

                // These copies hold the stage's current values so that the cleanup below can put
                // them back.
                PIDParamsClass pidParams = new PIDParamsClass();
                pidParams.DACLimit = FS.PIDParams.DACLimit;
                pidParams.KI = FS.PIDParams.KI;
                pidParams.KILimit = FS.PIDParams.KILimit;

                MoveParamsClass moveParams = new MoveParamsClass();
                moveParams.MoveCompletionTolerance = FS.MoveParams.MoveCompletionTolerance;

                TrajectoryParamsClass trajParams = new TrajectoryParamsClass();
                trajParams.MaxVelocity = FS.TrajectoryParams.MaxVelocity;

                // start the faststage blank motor off-center
                FS.Init();
                // Saves the current following-error tolerance before loosening it to 0.1 for the
                // test.
                double fET = FS.GeneralParams.FollowingErrorTolerance;
                FS.GeneralParams.FollowingErrorTolerance = 0.1;
                FS.SetGeneralParams();
                FS.Home();
                // Cuts the maximum velocity to one tenth of the saved value, so a saved 10 becomes
                // 1.
                FS.TrajectoryParams.MaxVelocity = trajParams.MaxVelocity / 10;
                FS.SetTrajectoryParams();
                FS.PIDParams.DACLimit = maxCurrent;
                FS.PIDParams.KI = maxCurrent / 1250;
                FS.PIDParams.KILimit = maxCurrent;
                FS.SetPIDParams();
                FS.MoveParams.MoveCompletionTolerance = 0.1;
                FS.SetMoveParams();

                // A raw command with one float parameter of -0.1, sent straight through CommandMgr
                // rather than through a FastStageClass method.
                Command ffHomeRun = new Command(131348);
                ffHomeRun.AddParameter(33625156, -0.1f);
                CommandMgr.Instance.Send(ffHomeRun);

                FS.Hold();
                // Holds, moves to -0.05 and waits 1000 ms, so the acquisition starts with the
                // stage at that position.
                FS.Move(-0.05);
                Env.Sleep(1000);

                // acquire the voltage monitors
                DAQ.CalibBufferParams.BufferSize = 10000;
                DAQ.CalibBufferParams.DecimationRate = 0;
                DAQ.SetInputSwitch(D.InputSwitchPositions.ISPMonitor);

                DAQMonitorData data = new DAQMonitorData();
                DAQ.AcquireCalibration(data);

                // clean up
                FS.Init();
                FS.GeneralParams.FollowingErrorTolerance = fET;
                FS.SetGeneralParams();
                FS.PIDParams.DACLimit = pidParams.DACLimit;
                FS.PIDParams.KI = pidParams.KI;
                FS.PIDParams.KILimit = pidParams.KILimit;
                FS.SetPIDParams();
                FS.MoveParams.MoveCompletionTolerance = moveParams.MoveCompletionTolerance;
                FS.SetMoveParams();
                FS.TrajectoryParams.MaxVelocity = trajParams.MaxVelocity;
                FS.SetTrajectoryParams();
                FS.Home();

                // send newly selected packets, not all that there are
				data.byteCodes = channels;
				data.OutputData(outputFolder, true);

				Env.ScriptResult = (HTLS.testPassed) ? "Pass" : "Fail";
			}
			catch (Exception ex)
			{
				Env.ScriptResult = "Fail";
				string msg = String.Format("Exception Occurred: {0}", ex.Message);
				Env.Report.WriteLine(msg);
				HTLS.ExceptionOccurred = true;

				throw;
			}
			finally
			{
				HTLS.CloseReport();
			}
        } // Run()
    } // DriverBoard_A3_CurrentMonitor
}
