using System;
using System.Collections.Generic;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.SubSysLib;

/// <summary>
/// Script to evaluate Autoloader Board Power Supply signals.
/// 
/// 2014/12/19 - Automation Test Script.
/// </summary>
namespace Agilent.MicroArrayScanner.Script
{
    /// <summary>
    /// Power supply check: captures one long monitor trace and compares each rail's mean and
    /// standard deviation against its limits.
    /// </summary>
    public class AutoLoaderBoard_A1_PowerSupply
    {
        // class objects
        ScriptEnvironment  Env;
        ScannerMgrClass    ScannerMgr;
        Instrument         Instr;
        DAQClass           DAQ;
        HWTestLibSupport   HTLS;
        ScannerLexicon     Lex = ScannerLexicon.Instance;

        // global data
        string outputFolder = "";
        string MonitorDataFileName = "MonitorData.csv";

        /// <summary>
        /// Every id added here must also have a limits entry, or ProcessData throws
        /// KeyNotFoundException.
        /// </summary>
        List<int> monitors;  // holds the DAQ byte codes of the DSPTrace channels of interest
        int numMonitorPoints;

        /// <summary>
        /// Keyed by monitor byte code; each entry holds { expected mean V, allowed mean deviation
        /// V, noise limit V }.
        /// </summary>
        Dictionary<int, double[]> limits = new Dictionary<int, double[]>();

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env        = env;
            ScannerMgr = scannerMgr;
            Instr      = ScannerMgr.Instrument;
            DAQ        = Instr.DAQ;
            HTLS       = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make  = Instr.Make;
            HTLS.Model = Instr.Model;
            monitors = new List<int>();
        }

        private void SetTestParams()
        {
            // Capture length in samples per channel; 1048576 = 2^20.
            numMonitorPoints = 1048576;

            // write the header for the Test Params section
            HTLS.ReportSectionHeader("Test Params");
            HTLS.WriteReportResult(String.Format("NumMonitorPoints: {0}", numMonitorPoints));
        }

        private void SetTestLimits()
        {
            // Each noise limit is one tenth of its mean tolerance, e.g. 0.7 V mean window gives
            // 0.07 V (70 mV) noise limit. The rails are this lexicon's autoloader board monitors
            // (another version named them MotPwr, SysPowError, PreAmpEn, CtrlPwr, PreAmpPwr).
            limits.Add(Lex["Monitor.ALBoardsMonitor.ALBoards.AL_V5SensorLED"].ByteCode, new double[] { 5.0, 0.7, 0.07 });
            limits.Add(Lex["Monitor.ALBoardsMonitor.ALBoards.AL_V18ss"].ByteCode, new double[] { 18.0, 1.8, 0.18 });
            // PreAmpEn expects 0 V, so only the ADC noise floor is checked here.
            limits.Add(Lex["Monitor.ALBoardsMonitor.ALBoards.AL_GndB4"].ByteCode, new double[] { 0.0, 0.1, 0.01 });
            limits.Add(Lex["Monitor.ALBoardsMonitor.ALBoards.AL_V5"].ByteCode, new double[] { 5.0, 0.2, 0.02 });
            limits.Add(Lex["Monitor.ALBoardsMonitor.ALBoards.AL_V3_3d"].ByteCode, new double[] { 3.3, 0.25, 0.025 });
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- AutoLoader Board Test A1: Power Supply.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "AutoLoaderBoard", "PowerSupply", "AutoLoader Board Power Supply");
            SetTestParams();
            // Limits must be loaded before ProcessData, and Run can only be called once per
            // instance: a second call would add duplicate keys and throw ArgumentException.
            SetTestLimits();
            HTLS.WriteReportResult("");

            // write params to report
            HTLS.WriteReportResult("Test Params:");
            HTLS.WriteReportResult(String.Format("    NumPoints: {0}", numMonitorPoints));

            // specify which DSPTrace channels to capture
            monitors.Add(Lex["Monitor.ALBoardsMonitor.ALBoards.AL_V5SensorLED"].ByteCode);
            monitors.Add(Lex["Monitor.ALBoardsMonitor.ALBoards.AL_V18ss"].ByteCode); 
            monitors.Add(Lex["Monitor.ALBoardsMonitor.ALBoards.AL_GndB4"].ByteCode);  // ground - doesn't really test the board, since this channel is not actually used anywhere, 
                                               // it is simply looped back. ANy noise on this channel is due to ADC noise.
            monitors.Add(Lex["Monitor.ALBoardsMonitor.ALBoards.AL_V5"].ByteCode); 
            monitors.Add(Lex["Monitor.ALBoardsMonitor.ALBoards.AL_V3_3d"].ByteCode);

