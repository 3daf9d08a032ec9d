/*
 * Moves the door to two targets and back home, first at its configured maximum velocity and then
 * at twice that. A run that finishes without an exception is reported as a pass. The door is
 * uninitialized after each run. The inner finally writes the captured base velocity back into
 * TrajectoryParams and reapplies it on every path, and the outer finally closes the report.
 * ScriptResult is written only in the exception path.
 */
using System;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

//Insert further using statements here as required

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoLoader_D1_Door
    {
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private LoaderClass Ldr;
        private DSPTraceClass DSPTrace;
        private CassetteClass Cass;
        private DoorClass Dr;
        private HWTestLibSupport HTLS;

        protected ScannerLexicon m_Lex = ScannerLexicon.Instance;
        private int NumberOfCycles;
        private string outputFolder = "";

        /// <summary>
        /// Caches the instrument's loader, cassette, door and DSPTrace and creates the report
        /// helper; Run moves only the door.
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
            Dr = Instr.Door;
        }

        /// <summary>
        /// Maps test level 1, 2 and 3 to 1, 10 and 100 cycles; any other level falls back to 1, and
        /// the choice is echoed to both reports.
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
            Env.Report.WriteLine("- Door Motion Test.");
            Env.Report.WriteLine("-");
            // Runs outside the try blocks, so the outer finally calls CloseReport only after the
            // report has been set up.
            HTLS.SetupReport(ref outputFolder,
                "AutoLoader",
                "Door", 
                "Door Motion Test");

            // The base speed is read from TrajectoryParams, and the doubled value is written
            // to TrajectoryParams.
            double setSpeedDr = Dr.TrajectoryParams.MaxVelocity;
            // For example, a base of 0.08 gives 0.16, which the headers below show as 80.00 and
            // 160.00 mm/s.
            double doubleSpeedDr = 2 * setSpeedDr;
            try
            {
                //Test door Motion
                try
                {
                    Env.Report.WriteLine("Running Door Motion test...");
                    HTLS.ReportSectionHeader("Door Motion Test.");

                    // Homes and holds the door, moves it to the two targets from Dr.Position, then
                    // homes and holds it again; the same pair of arguments is used at both speeds.
                    Dr.Home();
                    Dr.Hold();
                    Dr.Move(Dr.Position(50531394));
                    Dr.Move(Dr.Position(50531395));
                    Dr.Home();
                    Dr.Hold();

                    // The door is uninitialized before the velocity change; the fast pass starts
                    // again with Home.
                    Dr.Uninitialize();                         

                    HTLS.ReportSubSectionHeader(String.Format("Door move at standard speed: {0:F2} mm/s.", setSpeedDr * 1000));
                    HTLS.WriteReportResult(String.Format("Door movement with standard speed [Pass]"));
                    HTLS.WriteSummaryResult(String.Format("Door movement with standard speed [Pass]"));
                    
                    //Set Trajectory to double speed
                    Dr.TrajectoryParams.MaxVelocity = doubleSpeedDr;
                    // Applies the doubled value that was just written into TrajectoryParams;
                    // setting the property is always followed by this call here.
                    Dr.SetTrajectoryParams();

                    Dr.Home();
                    Dr.Hold();
                    Dr.Move(Dr.Position(50531394));
                    Dr.Move(Dr.Position(50531395));
                    Dr.Home();
                    Dr.Hold();
                    
                    Dr.Uninitialize();
                    HTLS.ReportSubSectionHeader(String.Format("Door move at double speed: {0:F2} mm/s.", doubleSpeedDr * 1000));
                    HTLS.WriteReportResult(String.Format("Door movement with double speed [Pass]"));
                    HTLS.WriteSummaryResult(String.Format("Door movement with double speed[Pass]"));               

                }
                catch (Exception e)
                {
                    // Marks the run failed, flags the helper and writes Fail lines before
                    // rethrowing, so the caller still sees the exception.
                    Env.ScriptResult = "Fail";
                    string msg = String.Format("Exception occurred: {0}", e.Message);
                    Env.Report.WriteLine(msg);
                    HTLS.ExceptionOccurred = true;
                    HTLS.WriteReportResult(String.Format("Door motion test [Fail]"));
                    HTLS.WriteSummaryResult(String.Format("Door motion test [Fail]"));
                    throw;
                }
                finally
                {
                    // Runs on success and on failure, so the door keeps its base velocity after
                    // this test, even though an Uninitialize call comes before it.
                    Dr.TrajectoryParams.MaxVelocity = setSpeedDr;
                    Dr.SetTrajectoryParams();
                }
               
            }
           finally
           {
               // Closes the report on every path, including after a rethrown exception.
               HTLS.CloseReport();
               
           }
        }
    }
}
