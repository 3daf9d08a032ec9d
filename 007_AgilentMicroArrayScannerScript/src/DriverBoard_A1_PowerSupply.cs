/*
 * Checks the driver board's supply rails: it acquires the voltage monitor channels through the DAQ
 * and judges each rail on its DC level and its noise. Run first opens a report and sets the point
 * count and limits. It then lists five monitor codes, calls AcquireData, and calls ProcessData
 * inside a summary comment block. AcquireData writes the selected channels to MonitorData.csv,
 * with each code's text as the column name. ProcessData reads that file back and compares each
 * column's mean with target ± range and its standard deviation with a noise limit. Each code in
 * monitors needs an entry in limits.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.Script;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.DataProcLib;
using D = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;

namespace Agilent.MicroArrayScanner.Script
{
	using make = ScannerLexicon;

    public class DriverBoard_A1_PowerSupply
    {
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private DAQClass DAQ;
        private HWTestLibSupport HTLS;
        private ScannerLexicon Lex = ScannerLexicon.Instance;
        private string outputFolder = "";
        private string MonitorDataFileName = "MonitorData.csv";

        /// <summary>
        /// Each array holds {target volts, allowed +/- range in volts, noise limit as a standard
        /// deviation in volts}, keyed by monitor code.
        /// </summary>
        private Dictionary<int, double[]> limits = new Dictionary<int, double[]>();
        List<int> monitors;
        /// <summary>
        /// Set by SetTestParams, and it must be set before AcquireData uses it as the buffer size.
        /// </summary>
        int numMonitorPoints;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            DAQ = Instr.DAQ;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;

            monitors = new List<int>();
        } // Setup()

        /// <summary>
        /// Populate Test Parameters with necessary values.
        /// </summary>
        private void SetTestParams()
        {
            // This is 2^20 points per acquisition.
            numMonitorPoints = 1048576;

            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(String.Format("NumMonitorPoints: {0}", numMonitorPoints));
        }

        /// <summary>
        /// This test has two acceptance criteria; one is based on DC level and one is based
        /// on AC (noise).  If any of the limits are violated, the test has failed.
        /// </summary>
        private void SetTestLimits()
        {
            // For this rail, a mean within 3.3 +/- 0.15 V (3.15 to 3.45 V) passes. The noise
            // passes if its standard deviation is below 0.015 V, which is 15 mV.
            limits.Add(2131100041, new double[] { 3.3, 0.15, 0.015 });
            limits.Add(2131100040, new double[] { 5.0, 0.25, 0.010 });
            limits.Add(2131100042, new double[] { 12.0, 0.40, 0.010 });
            limits.Add(2131100043, new double[] { -12.0, 0.40, 0.010 });
            // Dictionary.Add throws ArgumentException on a key that is already present. limits is
            // a field that Setup does not clear, so this method runs only once per instance.
            limits.Add(2131100038, new double[] { 48.0, 5.0, 0.200 });
        }

        public void Run()
        {
            // Setup file out
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Driver Board Test A1: Power Supply.");
            Env.Report.WriteLine("-");

            /// Setup and write header to file
            HTLS.SetupReport(ref outputFolder, "DriverBoard", "PowerSupply", "Driver Board Power Supply");
            HTLS.ReportSectionHeader("Driver Board Power Supply Test");

            /// Setup test params
            SetTestParams();

            /// Setup limits
            SetTestLimits();

            /// Add all codes to be tested
            monitors.Add(2131100041);
            monitors.Add(2131100040);
            monitors.Add(2131100042);
            monitors.Add(2131100043);
            monitors.Add(2131100038);

            try
            {
                Env.Report.WriteLine("Running power supply test...");

                HTLS.ReportSubSectionHeader("Power Supply Test");

                AcquireData();

                HTLS.OpenSummaryCommentBlock();

                ProcessData();

                HTLS.CloseSummaryCommentBlock();

                // The verdict comes from HTLS.testPassed. This class never sets that field itself,
                // and only writes Pass/Fail lines through HTLS.
                Env.ScriptResult = (HTLS.testPassed) ? "Pass" : "Fail";
            }
            catch (Exception ex)
            {
                Env.ScriptResult = "Fail";
                string msg = String.Format("Exception Occurred: {0}", ex.Message);
                Env.Report.WriteLine(msg);
                // The flag is set before the rethrow. CloseReport in the finally block runs after
                // this.
                HTLS.ExceptionOccurred = true;

                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        } // Run()

        /// <summary>
        /// Use DAQ.AcquireCalibration to get voltage monitor codes.  Then use DAQMonitorData.OutputData()
        /// to write to csv out, and dump each monitor channel to the trace data file.
        /// </summary>
        private void AcquireData()
        {
            HWTestLibSupport.DataContainer DC;
            List<HWTestLibSupport.DataContainer> listDC = new List<HWTestLibSupport.DataContainer>();
            List<string> listCodes = new List<string>();

            // Depends on SetTestParams having run, since numMonitorPoints is otherwise 0.
            DAQ.CalibBufferParams.BufferSize = numMonitorPoints;
            DAQ.CalibBufferParams.DecimationRate = 0;

            DAQ.SetInputSwitch(D.InputSwitchPositions.ISPMonitor);

            DAQMonitorData data = new DAQMonitorData();
            DAQ.AcquireCalibration(data);

            // send newly selected packets, not all that there are
            data.byteCodes = monitors;
            data.OutputData(outputFolder, true);            

            foreach (int code in monitors)
            {
                double[] array = data.GetMonitorChannel(code);
                listCodes.Add(code.ToString());
                DC = new HWTestLibSupport.DataContainer();
                DC.StoreThis(array);
                listDC.Add(DC);
            }
                
            // The column names are the code strings, in the order of monitors. ProcessData looks
            // the data up by those same strings.
            HTLS.DumpTraceData(MonitorDataFileName, listCodes.ToArray(), listDC.ToArray());
        } // AcquireData()

        /// <summary>
        /// Process each monitor; gather data, perform metrics, and report to logfile
        /// </summary>
        private void ProcessData()
        {
            // Reads back the file written by DumpTraceData. Each column name maps to that
            // channel's values.
            Dictionary<string, List<double>> fileData = Stats.LoadCSV(outputFolder + MonitorDataFileName);
            // A period of 16 µs gives a plot sample rate of 1 / 1.6e-5 = 62500 Hz.
            double clockPeriod = 1.6000000000000003e-05;

            foreach (int code in monitors)
            {
                // Throws KeyNotFoundException if the file has no column named after this code.
                double[] dataArray = fileData[code.ToString()].ToArray();

                double mean = Stats.Mean(dataArray);
                double stdev = Stats.StdDev(dataArray);
                double target = limits[code][0];
                double range = limits[code][1];
                double noiseLimit = limits[code][2];

                bool meanSuccess = Stats.InRange(mean, target, range);
                // A strict less-than: a standard deviation exactly equal to the limit fails.
                bool noiseSuccess = (stdev < noiseLimit);

                HTLS.ReportSubSectionHeader(Lex[code].ParamName);
                HTLS.WriteReportResult(String.Format("Pts: {0}", dataArray.Length));
                HTLS.WriteReportResult(String.Format("Mean: {0:0.000} V [{1:0.000} +/- {2:0.000} V] [{3}]", mean, target, range, meanSuccess ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("{0}_Mean: {1:0.000} V [{2:0.000} +/- {3:0.000} V] [{4}]", Lex[code].ParamName, mean, target, range, meanSuccess ? "Pass" : "Fail"));

                // Volts are scaled by 1e3 for display, so a limit of 0.015 V prints as 15.000 mV.
                HTLS.WriteReportResult(String.Format("Noise: {0:0.000} mV [< {1:0.000} mV] [{2}]", (stdev * 1e3), (noiseLimit * 1e3), noiseSuccess ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("{0}_Noise: {1:0.000} mV [< {2:0.000} mV] [{3}]", Lex[code].ParamName, stdev * 1e3, noiseLimit * 1e3, noiseSuccess ? "Pass" : "Fail"));

                HTLS.PlotData(dataArray, (1 / clockPeriod), 0, "", Lex[code].ParamName, "volts");
            }
        } // ProcessData()
	}
}
