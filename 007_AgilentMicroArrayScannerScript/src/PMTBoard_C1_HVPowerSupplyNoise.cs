/*
 * Runs a noise and linearity check on the green and red PMT high-voltage supplies. Both supplies
 * are stepped through a wide and then a narrow voltage sweep, and a large buffer of each PMT
 * feedback monitor channel is captured at every step. The raw samples are keyed by step-voltage
 * text, written to CSV files and reduced to a per-step mean and standard deviation. A
 * straight-line fit of mean against commanded voltage gives residuals, and all of these are
 * checked against tolerances relative to the commanded voltage. Setup must be called before Run,
 * which disables DAQ safety for the whole sequence and restores the saved setting in its finally
 * block.
 */
using System;
using System.Collections.Generic;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using PMTMon = Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.PMTBoardMonitor.PMTBoard;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.Script
{
    /// <summary>
    /// Holds every intermediate result in instance fields, so each instance supports one pass of
    /// Run or ProcessData; a second pass would hit duplicate dictionary keys.
    /// </summary>
    public class PMTBoard_C1_HVPowerSupplyNoise
    {
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;

        DSPTraceClass DSPTrace;
        DAQClass DAQ;
        GreenChannelClass GC;
        RedChannelClass RC;

        HWTestLibSupport HTLS;
        ScannerLexicon Lex = ScannerLexicon.Instance;
        /// <summary>
        /// Filled by HTLS.SetupReport through its ref parameter in Run; the CSV paths and plot file
        /// names are built by plain concatenation onto it.
        /// </summary>
        string outputFolder = "";

        /// <summary>
        /// Must run before Run. It caches the instrument subsystems used later and creates the
        /// report helper with the instrument's serial number, make and model.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            DSPTrace = Instr.DSPTrace;
            DAQ = Instr.DAQ;
            GC = Instr.GreenChannel;
            RC = Instr.RedChannel;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        //Test Range
        double voltageWideIncrement, voltageNarrowIncrement;
        /// <summary>
        /// Sweep bounds in volts; both ends are included because the acquisition loop compares with
        /// &lt;=.
        /// </summary>
        double voltageWideMin, voltageWideMax, voltageNarrowMin, voltageNarrowMax;
        //Tolerances
        double voltageResidualWideTolerance, voltageResidualNarrowTolerance;
        /// <summary>
        /// Tolerances are fractions of the commanded voltage, e.g. noise 0.001 at a 400 V step
        /// allows a standard deviation up to 0.4 V.
        /// </summary>
        double voltageMeanTolerance, voltageNoiseTolerance;
        //Constants
        int numMonitorPoints;

        /// <summary>
        /// Filled in CalculateStats from the green dictionaries only, yet also used as x values and
        /// commanded voltages for the red residuals. This relies on the red data holding the same
        /// steps in the same order, which AcquireData produces.
        /// </summary>
        List<double> WideVoltageStepValues = new List<double>();
        List<double> NarrowVoltageStepValues = new List<double>();

        List<string> WideVoltageStepTxtValues = new List<string>();
        List<string> NarrowVoltageStepTxtValues = new List<string>();

        /// <summary>
        /// Raw monitor samples per step, keyed by voltVal.ToString() (e.g. "325"); every later
        /// stage parses the key back with double.Parse to recover the commanded voltage.
        /// </summary>
        Dictionary<string, List<double>> GreenWideData = new Dictionary<string, List<double>>();
        Dictionary<string, List<double>> RedWideData = new Dictionary<string, List<double>>();

        Dictionary<string, double> GreenWideMeanData = new Dictionary<string, double>();
        Dictionary<string, double> RedWideMeanData = new Dictionary<string, double>();

        Dictionary<string, double> GreenWideNoiseData = new Dictionary<string, double>();
        Dictionary<string, double> RedWideNoiseData = new Dictionary<string, double>();

        /// <summary>
        /// One residual per step, in the key order of the matching mean dictionary.
        /// </summary>
        List<double> GreenWideResidualData = new List<double>();
        List<double> RedWideResidualData = new List<double>();

        /// <summary>
        /// Fit results written by CalculateStats and only reported in PublishStats; the pass/fail
        /// checks use the residuals, not these values.
        /// </summary>
        double GreenWideSlopeVal;
        double RedWideSlopeVal;

        double GreenWideInterceptVal;
        double RedWideInterceptVal;


        Dictionary<string, List<double>> GreenNarrowData = new Dictionary<string, List<double>>();
        Dictionary<string, List<double>> RedNarrowData = new Dictionary<string, List<double>>();

        Dictionary<string, double> GreenNarrowMeanData = new Dictionary<string, double>();
        Dictionary<string, double> RedNarrowMeanData = new Dictionary<string, double>();

        Dictionary<string, double> GreenNarrowNoiseData = new Dictionary<string, double>();
        Dictionary<string, double> RedNarrowNoiseData = new Dictionary<string, double>();

        List<double> GreenNarrowResidualData = new List<double>();
        List<double> RedNarrowResidualData = new List<double>();

        double GreenNarrowSlopeVal;
        double RedNarrowSlopeVal;

        double GreenNarrowInterceptVal;
        double RedNarrowInterceptVal;


        /// <summary>
        /// Set in Run once outputFolder is known and read by WriteDataToDisk.
        /// </summary>
        string RedWideDataFile;
        string GreenWideDataFile;
        string RedNarrowDataFile;
        string GreenNarrowDataFile;

        /// <summary>
        /// Fixes the sweep and tolerances. Wide 300..450 by 25 gives 7 steps (300, 325, ..., 450);
        /// narrow 395..405 by 1 gives 11 steps. The 400 V step occurs in both sweeps, but each
        /// sweep has its own dictionaries, so the keys do not collide.
        /// </summary>
        private void SetTestParams()
        {
            // Samples captured per channel at each step; also written to the calibration buffer
            // size in AcquireData.
            numMonitorPoints = 65536;

            //Wide Range
            voltageWideMin = 300;
            voltageWideMax = 450;
            voltageWideIncrement = 25;

            //Narrow Range
            voltageNarrowMin = 395;
            voltageNarrowMax = 405;
            voltageNarrowIncrement = 1;

            //Mean Tolerance
            voltageMeanTolerance = 0.04;

            //Noise Tolerance
            voltageNoiseTolerance = 0.001;

            //Residual Tolerance
            voltageResidualWideTolerance = 0.01;
            // Narrow residual tolerance is ten times tighter, e.g. 0.001 at 400 V allows a
            // residual of 0.4 V, against 4 V for the wide sweep.
            voltageResidualNarrowTolerance = 0.001;
        }

        /// <summary>
        /// Writes the parameters into the report, showing fractional tolerances as percentages,
        /// e.g. 0.04 becomes 4.000 %.
        /// </summary>
        private void ReportTestParams()
        {
            HTLS.ReportSectionHeader("Test Params");

            HTLS.ReportSubSectionHeader("Wide Range Params");
            HTLS.WriteReportResult(String.Format("NumMonitorPoints: {0}", numMonitorPoints));
            HTLS.WriteLine(String.Format("Voltage: Min={0:f1} V, Max={1:f1} V, Increment={2:f1} V", voltageWideMin, voltageWideMax, voltageWideIncrement));
            HTLS.WriteLine(String.Format("Voltage: Mean Tolerance={0:f3} %, Residual Tolerance={1:f3} %, Noise Tolerance={2:f3} %", voltageMeanTolerance * 100, voltageResidualWideTolerance * 100, voltageNoiseTolerance * 100));
            HTLS.WriteLine(" ");

            HTLS.ReportSubSectionHeader("Narrow Range Params");
            HTLS.WriteReportResult(String.Format("NumMonitorPoints: {0}", numMonitorPoints));
            HTLS.WriteLine(String.Format("Voltage: Min={0:f1} V, Max={1:f1} V, Increment={2:f1} V", voltageNarrowMin, voltageNarrowMax, voltageNarrowIncrement));
            HTLS.WriteLine(String.Format("Voltage: Mean Tolerance={0:f3} %, Residual Tolerance={1:f3} %, Noise Tolerance={2:f3} %", voltageMeanTolerance * 100, voltageResidualNarrowTolerance * 100, voltageNoiseTolerance * 100));
        }

        /// <summary>
        /// Order: save and disable DAQ safety, open the report, set parameters, acquire, write
        /// CSVs, then process and judge. The report is closed and safety restored even when an
        /// exception escapes.
        /// </summary>
        public void Run()
        {
            // The current safety flag is captured before it is cleared so the finally block can
            // put back whatever was set before, not simply re-enable it.
            bool safety = Instr.DAQ.DAQSafetyParams.Enable;
            Instr.DAQ.SetSafety(false);
            //Header
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- PMT Board Test C1: HV Power Supply Noise Test.");
            Env.Report.WriteLine("-");

            // Report Setup
            HTLS.SetupReport(ref outputFolder, "PMTBoard", "HVPowerSupplyNoise", "HV Power Supply Noise Report");

            // SetTestParams has to come before ReportTestParams and AcquireData, which read the
            // values it assigns.
            SetTestParams();
            ReportTestParams();

            // These paths need outputFolder, so they can only be built after SetupReport has
            // returned.
            RedWideDataFile = outputFolder + "RedPmtWideTestData.csv";
            GreenWideDataFile = outputFolder + "GreenPmtWideTestData.csv";
            RedNarrowDataFile = outputFolder + "RedPmtNarrowTestData.csv";
            GreenNarrowDataFile = outputFolder + "GreenPmtNarrowTestData.csv";

            try
            {
                HTLS.OpenSummaryCommentBlock();
                AcquireData();
                // Raw data reaches disk before any processing, so the CSV files remain even if a
                // later statistics step throws.
                WriteDataToDisk();

                ProcessData();

                HTLS.CloseSummaryCommentBlock();
                // The verdict comes from HTLS.testPassed; this class never assigns it directly,
                // only writes result lines through HTLS.
                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (Exception ex)
            {
                // On any exception the result is forced to Fail, the message is logged and the
                // helper is flagged before the exception is rethrown to the caller.
                Env.ScriptResult = "Fail";
                string msg = string.Format("Exception Occurred: {0}", ex.Message);
                Env.Report.WriteLine(msg);
                HTLS.ExceptionOccurred = true;
                throw;
            }
            finally
            {
                HTLS.CloseReport();
                // Runs on success and failure alike, restoring the flag saved at the start.
                Instr.DAQ.SetSafety(safety);
            }
        }

        /// <summary>
        /// CalculateStats must run first because it fills the means, noise, fits, residuals and
        /// step lists that PublishStats and AnalyseStats read. Running this twice on one instance
        /// throws, because Dictionary.Add rejects the repeated step keys.
        /// </summary>
        public void ProcessData()
        {
            CalculateStats();
            PublishStats();
            AnalyseStats();
        }

        /// <summary>
        /// Configures the DAQ once, then runs the wide sweep followed by the narrow sweep. At each
        /// step both supplies are set to the same voltage, one buffer is captured, and the two
        /// feedback channels are split into the green and red dictionaries for that sweep.
        /// </summary>
        public void AcquireData()
        {
            // Scan through input channels
            List<int> MonitorChannels = new List<int>();
            MonitorChannels.Add((int)PMTMon.PMT_PMTFeedbackGreen);
            MonitorChannels.Add((int)PMTMon.PMT_PMTFeedbackRed);

            // Each calibration acquisition fills numMonitorPoints samples.
            DAQ.CalibBufferParams.BufferSize = numMonitorPoints;

            DAQ.CalibBufferParams.DecimationRate = 0;

            // The PMT switch is turned off and the input switch set to the monitor position before
            // any capture, so the buffer carries monitor channels.
            DAQ.SetPMTSwitchPos(PMTSwitchPositions.PMTSwitchOff);

            DAQ.SetInputSwitch(InputSwitchPositions.ISPMonitor);

            // The values 2 and 3 only select the sweep: 2 takes the wide range and dictionaries, 3
            // takes the narrow ones.
            for (int i = 2; i < 4; i++)
            {
                double voltMin, voltMax, voltIncrement;
                if (i == 2)
                {
                    voltMin = voltageWideMin;
                    voltMax = voltageWideMax;
                    voltIncrement = voltageWideIncrement;
                }
                else
                {
                    voltMin = voltageNarrowMin;
                    voltMax = voltageNarrowMax;
                    voltIncrement = voltageNarrowIncrement;
                }
                // Inside, the voltage loop adds the increment to a double; 25 and 1 are exact in
                // binary, so the last step lands exactly on the maximum and is included.
                DAQ.SetPMTSwitchPos(PMTSwitchPositions.PMTSwitchOff);

                // Scan through voltage
                for (double voltVal = voltMin; voltVal <= voltMax; voltVal += voltIncrement)
                {
                    Env.Report.WriteLine(String.Format("Set voltage to {0:f2}", voltVal));
                    // Any exception from setting either voltage is discarded, and that step is
                    // still acquired and stored under its commanded value.
                    try
                    {
                        GC.SetPMTVoltage(voltVal);
                        RC.SetPMTVoltage(voltVal);
                    }
                    catch
                    {
                    }
                    // Waits one second between setting the voltage and starting the acquisition.
                    Env.Sleep(1000);

                    // A fresh DAQMonitorData is created for every step, so no samples carry over
                    // between steps.
                    DAQMonitorData data = new DAQMonitorData();

                    DAQ.AcquireCalibration(data);

                    // byteCodes is set after acquisition and before GetMonitorChannel. Only
                    // the two PMT feedback channels can be read from this buffer.
                    data.byteCodes = MonitorChannels;
                    List<double> tempData = new List<double>();

                    tempData.AddRange(data.GetMonitorChannel((int)PMTMon.PMT_PMTFeedbackGreen));
                    if (i == 2)
                    {
                        // Dictionary.Add throws if this key already exists in the dictionary,
                        // which would end the run through Run's catch block.
                        GreenWideData.Add(voltVal.ToString(), tempData);
                    }
                    else
                    {
                        GreenNarrowData.Add(voltVal.ToString(), tempData);
                    }

                    // A new list is needed here; reusing the green list would make the red entry
                    // share and extend the same samples.
                    tempData = new List<double>();
                    tempData.AddRange(data.GetMonitorChannel((int)PMTMon.PMT_PMTFeedbackRed));
                    if (i == 2)
                    {
                        RedWideData.Add(voltVal.ToString(), tempData);
                    }
                    else
                    {
                        RedNarrowData.Add(voltVal.ToString(), tempData);
                    }
                    // Logs the voltage the channel objects report after the capture, alongside the
                    // commanded value logged above.
                    Env.Report.WriteLine(String.Format("    Green PMT voltage: {0:f2}", GC.PMTVoltage));
                    Env.Report.WriteLine(String.Format("    Red PMT voltage: {0:f2}", RC.PMTVoltage));

                }
            }
            // After both sweeps both supplies are set to 100 V. This is outside any finally block,
            // so an exception during a sweep leaves the last commanded voltage in place.
            GC.SetPMTVoltage(100);
            RC.SetPMTVoltage(100);
        }

        /// <summary>
        /// Replaces the four raw dictionaries with data loaded from CSV files, so ProcessData can
        /// run without acquiring. Run never calls it.
        /// </summary>
        public void PreloadData(string redWideDataFile, string greenWideDataFile, string redNarrowDataFile, string greenNarrowDataFile)
        {
            RedWideData = Stats.LoadCSV(redWideDataFile);
            GreenWideData = Stats.LoadCSV(greenWideDataFile);
            RedNarrowData = Stats.LoadCSV(redNarrowDataFile);
            GreenNarrowData = Stats.LoadCSV(greenNarrowDataFile);
        }

        /// <summary>
        /// Plots each residual series against its step voltages using the step text as labels, then
        /// writes slope and intercept with links to the plot files. It needs CalculateStats to have
        /// run first; otherwise the arrays are empty and the fit values are zero.
        /// </summary>
        public void PublishStats()
        {
            Stats.Plot(WideVoltageStepValues.ToArray(), GreenWideResidualData.ToArray(), outputFolder + "GreenWideResidual", "volts", "volts", WideVoltageStepTxtValues.ToArray(), false, false);
            Stats.Plot(WideVoltageStepValues.ToArray(), RedWideResidualData.ToArray(), outputFolder + "RedWideResidual", "volts", "volts", WideVoltageStepTxtValues.ToArray(), false, false);
            Stats.Plot(NarrowVoltageStepValues.ToArray(), GreenNarrowResidualData.ToArray(), outputFolder + "GreenNarrowResidual", "volts", "volts", NarrowVoltageStepTxtValues.ToArray(), false, false);
            Stats.Plot(NarrowVoltageStepValues.ToArray(), RedNarrowResidualData.ToArray(), outputFolder + "RedNarrowResidual", "volts", "volts", NarrowVoltageStepTxtValues.ToArray(), false, false);

            HTLS.ReportSectionHeader("Statistics and Data Plots");

            HTLS.WriteLine(String.Format("GreenWideSlope: {0:f4} V/V", GreenWideSlopeVal));
            HTLS.WriteLine(String.Format("GreenWideIntercept: {0:f4} V", GreenWideInterceptVal));
            HTLS.InsertLinkForPlotFiles("GreenWideResidual", "Residual.csv", "Residual.emf");
            HTLS.WriteLine(" ");

            HTLS.WriteLine(String.Format("RedWideSlope: {0:f4} V/V", RedWideSlopeVal));
            HTLS.WriteLine(String.Format("RedWideIntercept: {0:f4} V", RedWideInterceptVal));
            HTLS.InsertLinkForPlotFiles("RedWideResidual", "Residual.csv", "Residual.emf");
            HTLS.WriteLine(" ");

            HTLS.WriteLine(String.Format("GreenNarrowSlope: {0:f4} V/V", GreenNarrowSlopeVal));
            HTLS.WriteLine(String.Format("GreenNarrowIntercept: {0:f4} V", GreenNarrowInterceptVal));
            HTLS.InsertLinkForPlotFiles("GreenNarrowResidual", "Residual.csv", "Residual.emf");
            HTLS.WriteLine(" ");

            HTLS.WriteLine(String.Format("RedNarrowSlope: {0:f4} V/V", RedNarrowSlopeVal));
            HTLS.WriteLine(String.Format("RedNarrowIntercept: {0:f4} V", RedNarrowInterceptVal));
            HTLS.InsertLinkForPlotFiles("RedNarrowResidual", "Residual.csv", "Residual.emf");
        }

        /// <summary>
        /// For each of the four data sets it computes the mean and standard deviation at each step
        /// and plots the raw samples. It then fits the means against the commanded voltages and
        /// stores the residuals. Only the green loops add to the shared step lists.
        /// </summary>
        public void CalculateStats()
        {
            List<double> linearVals;
            List<double> measuredVals;
            // Its reciprocal, 312500, is passed as the second argument of every PlotData call
            // below.
            double dacResolution = 3.2e-6;

            // Wide Range Test:
            HTLS.ReportSectionHeader("Wide Range Test");

            // Green
            HTLS.ReportSubSectionHeader("Green");
            // Records each step's text and parsed value once, here for the wide sweep, in the same
            // order as the green keys.
            foreach (string voltageStep in GreenWideData.Keys)
            {
                WideVoltageStepTxtValues.Add(voltageStep);
                WideVoltageStepValues.Add(double.Parse(voltageStep));

                GreenWideMeanData.Add(voltageStep, Stats.Mean(GreenWideData[voltageStep]));
                GreenWideNoiseData.Add(voltageStep, Stats.StdDev(GreenWideData[voltageStep]));

                string title = String.Format("Test{0}", voltageStep);
                title = String.Format("GreenWideRange_{0}", title);
                HTLS.Write(title + ": ");
                HTLS.PlotData(GreenWideData[voltageStep].ToArray(), 1 / dacResolution,0, "", title, "volts");
            }
            //Residual
            linearVals = new List<double>();
            measuredVals = new List<double>();
            // The x values are the commanded voltages parsed from the keys and the y values are
            // the measured means, so an ideal supply gives slope 1 and intercept 0.
            foreach (string voltageStepTxt in GreenWideMeanData.Keys)
            {
                linearVals.Add(double.Parse(voltageStepTxt));
                measuredVals.Add(GreenWideMeanData[voltageStepTxt]);
            }
            // The slope is returned and the intercept comes back through the ref argument into the
            // field.
            GreenWideSlopeVal = Stats.SlopeAndIntercept(linearVals.ToArray(), measuredVals.ToArray(), ref GreenWideInterceptVal);

            GreenWideResidualData.AddRange(Stats.Residual(linearVals.ToArray(), measuredVals.ToArray()));
            // Red
            HTLS.ReportSubSectionHeader("Red");
            // The red loop repeats the green work but does not touch the step lists, which are
            // already filled from the green keys.
            foreach (string voltageStepTxt in RedWideData.Keys)
            {
                RedWideMeanData.Add(voltageStepTxt, Stats.Mean(RedWideData[voltageStepTxt]));
                RedWideNoiseData.Add(voltageStepTxt, Stats.StdDev(RedWideData[voltageStepTxt]));

                string title = String.Format("Test{0}", voltageStepTxt);
                title = String.Format("RedWideRange_{0}", title);
                HTLS.Write(title + ": ");
                HTLS.PlotData(RedWideData[voltageStepTxt].ToArray(), 1 / dacResolution,0, "", title, "volts");
            }

            //Residual
            linearVals = new List<double>();
            measuredVals = new List<double>();
            foreach (string voltageStepTxt in RedWideMeanData.Keys)
            {
                linearVals.Add(double.Parse(voltageStepTxt));
                measuredVals.Add(RedWideMeanData[voltageStepTxt]);
            }
            RedWideSlopeVal = Stats.SlopeAndIntercept(linearVals.ToArray(), measuredVals.ToArray(), ref RedWideInterceptVal);
            RedWideResidualData.AddRange(Stats.Residual(linearVals.ToArray(), measuredVals.ToArray()));

            // Narrow Range Test:
            HTLS.ReportSectionHeader("Narrow Range Test");
            // Green
            HTLS.ReportSubSectionHeader("Green");
            // The narrow sweep uses the same scheme; this loop fills the narrow step lists from
            // the green narrow keys.
            foreach (string voltageStepTxt in GreenNarrowData.Keys)
            {
                NarrowVoltageStepTxtValues.Add(voltageStepTxt);
                NarrowVoltageStepValues.Add(double.Parse(voltageStepTxt));

                GreenNarrowMeanData.Add(voltageStepTxt, Stats.Mean(GreenNarrowData[voltageStepTxt]));
                GreenNarrowNoiseData.Add(voltageStepTxt, Stats.StdDev(GreenNarrowData[voltageStepTxt]));

                string title = String.Format("Test{0}", voltageStepTxt);
                title = String.Format("GreenNarrowRange_{0}", title);
                HTLS.Write(title + ": ");
                HTLS.PlotData(GreenNarrowData[voltageStepTxt].ToArray(), 1 / dacResolution, 0, "", title, "volts");
            }

            //Residual
            linearVals = new List<double>();
            measuredVals = new List<double>();
            foreach (string voltageStepTxt in GreenNarrowMeanData.Keys)
            {
                linearVals.Add(double.Parse(voltageStepTxt));
                measuredVals.Add(GreenNarrowMeanData[voltageStepTxt]);
            }
            // Same fit as the wide sweep, over the 11 narrow steps.
            GreenNarrowSlopeVal = Stats.SlopeAndIntercept(linearVals.ToArray(), measuredVals.ToArray(),ref GreenNarrowInterceptVal);
            GreenNarrowResidualData.AddRange(Stats.Residual(linearVals.ToArray(), measuredVals.ToArray()));
            // Red
            HTLS.ReportSubSectionHeader("Red");
            foreach (string voltageStepTxt in RedNarrowData.Keys)
            {
                RedNarrowMeanData.Add(voltageStepTxt, Stats.Mean(RedNarrowData[voltageStepTxt]));
                RedNarrowNoiseData.Add(voltageStepTxt, Stats.StdDev(RedNarrowData[voltageStepTxt]));

                string title = String.Format("Test{0}", voltageStepTxt);
                title = String.Format("RedNarrowRange_{0}", title);
                HTLS.Write(title + ": ");
                HTLS.PlotData(RedNarrowData[voltageStepTxt].ToArray(), 1 / dacResolution, 0, "", title, "volts");
            }
            //Residual
            linearVals = new List<double>();
            measuredVals = new List<double>();
            foreach (string voltageStepTxt in RedNarrowMeanData.Keys)
            {
                linearVals.Add(double.Parse(voltageStepTxt));
                measuredVals.Add(RedNarrowMeanData[voltageStepTxt]);
            }
            // Last fit; after this every field read by PublishStats and AnalyseStats is filled.
            RedNarrowSlopeVal = Stats.SlopeAndIntercept(linearVals.ToArray(), measuredVals.ToArray(), ref RedNarrowInterceptVal);
            RedNarrowResidualData.AddRange(Stats.Residual(linearVals.ToArray(), measuredVals.ToArray()));

        }

        /// <summary>
        /// Checks means, then noise, then residuals for green and red in both sweeps. Each check
        /// writes its own report and summary lines, with the wide or narrow residual tolerance
        /// chosen to match.
        /// </summary>
        public void AnalyseStats()
        {
            HTLS.ReportSectionHeader("Analysis");
            HTLS.ReportSubSectionHeader("Mean");
            ValidateMeanData(GreenWideMeanData, voltageMeanTolerance, "GreenWideMean");
            ValidateMeanData(RedWideMeanData, voltageMeanTolerance, "RedWideMean");
            ValidateMeanData(GreenNarrowMeanData, voltageMeanTolerance, "GreenNarrowMean");
            ValidateMeanData(RedNarrowMeanData, voltageMeanTolerance, "RedNarrowMean");

            HTLS.ReportSubSectionHeader("Noise");
            ValidateNoiseData(GreenWideNoiseData, voltageNoiseTolerance, "GreenWideNoise");
            ValidateNoiseData(RedWideNoiseData, voltageNoiseTolerance, "RedWideNoise");
            ValidateNoiseData(GreenNarrowNoiseData, voltageNoiseTolerance, "GreenNarrowNoise");
            ValidateNoiseData(RedNarrowNoiseData, voltageNoiseTolerance, "RedNarrowNoise");

            HTLS.ReportSubSectionHeader("Residual");
            ValidateResidualData(GreenWideResidualData, WideVoltageStepValues, voltageResidualWideTolerance, "GreenWideResidual");
            ValidateResidualData(RedWideResidualData, WideVoltageStepValues, voltageResidualWideTolerance, "RedWideResidual");
            ValidateResidualData(GreenNarrowResidualData, NarrowVoltageStepValues, voltageResidualNarrowTolerance, "GreenNarrowResidual");
            ValidateResidualData(RedNarrowResidualData, NarrowVoltageStepValues, voltageResidualNarrowTolerance, "RedNarrowResidual");
        }

        /// <summary>
        /// Compares each step's mean with its commanded voltage through Stats.InRelativeRange and
        /// logs a line for each failing step. It tracks the largest relative deviation, e.g. a mean
        /// of 404 V at the 400 V step gives 0.01, reported as 1.00 % against the 4.00 % limit.
        /// </summary>
        public void ValidateMeanData(Dictionary<string, double> data, double tolerance, string dataName)
        {
            bool dataValid = true;
            double theoryVolts;
            double maxDeviation = 0;
            foreach (string i in data.Keys)
            {
                // The commanded voltage comes from the key; the sweeps never include 0 V, so the
                // relative division below is defined.
                theoryVolts = double.Parse(i);
                bool localResult = Stats.InRelativeRange(data[i], theoryVolts, tolerance);
                maxDeviation = Math.Max(maxDeviation, Math.Abs((data[i] - theoryVolts) / theoryVolts));
                if (!localResult)
                {
                    dataValid = false;
                    // The band shown is the absolute allowance, commanded voltage times tolerance,
                    // e.g. 16 V at 400 V.
                    string result = String.Format("{0}{1}: {2:f2} V [{1:f2} +/- {3:f2} V] [Fail]", dataName, i, data[i], theoryVolts * tolerance);
                    HTLS.WriteReportResult(result);
                }
            }
            // The same line goes to both the report and the summary block opened in Run.
            HTLS.WriteReportResult(String.Format("{0}: {1:f2} % [< {2:f2} %] [{3}]", dataName, maxDeviation * 100, tolerance * 100, dataValid ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(String.Format("{0}: {1:f2} % [< {2:f2} %] [{3}]", dataName, maxDeviation * 100, tolerance * 100, dataValid ? "Pass" : "Fail"));
        }

        /// <summary>
        /// Each step's standard deviation is compared with commanded voltage times tolerance. Only
        /// an upper limit applies, because a standard deviation is never negative. Example: 0.2 V
        /// at 400 V gives 0.05 % against a 0.4 V limit.
        /// </summary>
        public void ValidateNoiseData(Dictionary<string, double> data, double tolerance, string dataName)
        {
            bool dataValid = true;
            double theoryVolts;
            double maxDeviation = 0;
            foreach (string i in data.Keys)
            {
                theoryVolts = double.Parse(i);
                //Noise
                maxDeviation = Math.Max(maxDeviation, Math.Abs((data[i]) / (theoryVolts)));
                // A value exactly at the limit passes, because the test is strictly greater than.
                if (data[i] > (theoryVolts * tolerance))
                {
                    dataValid = false;
                    string result = String.Format("{0}{1}: {2:f2} V [< {3:f2} V] [Fail]", dataName, theoryVolts, data[i], theoryVolts * tolerance);
                    HTLS.WriteReportResult(result);
                }
            }
            HTLS.WriteReportResult(String.Format("{0}: {1:f2} % [< {2:f2} %] [{3}]", dataName, maxDeviation * 100, tolerance * 100, dataValid ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(String.Format("{0}: {1:f2} % [< {2:f2} %] [{3}]", dataName, maxDeviation * 100, tolerance * 100, dataValid ? "Pass" : "Fail"));
        }

        /// <summary>
        /// Pairs residual i with commanded voltage i by index, so cmdValues must be at least as
        /// long as data and in the same step order. Residuals may be negative, so their magnitude
        /// is compared with commanded voltage times tolerance.
        /// </summary>
        public void ValidateResidualData(List<double> data, List<double> cmdValues, double tolerance, string dataName)
        {
            bool dataValid = true;
            double theoryVolts;
            double maxDeviation = 0;
            for (int i = 0; i < data.Count; i++)
            {
                theoryVolts = cmdValues[i];
                // The largest relative residual is the figure reported, e.g. 0.3 V at 400 V is
                // 0.075 % against 0.1 % for the narrow sweep.
                maxDeviation = Math.Max(maxDeviation, Math.Abs((data[i]) / (theoryVolts)));
                if (Math.Abs(data[i]) > (theoryVolts * tolerance))
                {
                    dataValid = false;
                    string result = String.Format("{0}{1}: {2:f2} V [< {3:f2} V] [Fail]", dataName, theoryVolts, data[i], theoryVolts * tolerance);
                    HTLS.WriteReportResult(result);
                }
            }
            HTLS.WriteReportResult(String.Format("{0}: {1:f2} % [< {2:f2} %] [{3}]", dataName, maxDeviation * 100, tolerance * 100, dataValid ? "Pass" : "Fail"));
            HTLS.WriteSummaryResult(String.Format("{0}: {1:f2} % [< {2:f2} %] [{3}]", dataName, maxDeviation * 100, tolerance * 100, dataValid ? "Pass" : "Fail"));
        }

        /// <summary>
        /// Writes one CSV per channel and sweep. Each step's key is the label and a DataContainer
        /// holds that step's raw samples, with labels and containers kept in the same order. Fresh
        /// lists are made before each file so data from one set does not run into the next.
        /// </summary>
        public void WriteDataToDisk()
        {
            List<HWTestLibSupport.DataContainer> Data = new List<HWTestLibSupport.DataContainer>();
            List<string> labelNames = new List<string>();

            foreach (string i in GreenWideData.Keys)
            {
                labelNames.Add(i);
                HWTestLibSupport.DataContainer dataContainer = new HWTestLibSupport.DataContainer();
                dataContainer.StoreThis(GreenWideData[i]);
                Data.Add(dataContainer);
            }
            HTLS.DumpTraceData(GreenWideDataFile, labelNames.ToArray(), Data.ToArray());

            Data = new List<HWTestLibSupport.DataContainer>();
            labelNames = new List<string>();

            foreach (string i in RedWideData.Keys)
            {
                labelNames.Add(i);
                HWTestLibSupport.DataContainer dataContainer = new HWTestLibSupport.DataContainer();
                dataContainer.StoreThis(RedWideData[i]);
                Data.Add(dataContainer);
            }
            HTLS.DumpTraceData(RedWideDataFile, labelNames.ToArray(), Data.ToArray());

            Data = new List<HWTestLibSupport.DataContainer>();
            labelNames = new List<string>();

            foreach (string i in GreenNarrowData.Keys)
            {
                labelNames.Add(i);
                HWTestLibSupport.DataContainer dataContainer = new HWTestLibSupport.DataContainer();
                dataContainer.StoreThis(GreenNarrowData[i]);
                Data.Add(dataContainer);
            }
            HTLS.DumpTraceData(GreenNarrowDataFile, labelNames.ToArray(), Data.ToArray());

            Data = new List<HWTestLibSupport.DataContainer>();
            labelNames = new List<string>();

            foreach (string i in RedNarrowData.Keys)
            {
                labelNames.Add(i);
                HWTestLibSupport.DataContainer dataContainer = new HWTestLibSupport.DataContainer();
                dataContainer.StoreThis(RedNarrowData[i]);
                Data.Add(dataContainer);
            }
            HTLS.DumpTraceData(RedNarrowDataFile, labelNames.ToArray(), Data.ToArray());
        }


        /// <summary>
        /// Does nothing; all state is set by field initialisers, Setup and Run.
        /// </summary>
        public PMTBoard_C1_HVPowerSupplyNoise()
        {
        }
    }
}
