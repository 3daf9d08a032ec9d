/*
 * Drives the cassette between its low and high motion limits and the loader between two targets.
 * Each axis runs once at its configured maximum velocity and again at twice that, and each run
 * that finishes without an exception is reported as a pass. The cassette stage and the loader
 * stage each sit in their own try, whose finally writes the captured base velocity back and
 * reapplies it. An exception in the cassette stage is rethrown, so the loader stage is skipped.
 * The outer finally closes the report, and no position is measured.
 */
using System;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

//Insert further using statements here as required

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoLoader_B4_Motion
    {
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private LoaderClass Ldr;
        private DSPTraceClass DSPTrace;
        private CassetteClass Cass;
        private HWTestLibSupport HTLS;

        protected ScannerLexicon m_Lex = ScannerLexicon.Instance;
        private int NumberOfCycles;
        private string outputFolder = "";

        /// <summary>
        /// Caches the instrument's loader, cassette and DSPTrace and creates the report helper;
        /// must be called before Run.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            Ldr = Instr.Loader;
            DSPTrace = Instr.DSPTrace;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
            Cass = Instr.Cassette;
        }

        /// <summary>
        /// Maps test level 1, 2 and 3 to 1, 10 and 100 cycles; any other level falls back to 1. The
        /// choice is echoed to both the plain report and the helper's report.
        /// </summary>
        private void SetTestParams()
        {
            switch (Env.TestLevel)
            {
                case 1:
                    NumberOfCycles = 1;
                    break;
                case 2:
                    NumberOfCycles = 10;
                    break;
                case 3:
                    NumberOfCycles = 100;
                    break;
                default:
                    NumberOfCycles = 1;
                    break;
            }
            Env.Report.WriteLine("Test Params");
            Env.Report.WriteLine(String.Format("Test level {0}. Number of cycles: {1}", Env.TestLevel, NumberOfCycles));
            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(String.Format("Test level {0}. Number of cycles: {1}", Env.TestLevel, NumberOfCycles));
        }

        /// <summary>
        /// Writes obj.ToString() to the plain report, so a null argument throws
        /// NullReferenceException.
        /// </summary>
        private void Print(object obj)
        {
            Env.Report.WriteLine(obj.ToString());
        }
        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Cassette and Loader Motion Test B4: Cassette and Loader Motion Test.");
            Env.Report.WriteLine("-");
            // Runs outside the try blocks, so the outer finally calls CloseReport only after the
            // report has been set up.
            HTLS.SetupReport(ref outputFolder, 
                "AutoLoader", 
                "Motion", 
                "Cassette and Loader Motion Test");

            // Both base speeds are captured before any change so each finally block can restore
            // them. The loader base is read from TrajectoryParams, where the doubled value is
            // also written.
            double setSpeedCas = Cass.TrajectoryParams.MaxVelocity;
            // For example, a base of 0.05 gives 0.10; the headers below multiply by 1000 and show
            // 50.00 and 100.00 mm/s.
            double doubleSpeedCas = 2 * setSpeedCas;
            double setSpeedLdr = Ldr.TrajectoryParams.MaxVelocity;
            double doubleSpeedLdr = 2 * setSpeedLdr;
            try
            {
                //Test cassette Motion
                try
                {
                    Env.Report.WriteLine("Running Cassette Motion test...");
                    HTLS.ReportSectionHeader("Cassette Motion Test.");
                    
                    // Both limits are read once and reused for the standard-speed and the
                    // double-speed pass.
                    double upper = Cass.HighMotionLimit;
                    double lower = Cass.LowMotionLimit;

                    Ldr.Home();
                    Ldr.Hold();
                    Cass.Home();
                    Cass.Hold();

                    // A full sweep from the upper to the lower limit; the only pass criterion is
                    // that it completes without throwing.
                    Cass.Move(upper);
                    Cass.Move(lower);

                    Cass.Home();
                    Cass.Hold();

                    HTLS.ReportSubSectionHeader(String.Format("Cassette move at standard speed: {0:F2} mm/s.", setSpeedCas * 1000));
                    HTLS.WriteReportResult(String.Format("Cassette movement with standard speed [Pass]"));
                    HTLS.WriteSummaryResult(String.Format("Cassette movement with standard speed [Pass]"));
                    // The new velocity is written into TrajectoryParams and then applied with
                    // SetTrajectoryParams, the same pairing the finally block uses to restore it.
                    Cass.TrajectoryParams.MaxVelocity = doubleSpeedCas;
                    Cass.SetTrajectoryParams();

                    Cass.Move(upper);
                    Cass.Move(lower);

                    // The cassette is uninitialized after the fast pass; the finally block then
                    // reapplies the base velocity after this call.
                    Cass.Uninitialize();
                    HTLS.ReportSubSectionHeader(String.Format("Cassette move at double speed: {0:F2} mm/s.", doubleSpeedCas * 1000));
                    HTLS.WriteReportResult(String.Format("Cassette movement with double speed [Pass]"));
                    HTLS.WriteSummaryResult(String.Format("Cassette movement with double speed[Pass]"));
                }
                catch (Exception e)
                {
                    Env.ScriptResult = "Fail";
                    string msg = String.Format("Exception occurred: {0}", e.Message);
                    Env.Report.WriteLine(msg);
                    HTLS.ExceptionOccurred = true;
                    HTLS.WriteReportResult(String.Format("Cassette motion test [Fail]"));
                    HTLS.WriteSummaryResult(String.Format("Cassette motion test [Fail]"));
                    // The rethrow goes through the inner finally, which restores the speed, and
                    // then the outer finally, which closes the report; the loader stage never
                    // starts.
                    throw;
                }
                finally
                {
                    Cass.TrajectoryParams.MaxVelocity = setSpeedCas;
                    Cass.SetTrajectoryParams();
                }
                
                //Test loader motion
                try
                {
                    HTLS.ReportSectionHeader("Loader Motion Test.");

                    Ldr.Home();
                    Ldr.Hold();
                    // The numeric arguments are passed to Ldr.Position to obtain the two targets,
                    // and the same pair is used at both speeds.
                    Ldr.Move(Ldr.Position(50465858));
                    Ldr.Move(Ldr.Position(50465860));
                    Ldr.Home();
                    Ldr.Hold();
                    HTLS.ReportSubSectionHeader(String.Format("Loader move at standard speed: {0:F2} mm/s.", setSpeedLdr * 1000));
                    HTLS.WriteReportResult(String.Format("Loader movement with standard speed [Pass]"));
                    HTLS.WriteSummaryResult(String.Format("Loader movement with standard speed [Pass]"));
                    HTLS.ReportSubSectionHeader("Loader Movement with standard speed");
                    Ldr.TrajectoryParams.MaxVelocity = doubleSpeedLdr;
                    Ldr.SetTrajectoryParams();

                    // The fast pass starts with Home, so it begins from the same reference as the
                    // standard-speed pass.
                    Ldr.Home();
                    Ldr.Hold();
                    Ldr.Move(Ldr.Position(50465858));
                    Ldr.Move(Ldr.Position(50465860));
                    Ldr.Home();
                    Ldr.Hold();
                    Ldr.Uninitialize();
                    HTLS.ReportSubSectionHeader(String.Format("Loader move at double speed: {0:F2} mm/s.", doubleSpeedLdr * 1000));
                    HTLS.WriteReportResult(String.Format("Loader movement with double speed [Pass]"));
                    HTLS.WriteSummaryResult(String.Format("Loader movement with double speed [Pass]"));                   

                    // Pass is written only here, after both stages have finished; any exception
                    // before this point leaves Fail.
                    Env.ScriptResult = "Pass";

                }
                catch (Exception e)
                {
                    Env.ScriptResult = "Fail";
                    string msg = String.Format("Exception occurred: {0}", e.Message);
                    Env.Report.WriteLine(msg);
                    HTLS.ExceptionOccurred = true;
                    HTLS.WriteReportResult(String.Format("Loader motion Test [Fail]"));
                    HTLS.WriteSummaryResult(String.Format("Loader motion Test [Fail]"));
                    throw;
                }
                finally
                {
                    // Runs whether the loader stage passes or throws, so the loader's velocity is
                    // set back to the base value captured before either stage.
                    Ldr.TrajectoryParams.MaxVelocity = setSpeedLdr;
                    Ldr.SetTrajectoryParams();
                }
               
            }
           finally
           {
               // Closes the report on every path, including after a rethrown exception from either
               // stage.
               HTLS.CloseReport();
               
           }
        }
    }
}
