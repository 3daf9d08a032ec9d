/*
 * Checks the autoloader's optical sensors by switching the cassette sensor LEDs off and on and
 * comparing readings. With LEDs off, the cassette home and tab sensors and the four loader
 * position sensors must read true; with LEDs on they must read false. Every cassette slot must
 * read empty with LEDs on and occupied with LEDs off. After the cassette and loader are each
 * uninitialized, the operator is prompted to move them by hand. Each check is written to the
 * report and summary and ANDed into testPassed, which sets the script result; Setup must run
 * first.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;


#endregion

namespace Agilent.MicroArrayScanner.Script
{
    /// <summary>
    /// Automation Script: AutoLoader_A4_Sensors	
    /// 
    /// This  scripts test if the sensors are in the right positoin. [A4]
    /// 
    /// </summary>
    public class AutoLoader_A4_Sensors
    {
        #region Class Member Vaiables

        #region ================= Script Env Objects ====================

        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        #endregion

        // Globals
        private string outputFolder = "";
        /// <summary>
        /// Default only; SetTestParams sets it to 10 or 100.
        /// </summary>
        private int NumberOfCycles = 3;

        /// <summary>
        /// Each sensor group and the slot check AND their result into this, so one failing group
        /// fails the script.
        /// </summary>
        private bool testPassed = true;

        private LoaderClass Ldr;
        private DSPTraceClass DSPTrace;
        private CassetteClass Cass;

        private HWTestLibSupport HTLS;

        // Result Data
        private List<SensorPos> InCass = new List<SensorPos>();
        private List<SensorPos> AtPark = new List<SensorPos>();
        private List<SensorPos> AtLoaded = new List<SensorPos>();
        private List<SensorPos> AtEject = new List<SensorPos>();

        private Dictionary<string, List<double>> DoubleData = new Dictionary<string, List<double>>();
        private Dictionary<string, List<string>> TxtData = new Dictionary<string, List<string>>();
        protected ScannerLexicon m_Lex = ScannerLexicon.Instance;

        /// <summary>
        /// Holds two positions in order; e.g. new SensorPos(5.0, 2.0) gives min 2.0 and max 5.0.
        /// </summary>
        public class SensorPos
        {
            public double min;
            public double max;

            public SensorPos(double pos1, double pos2)
            {
                this.min = Math.Min(pos1, pos2);
                this.max = Math.Max(pos1, pos2);
            }
        }
        /// <summary>
        /// Each value is a distinct single bit (1, 2, 4, 8), so values can be combined with | and
        /// tested with &amp;; e.g. Parked | Loaded is 6.
        /// </summary>
        enum SensorMask
        {
            InCassette = 1,
            Parked = 2,
            Loaded = 4,
            RdyToEject = 8
        }

        #endregion

        #region ======== Script Start up and Initialization ========

        /// <summary>
        /// Caches the loader, trace and cassette objects and creates the report helper; Run
        /// dereferences them, so this must be called first.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            this.Env = env;
            this.ScannerMgr = scannerMgr;
            this.Instr = ScannerMgr.Instrument;
            this.Ldr = Instr.Loader;
            this.DSPTrace = Instr.DSPTrace;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
            this.Cass = Instr.Cassette;
        }
        #endregion

        #region ============== Test Level Settings ===============

        private void SetTestParams()
        {
            // Only levels 1 and 2 are told apart; any other level gets the brief count of 10.
            switch (Env.TestLevel)
            {
                case 1: //Brief
                    NumberOfCycles = 10;
                    break;

                case 2: //Full
                    NumberOfCycles = 100;
                    break;


                default://Custom is same as "Brief"
                    NumberOfCycles = 10;
                    break;
            }

            HTLS.WriteLine(" ");
            Env.Report.WriteLine("Test Params");
            Env.Report.WriteLine(string.Format("Test level {0}. Number of cycles: {1}", Env.TestLevel, NumberOfCycles));
            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(string.Format("Test level {0}. Number of cycles: {1}", Env.TestLevel, NumberOfCycles));
        }

        #endregion


        #region ============== Main Test Procedures =============

        /// <summary>
        /// Writes obj.ToString() to the script report; a null argument throws
        /// NullReferenceException.
        /// </summary>
        private void Print(object obj)
        {
            Env.Report.WriteLine(obj.ToString());
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Loader Test A4: Sensor Test.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "AutoLoader", "Sensors", "Loader Sensor Position Test");

            try
            {

                #region << Loader Sensor Test >>

                Env.Report.WriteLine("Running Loader Sensor test...");

                HTLS.ReportSectionHeader("Cassette Sensors.");
                // LEDs are switched off and given 1 s to settle before the cassette is
                // uninitialized and the operator moves it.
                Cass.SetCassetteLedSensors(false);
                Env.Sleep(1000);

                Cass.Uninitialize();

                Env.InputYn.ShowYnDialog("Please move the cassette 5 mm away from the home sensor.", false);

                // Check cass sensors are off
                bool isOff = true;
                // isOff is reused as the pass flag for each group: with LEDs off every reading
                // must be true, so e.g. home true, back tab true and front tab false fails the
                // group.
                HTLS.ReportSubSectionHeader("Cassette sensor LEDs Off");
                HTLS.WriteLine("Cassette home sensor: " + Cass.HomeSensor.ToString());
                isOff &= Cass.HomeSensor;

                HTLS.WriteLine("Cassette back tab sensor: " + Cass.TabSensorBack.ToString());
                isOff &= Cass.TabSensorBack;

                HTLS.WriteLine("Cassette front tab sensor: " + Cass.TabSensorFront.ToString());
                isOff &= Cass.TabSensorFront;

                testPassed &= isOff;
                HTLS.WriteSummaryLine("");
                HTLS.WriteReportResult(string.Format("Cassette Sensors off [{0}]",(isOff ? "Pass" : "Fail" )));
                HTLS.WriteSummaryResult(string.Format("Cassette Sensors off [{0}]",(isOff ? "Pass" : "Fail" )));

                // Now with LED on
                HTLS.ReportSubSectionHeader("Cassette sensor LEDs On");
                // With LEDs on the expectation inverts: each sensor must read false for the group
                // to pass.
                isOff = true;
                Cass.SetCassetteLedSensors(true);
                Env.Sleep(1000);

                HTLS.WriteLine("Cassette home sensor: " + Cass.HomeSensor.ToString());
                isOff &= !Cass.HomeSensor;

                HTLS.WriteLine("Cassette back tab sensor: " + Cass.TabSensorBack.ToString());
                isOff &= !Cass.TabSensorBack;

                HTLS.WriteLine("Cassette front tab sensor: " + Cass.TabSensorFront.ToString());
                isOff &= !Cass.TabSensorFront;

                testPassed &= isOff;
                HTLS.WriteReportResult(string.Format("Cassette Sensors on [{0}]",(isOff ? "Pass" : "Fail" )));
                HTLS.WriteSummaryResult(string.Format("Cassette Sensors on [{0}]", (isOff ? "Pass" : "Fail")));

                // loader
                Ldr.Uninitialize();

                Env.InputYn.ShowYnDialog("Please move the loader arm to the middle of the rail manually.", false);

                HTLS.ReportSectionHeader("Loader Sensors.");
                Cass.SetCassetteLedSensors(false);
                Env.Sleep(1000);

                isOff = true;

                HTLS.ReportSubSectionHeader("Loader sensor LEDs Off");

                HTLS.WriteLine("Loader Ready to Eject sensor: " + Ldr.LoadSensorEject.ToString());
                isOff &= Ldr.LoadSensorEject;

                HTLS.WriteLine("Loader Ready to load sensor: " + Ldr.LoadSensorLoaded.ToString());
                isOff &= Ldr.LoadSensorLoaded;

                HTLS.WriteLine("Loader at park sensor: " + Ldr.LoadSensorPark.ToString());
                isOff &= Ldr.LoadSensorPark;

                HTLS.WriteLine("Loader in Cassette sensor: " + Ldr.LoadSensorInCassette.ToString());
                isOff &= Ldr.LoadSensorInCassette;

                testPassed &= isOff;
                HTLS.WriteReportResult(string.Format("Loader Sensors off [{0}]",(isOff ? "Pass" : "Fail" )));
                HTLS.WriteSummaryResult(string.Format("Loader Sensors off [{0}]", (isOff ? "Pass" : "Fail")));

                Cass.SetCassetteLedSensors(true);
                Env.Sleep(1000);
                isOff = true;
                HTLS.ReportSubSectionHeader("Loader sensor LEDs On");

                HTLS.WriteLine("Loader Ready to Eject sensor: " + Ldr.LoadSensorEject.ToString());
                isOff &= !Ldr.LoadSensorEject;

                HTLS.WriteLine("Loader Ready to load sensor: " + Ldr.LoadSensorLoaded.ToString());
                isOff &= !Ldr.LoadSensorLoaded;

                HTLS.WriteLine("Loader at park sensor: " + Ldr.LoadSensorPark.ToString());
                isOff &= !Ldr.LoadSensorPark;

                HTLS.WriteLine("Loader in Cassette sensor: " + Ldr.LoadSensorInCassette.ToString());
                isOff &= !Ldr.LoadSensorInCassette;

                testPassed &= isOff;
                HTLS.WriteReportResult(string.Format("Loader Sensors on [{0}]",(isOff ? "Pass" : "Fail" )));
                HTLS.WriteSummaryResult(string.Format("Loader Sensors on [{0}]", (isOff ? "Pass" : "Fail")));

                #endregion

                #region << Slide Holder sensors test >>

                Env.Report.WriteLine("Running cassette slot sensor test...");

                string slots = "";
                HTLS.ReportSectionHeader("Slot Sensor Test");

                // LED is on
                Cass.SetCassetteLedSensors(true);
                Env.Sleep(1000);

                bool testAllEmpty = true;
                bool testAllFilled = true;

                // One character per slot, 'X' when a slide reads present and '-' otherwise; with
                // LEDs on any 'X' fails AllEmpty, e.g. "--X-".
                for (int slot = 0; slot < CassetteClass.NumSlots; slot++)
                {
                    if (Cass.IsSlidePresent(slot))
                    {
                        slots += "X";
                        testAllEmpty = false;
                    }
                    else
                    {
                        slots += "-";
                    }
                }

                HTLS.WriteReportResult(string.Format("AllEmpty: {0} [= All -] [{1}]", slots, (testAllEmpty == true) ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(string.Format("Slot Sensor AllEmpty: {0} [= All -] [{1}]", slots, (testAllEmpty == true) ? "Pass" : "Fail"));

                slots = "";
                // With LEDs off every slot must read present; any '-' fails AllFilled.
                Cass.SetCassetteLedSensors(false);

                Env.Sleep(1000);

                for (int slot = 0; slot < CassetteClass.NumSlots; slot++)
                {
                    if (Cass.IsSlidePresent(slot))
                    {
                        slots += "X";
                    }
                    else
                    {
                        slots += "-";
                        testAllFilled = false;
                    }
                }

                HTLS.WriteReportResult(string.Format("AllFilled: {0} [= All X] [{1}]", slots, (testAllFilled == true) ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(string.Format("Slot Sensors AllFilled: {0} [= All X] [{1}]", slots, (testAllFilled == true) ? "Pass" : "Fail"));

                HTLS.WriteSummaryLine("");
                HTLS.WriteLine("");
                // Notes are bold text wrapped in italics; the summary and the full report get
                // slightly different wording of the first note.
                string msg = HTLS.FormatHTMLFontStyle("NOTE: All slide holders must be removed from cassette for the Slot Sensors test to pass", HWTestLibSupport.HTMLFontStyles.Bold);
                HTLS.WriteSummaryLine(HTLS.FormatHTMLFontStyle(msg, HWTestLibSupport.HTMLFontStyles.Italics));
                
                msg = HTLS.FormatHTMLFontStyle("NOTE: All slide holders must be removed from cassette for the test to pass", HWTestLibSupport.HTMLFontStyles.Bold);
                HTLS.WriteLine(HTLS.FormatHTMLFontStyle(msg, HWTestLibSupport.HTMLFontStyles.Italics));

                msg = HTLS.FormatHTMLFontStyle("Key: '-' = sensor beam detected (path not blocked) , 'X' = sensor beam blocked", HWTestLibSupport.HTMLFontStyles.Italics);
                HTLS.WriteSummaryLine(msg);
                HTLS.WriteLine(msg);
                msg = HTLS.FormatHTMLFontStyle("Any 'X' in the AllEmpty test indicates a slide holder present or a sensor or control circuit failure", HWTestLibSupport.HTMLFontStyles.Italics);
                HTLS.WriteSummaryLine(msg);
                HTLS.WriteLine(msg);
                msg = HTLS.FormatHTMLFontStyle("Any '-' in the AllFilled test indicates a sensor or control circuit failure", HWTestLibSupport.HTMLFontStyles.Italics);
                HTLS.WriteSummaryLine(msg);
                HTLS.WriteLine(msg);
                HTLS.WriteSummaryLine("");

                #endregion

                // The slot results join the overall verdict only here, after both passes.
                testPassed &= (testAllEmpty && testAllFilled);

                #region <<Test Results>>

                // Reached only without an exception; an exception propagates after finally runs,
                // and no result is assigned here.
                Env.ScriptResult = (testPassed == true) ? "Pass" : "Fail";
                #endregion
            }
            #region << exception/finally >>
            finally
            {
                // Runs even when a check throws: the report is closed and the cassette LEDs are
                // left on.
                HTLS.CloseReport();
                Cass.SetCassetteLedSensors(true);
            }
            #endregion
        }
        #endregion
    }
}
