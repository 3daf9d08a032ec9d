/*
 * Lets an operator replace the loader's stored LoadComplete position by hand. Setup wires the
 * instrument objects and sets the result to Fail; Run opens the HTLS report, shows the current
 * value, asks for a new one in metres, and rejects any value more than 10 mm from the current one.
 * An accepted value is written to the loader, copied into the instrument config and saved. Errors
 * are logged and rethrown, and the report is closed in every case.
 */
using System;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using System.Windows.Forms;

namespace Agilent.MicroArrayScanner.Script
{
    public class AutoLoader_F1_Update_LoadComplete
    {
        private ScriptEnvironment Env;
        private Instrument Instr;
        private ScannerMgrClass ScannerMgr;
        private ScanCollatorClass SC;
        private CODepthScanParamsClass DepthScanParams;
        private CODepthScanResultClass DepthScanResults;
        private HWTestLibSupport HTLS;
        private string outputFolder = "";

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            HTLS = new HWTestLibSupport( Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
            SC = Instr.ScanCollator;
            DepthScanParams = Instr.COP.CODepthScanParams;
            DepthScanResults = Instr.COP.CODepthScanResult;
            // The result starts as Fail, so only a run that reaches the end of the try block can
            // change it.
            Env.ScriptResult = "Fail";
        }

        public void Run()
        {

            Env.Report.WriteLine(String.Format("Setup Report Summary..."));
            HTLS.SetupReport(ref outputFolder, "Autoloader", "Update LoadComplete", "Update Load Complete Position");
            HTLS.WriteLine(" ");
            try
            {
                HTLS.ReportSectionHeader("Result");
                double oldLoadCompletePos = ((AutoLoaderMotors)Instr.Loader).Position((int)UtilLib.Lexicon.AutoLoader.Loader.Positions.LoadComplete);
                HTLS.WriteReportResult(String.Format("Old_LoadComplete_Position: {0}", oldLoadCompletePos));
                // double.Parse throws on text that is not a number, and the catch below records
                // that as a failure.
                double newLoadCompletePos = (double.Parse(Env.Input.ShowDlg(String.Format("Please input the new loadcomplete position(m): (Current LoadComplete={0})", oldLoadCompletePos))));
                HTLS.WriteReportResult(String.Format("New_LoadComplete_Position: {0}", newLoadCompletePos));

                double[] tolerancelimits = new double[] { 10e-3, 10e-3 };
                double diff = Math.Abs(newLoadCompletePos - oldLoadCompletePos);
                // The limit is in metres: with an old value of 0.108, 0.115 is accepted (0.007
                // apart) and 0.120 is rejected (0.012 apart).
                if (diff > tolerancelimits[0])
                {
                    string exceptionMsg = String.Format("(NewLoadComplete={0} is not in the allowed range[{1}+/-{2}])", newLoadCompletePos,
                                                        oldLoadCompletePos, tolerancelimits[0]);
                    HTLS.WriteReportResult(exceptionMsg);
                    throw new Exception(exceptionMsg);

                }
                Env.Report.WriteLine(((AutoLoaderMotors)Instr.Loader).Position((int)UtilLib.Lexicon.AutoLoader.Loader.Positions.LoadComplete));
                ((AutoLoaderMotors)Instr.Loader).SetPosition((int)UtilLib.Lexicon.AutoLoader.Loader.Positions.LoadComplete,
                                                        newLoadCompletePos);
                // The new value goes to the loader first; UpdateConfigParams then copies it into
                // the config, and only after that is the config saved, so changing this order
                // would save the old value.
                Config configParams = ScannerMgr.ConfigMgr.InstrumentConfig;
                Instr.Loader.UpdateConfigParams(configParams);
                ScannerMgr.ConfigMgr.SaveInstrumentConfig();
                Env.Report.WriteLine(((AutoLoaderMotors)Instr.Loader).Position((int)UtilLib.Lexicon.AutoLoader.Loader.Positions.LoadComplete));

                // The result depends on HTLS.testPassed, not only on reaching this line.
                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (Exception ex)
            {
                string errorMsg = String.Format("Exception Occurred: {0}", ex.Message);
                Env.Report.WriteLine(errorMsg);
                HTLS.WriteReportResult("Test failed to execute: Test [Fail]");
                Env.ScriptResult = "Fail";
                // The error is rethrown after logging, so the caller sees it as well, and the
                // finally block still closes the report.
                throw;
            }

            finally
            {
                HTLS.CloseReport();
            }
        }



    }
}
