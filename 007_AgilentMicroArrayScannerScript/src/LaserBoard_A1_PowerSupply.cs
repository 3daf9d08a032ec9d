/*
 * Measures three laser-board supply monitor channels and grades each against fixed mean and noise
 * limits. Run sets up the report, fills the parameter and limit tables and lists the monitor
 * codes. AcquireData then captures one calibration buffer from the DAQ monitor input and hands the
 * selected channels to DumpTraceData as MonitorData.csv. ProcessData reads that file back,
 * computes each channel's mean and standard deviation, reports pass or fail and plots the trace.
 * The monitor codes key the limits table, the CSV columns and the lexicon, so all three must use
 * the same codes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class LaserBoard_A1_PowerSupply
    {
        #region Script Vars
        //
        // Script Services
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private DAQClass DAQ;

        // HWTest Libray
        HWTestLibSupport HTLS;
        #endregion

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            DAQ = Instr.DAQ;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;

            // The list is created here and filled in Run, so Setup must come before Run.
            monitors = new List<int>();
        }

        #region TestParams
        List<int> monitors;

        // Test Params - Fixed for all G2505 Units
        int numMonitorPoints;

        //  Pass/Fail Test Limits:- Determined from Statical Analysis Ran on instrument Logs
        UtilLib.Lexicon.ScannerLexicon Lex = UtilLib.Lexicon.ScannerLexicon.Instance;
        /// <summary>
        /// Filled by SetupReport in Run; ProcessData prefixes it to MonitorDataFileName to read the
        /// data back.
        /// </summary>
        string outputFolder = "";
        string MonitorDataFileName = "MonitorData.csv";
        /// <summary>
        /// Keyed by monitor code; each value holds centre, tolerance and maximum standard
        /// deviation, all in volts.
        /// </summary>
        Dictionary<int, double[]> limits = new Dictionary<int, double[]>();

        #endregion
        #region Test Section
        //
        //  Set Test Params - May vary for FP and LB, error if non compliant
        //
        private void SetTestParams()
        {
            //
            //  Speed of operator consideration
            //
            numMonitorPoints = 1048576;

            // The point count is 2^20; at the 16 µs sample interval used in ProcessData this is
            // about 16.8 seconds of data.
            HTLS.ReportSectionHeader("Test Params");
            HTLS.WriteReportResult(string.Format("NumMonitorPoints: {0}", numMonitorPoints));
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so this may run only once per instance.
        /// </summary>
        private void SetTestLimits()
        {
            // Measured Limits (mean, tolerance, maxStdDev)
            limits.Add(2131034501, new double[] { 3.30, 0.15, 0.015 });   //  VA_MONITOR
            // Here the mean must lie within 12.00 V +/- 0.40 V, and the 0.010 V noise limit is
            // reported as 10 mV.
            limits.Add(2131034499, new double[] { 12.00, 0.40, 0.010 });  //  12V_MON
            limits.Add(2131034500, new double[] { 12.00, 0.40, 0.010 });  // -12V_MON
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Laser Board Test A1: Power Supply.");
            Env.Report.WriteLine("-");
            // Must precede SetTestParams and the other report writes, and it supplies outputFolder
            // for the data file.
            HTLS.SetupReport(ref outputFolder, "LaserBoard", "PowerSupply", "Laser Board Power Supply");
            //
            //  Test Parameters and Limits
            //
            SetTestParams();
            SetTestLimits();
            //
            // Add Test parameters to the Summary File
            //
            HTLS.WriteReportResult("");
            HTLS.WriteReportResult("Test Params:");
            HTLS.WriteReportResult(string.Format("    NumPoints: {0}", numMonitorPoints));

            //
            // Monitors to test
            //
            monitors.Add(2131034501);   //  VA_MONITOR
            // Every code added here must also be a key in limits, or ProcessData throws
            // KeyNotFoundException.
            monitors.Add(2131034499);   //  12V_MON
            monitors.Add(2131034500);   // -12V_MON

            try
            {
                Env.Report.WriteLine("Running power supply test...");
                //
                // ----------------- Acquire Data ---------------
                //
                HTLS.ReportSectionHeader("Power Supply Test");
                // The summary comment block is closed only on the normal path; on an exception the
                // ExceptionOccurred flag is set instead.
                HTLS.OpenSummaryCommentBlock();

                ///////////////////////////////////////////////
                AcquireData();
                ///////////////////////////////////////////////

                //
                // ----------------- Process Data ---------------
                //
                ProcessData();
                //
                // Close comment section
                //
                HTLS.CloseSummaryCommentBlock();

                // Set result.
                if (HTLS.testPassed == true)
                    Env.ScriptResult = "Pass";
                else
                    Env.ScriptResult = "Fail";
            }
            catch (Exception e)
            {
                Env.ScriptResult = "Fail";
                string s = string.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(s);

                // Flag exception to prevent the report from being updated.
                HTLS.ExceptionOccurred = true;
                // Rethrown after the result is set to Fail; the finally block still closes the
                // report.
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }

        /// <summary>
        /// The buffer size is set before AcquireCalibration so the capture holds numMonitorPoints
        /// samples.
        /// </summary>
        private void AcquireData()
        {
            // Collect Data
            List<HWTestLibSupport.DataContainer> DataObjects = new List<HWTestLibSupport.DataContainer>();
            List<string> header = new List<string>();
            HWTestLibSupport.DataContainer DataBlock;

            // Prepare for acquisition.
            DAQ.CalibBufferParams.BufferSize = numMonitorPoints;
            DAQ.CalibBufferParams.DecimationRate = 0;             // No sub sampling
            // The DAQ input switch must be on the monitor position before acquisition so the
            // buffer holds supply monitor readings.
            DAQ.SetInputSwitch(UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPMonitor);

            // Instantiate a MonitorData object and run the acquisition.
            DAQMonitorData MonitorData = new DAQMonitorData();
            DAQ.AcquireCalibration(MonitorData);

            // Set up the output file.
            MonitorData.byteCodes = this.monitors;
            // byteCodes is set first so the output covers only the three listed monitors.
            MonitorData.OutputData(outputFolder, true);

            // Copy the data into the datacontainer
            foreach (int i in this.monitors)
            {
                // Each column header is the monitor code as a decimal string, the same key
                // ProcessData uses to find the column.
                double[] temp = MonitorData.GetMonitorChannel(i);

                header.Add(i.ToString());
                DataBlock = new HWTestLibSupport.DataContainer();
                DataBlock.StoreThis(temp);
                DataObjects.Add(DataBlock);
            }
            // ------------------ Save Off Data ------------
            HTLS.DumpTraceData(MonitorDataFileName, header.ToArray(), DataObjects.ToArray());
        }

        /// <summary>
        /// Depends on AcquireData having produced the file and on outputFolder still holding the
        /// SetupReport path.
        /// </summary>
        private void ProcessData()
        {
            // Load the recorded values.
            Dictionary<string, List<double>> values;
            values = Stats.LoadCSV(this.outputFolder + MonitorDataFileName);
            // A 16 µs interval gives 1 / 0.000016 = 62,500 samples per second, the rate passed to
            // PlotData.
            double sampleIntervalInSeconds = 0.000016d;

            foreach (int i in this.monitors)
            {
                //  Calculate Statistics
                double[] Trace = values[i.ToString()].ToArray();
                double mean = Stats.Mean(Trace);
                double stdDev = Stats.StdDev(Trace);
                // The first limit is passed to InRange as the centre with the second as tolerance;
                // for VA_MONITOR that is 3.30 +/- 0.15 V.
                double lowerlim = limits[i][0];
                double tolerance = limits[i][1];
                double maxStdDev = limits[i][2];

                bool meanInRange = Stats.InRange(mean, lowerlim, tolerance);
                // The comparison is strict, so a standard deviation exactly equal to the limit
                // fails.
                bool stdDevInRange = (stdDev < maxStdDev);

                HTLS.ReportSubSectionHeader(Lex[i].ParamName);
                HTLS.WriteReportResult(String.Format("Pts: {0}", Trace.Length));
                HTLS.WriteReportResult(String.Format("Mean: {0:0.000} V [{1:0.000} +/- {2:0.000} V] [{3}]", mean, lowerlim, tolerance, meanInRange ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("{0}_Mean: {1:0.000} V [{2:0.000} +/- {3:0.000} V] [{4}]", Lex[i].ParamName, mean, lowerlim, tolerance, meanInRange ? "Pass" : "Fail"));
                // Volts are multiplied by 1000 for display, so 0.015 V is shown as 15.000 mV.
                HTLS.WriteReportResult(String.Format("Noise: {0:0.000} mV [< {1:0.000} mV] [{2}]", (stdDev * 1000), (maxStdDev * 1000), (stdDevInRange ? "Pass" : "Fail")));
                HTLS.WriteSummaryResult(String.Format("{0}_Noise: {1:0.000} mV [< {2:0.000} mV] [{3}]", Lex[i].ParamName, (stdDev * 1000), (maxStdDev * 1000), (stdDevInRange ? "Pass" : "Fail")));

                // ------------------ Plot Data ------------
                HTLS.PlotData(Trace, (1 / sampleIntervalInSeconds), 0, "", Lex[i].ParamName, "volts");
            }
        }
        #endregion
    }
}