            try
            {
                // Acquire data traces using DAQ tool
                Env.Report.WriteLine("Running power supply test...");
                HTLS.ReportSectionHeader("Power Supply Test");
                // The summary comment block is only closed on the success path; an exception skips
                // CloseSummaryCommentBlock.
                HTLS.OpenSummaryCommentBlock();
                AcquireData();

                // process the data
                ProcessData();
                HTLS.CloseSummaryCommentBlock();

                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (Exception ex)
            {
                Env.ScriptResult = "Fail"; // for PL Test Runner to see and report.
                string errMsg = String.Format("Exception Occurred: {0}", ex.Message);
                Env.Report.WriteLine(errMsg);
                HTLS.ExceptionOccurred = true;
                // Rethrown after marking the failure so the runner still sees the exception; the
                // finally block still closes the report.
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }

        private void AcquireData()
        {
            HWTestLibSupport.DataContainer currentDataContainer;
            List<HWTestLibSupport.DataContainer> TestResultControllerDataOutputs = new List<HWTestLibSupport.DataContainer>();
            List<string> MonitorNames = new List<string>();

            // configure DAQ
            DAQ.CalibBufferParams.BufferSize = numMonitorPoints;
            // Decimation rate 0 keeps every sample, so the sample period below stays valid.
            DAQ.CalibBufferParams.DecimationRate = 0;
            DAQ.SetInputSwitch( Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPMonitor );  
            // run the acquisition
            DAQMonitorData monData = new DAQMonitorData();
            DAQ.AcquireCalibration( monData );
            // The acquisition captures all monitors; assigning byteCodes afterwards restricts what
            // OutputData writes.
            monData.byteCodes = monitors;  // pick out the specific monitors from all the ones captured
            monData.OutputData(outputFolder, true);

            // Data shall be recorded for each monitor 
            foreach (int monitorID in monitors)
            {
                double[] MonData = monData.GetMonitorChannel(monitorID); // returns entire trace
                // Column names are the numeric byte codes so ProcessData can look them up with
                // monitorID.ToString().
                MonitorNames.Add(monitorID.ToString());
                currentDataContainer = new HWTestLibSupport.DataContainer();
                currentDataContainer.StoreThis(MonData);
                TestResultControllerDataOutputs.Add(currentDataContainer);
            }

            HTLS.DumpTraceData(MonitorDataFileName, MonitorNames.ToArray(), TestResultControllerDataOutputs.ToArray());
        }

        private void ProcessData()
        {
            // load the data into memory
            Dictionary<string, List<double>> DoubleData = Stats.LoadCSV(outputFolder + MonitorDataFileName);

            // Sample period in seconds; 1/period = 62500 Hz is passed to the plot as the sample
            // rate.
            double period = 1.6000000000000003e-05;

            foreach (int monitorID in monitors)
            {
                // get the monitor values 
                double[] data = DoubleData[monitorID.ToString()].ToArray();
                // compute stats
                double mean = Stats.Mean(data);
                double noise = Stats.StdDev(data);
                double expMean = limits[monitorID][0];
                double limMean = limits[monitorID][1];
                double limNoise = limits[monitorID][2];
                bool meanVal = Stats.InRange(mean, expMean, limMean);
                // Strict comparison: noise exactly equal to the limit fails.
                bool noiseVal = noise < limNoise;

                // report stats
                HTLS.ReportSubSectionHeader(Lex[monitorID].ParamName);
                HTLS.WriteReportResult(String.Format("Pts: {0}", data.Length));
                HTLS.WriteReportResult(String.Format("Mean: {0:0.000} V [{1:0.000} +/- {2:0.000} V] [{3}]", mean, expMean, limMean, meanVal ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("{0}_Mean: {1:0.000} V [{2:0.000} +/- {3:0.000} V] [{4}]", Lex[monitorID].ParamName, mean, expMean, limMean, meanVal ? "Pass" : "Fail"));
                // Noise and its limit are stored in volts and shown in millivolts, e.g. 0.07 V
                // prints as 70.000 mV.
                HTLS.WriteReportResult(String.Format("Noise: {0:0.000} mV [< {1:0.000} mV] [{2}]", noise * 1000.0, limNoise * 1000.0, noiseVal ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("{0}_Noise: {1:0.000} mV [< {2:0.000} mV] [{3}]", Lex[monitorID].ParamName, noise * 1000.0, limNoise * 1000.0, noiseVal ? "Pass" : "Fail"));

                // plot the monitor values
                HTLS.PlotData(data, 1.0 / period, 0, "", Lex[monitorID].ParamName, "volts");
            }
        }
    }
}
