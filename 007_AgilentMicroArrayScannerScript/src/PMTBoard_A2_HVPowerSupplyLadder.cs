/*
 * Steps the green and red PMT voltages from 250 V to 500 V in 25 V steps and checks that each
 * feedback monitor reading follows the set voltage within 1.5%. AcquireData captures both feedback
 * channels at every step into dictionaries keyed by the voltage as text. WriteDataToDisk dumps
 * those raw samples to two CSV files. ProcessData averages each step, compares the mean with the
 * set voltage and tracks the largest relative error per colour, and WriteSummaryResults prints
 * those maxima. Run calls them in this order because each stage reads fields an earlier one
 * filled. All dictionaries are filled with Add, so one instance can run the sweep only once.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using PMTMon = Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.PMTBoardMonitor.PMTBoard;


namespace Agilent.MicroArrayScanner.Script
{
    public class PMTBoard_A2_HVPowerSupplyLadder
    {
        ScannerLexicon Lex = ScannerLexicon.Instance;
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;
        DSPTraceClass DSPTrace;
        DAQClass DAQ;
        GreenChannelClass GC;
        RedChannelClass RC;
        HWTestLibSupport HTLS;

        //test param
        double voltageIncrement;
        double voltageMin;
        double voltageMax;
        double voltageTolerance;

        double RedOutOfRangeVoltage;
        double GreenOutOfRangeVoltage;
        /// <summary>
        /// The largest relative error |(set − mean) / set| over the sweep; it starts at 0 and is
        /// raised in PresentStats.
        /// </summary>
        double GreenMaxError;
        double RedMaxError;

        string outputFolder = "";
        int numMonitorPoints = 65536;
        /// <summary>
        /// Both flags start true and are only set false by PresentStats when a step fails.
        /// </summary>
        bool RedTestPassed = true;
        bool GreenTestPassed = true;
        string RedDataFile;
        string GreenDataFile;

        /// <summary>
        /// Raw feedback samples per step, keyed by laserVoltage.ToString(), such as "275";
        /// PresentStats parses the key back into the set voltage.
        /// </summary>
        Dictionary<string, List<double>> GreenLaserData = new Dictionary<string, List<double>>();
        Dictionary<string, List<double>> RedLaserData = new Dictionary<string, List<double>>();
        /// <summary>
        /// Mean feedback per step, using the same keys as the raw dictionaries; filled by
        /// CalcMeans.
        /// </summary>
        Dictionary<string, double> GreenLaserMeanData = new Dictionary<string, double>();
        Dictionary<string, double> RedLaserMeanData = new Dictionary<string, double>();

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {

            this.Env = env;
            this.ScannerMgr = scannerMgr;
            this.Instr = ScannerMgr.Instrument;
            DSPTrace = Instr.DSPTrace;
            DAQ = Instr.DAQ;
            GC = Instr.GreenChannel;
            RC = Instr.RedChannel;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        private void SetTestParams()
        {
            numMonitorPoints = 65536;

            voltageMin = 250.0;
            voltageMax = 500.0;
            // The tolerance is relative, 1.5%: at 400 V the allowed band is 400 × 0.015 = 6 V
            // either side.
            voltageTolerance = 0.015;
            voltageIncrement = 25.0;

            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteLine(String.Format("NumMonitorPoints: {0}",numMonitorPoints));

            HTLS.WriteLine(String.Format("Voltage Tolerance: {0:F2} %", voltageTolerance * 100.0));
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- PMT Board Test A2: HV Power Supply Ladder.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "PMTBoard", "HVLadder", "PMT Board HV Ladder");
            // The file names are appended directly to outputFolder exactly as SetupReport returned
            // it.
            RedDataFile = outputFolder + "RedHVLadder.csv";
            GreenDataFile = outputFolder + "GreenHVLadder.csv";

            HTLS.ReportSectionHeader("HV Ladder Test");
            SetTestParams();

            try
            {
                HTLS.OpenSummaryCommentBlock();
                AcquireData();

                WriteDataToDisk();
                ProcessData();
                WriteSummaryResults();

                HTLS.CloseSummaryCommentBlock();

                // Pass or Fail comes from HTLS.testPassed; RedTestPassed and GreenTestPassed only
                // feed the printed summary lines.
                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (Exception e)
            {
                Env.ScriptResult = "Fail";
                string cmdStatus = String.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(cmdStatus);
                HTLS.ExceptionOccurred = true;
                throw;
            }

            finally
            {
                HTLS.CloseReport();
            }
        }

        /// <summary>
        /// Reads the max errors and pass flags, so it must run after PresentStats; values print as
        /// percentages, so 0.0123 becomes 1.23 %.
        /// </summary>
        public void WriteSummaryResults()
        {
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Test Summary");
            
            HTLS.WriteReportResult(String.Format("GreenHVMaxError: {0:F2} % [{1:F2} %] [{2}]", GreenMaxError * 100.0, voltageTolerance * 100.0, (GreenTestPassed == true ? "Pass" : "Fail")));
            HTLS.WriteSummaryResult(String.Format("GreenHVMaxError: {0:F2} % [{1:F2} %] [{2}]", GreenMaxError * 100.0, voltageTolerance * 100.0, (GreenTestPassed == true ? "Pass" : "Fail")));

            HTLS.WriteReportResult(String.Format("RedHVMaxError: {0:F2} % [{1:F2} %] [{2}]", RedMaxError * 100.0, voltageTolerance * 100.0, (RedTestPassed == true ? "Pass" : "Fail")));
            HTLS.WriteSummaryResult(String.Format("RedHVMaxError: {0:F2} % [{1:F2} %] [{2}]", RedMaxError * 100.0, voltageTolerance * 100.0, (RedTestPassed == true ? "Pass" : "Fail")));
        }

        /// <summary>
        /// CalcMeans fills the mean dictionaries that PresentStats reads, so their order here
        /// matters.
        /// </summary>
        public void ProcessData()
        {
            PreloadData(RedDataFile, GreenDataFile);
            CalcMeans();
            PresentStats();
        }

        public void AcquireData()
        {
            List<int> byteCodes = new List<int>();
            byteCodes.Add((int)PMTMon.PMT_PMTFeedbackGreen);
            byteCodes.Add((int)PMTMon.PMT_PMTFeedbackRed);

            DAQ.CalibBufferParams.BufferSize = numMonitorPoints;
            DAQ.CalibBufferParams.DecimationRate = 0;
            DAQ.SetPMTSwitchPos(UtilLib.Lexicon.DataAcquisition.DAQ.PMTSwitchPositions.PMTSwitchOff);
            DAQ.SetInputSwitch(UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPMonitor);

            double laserVoltage = voltageMin;
            DAQ.SetPMTSwitchPos(UtilLib.Lexicon.DataAcquisition.DAQ.PMTSwitchPositions.PMTSwitchOff);
            // From 250 V in 25 V steps the loop runs 11 times (250, 275, ..., 500); adding 25.0 is
            // exact in double, so 500 is reached and included.
            while (laserVoltage <= voltageMax)
            {
                Env.Report.WriteLine(String.Format("Set voltage to {0:F2}", laserVoltage));

                try
                {
                    GC.SetPMTVoltage(laserVoltage);
                    RC.SetPMTVoltage(laserVoltage);
                }
                catch { }
                Env.Report.WriteLine(String.Format("    Green PMT voltage: {0:F2}", GC.PMTVoltage));
                Env.Report.WriteLine(String.Format("    Red PMT voltage: {0:F2}", RC.PMTVoltage));

                // Each step gets a new DAQMonitorData and a fresh capture, so samples from
                // different voltages never mix.
                DAQMonitorData DAQData = new DAQMonitorData();
                DAQ.AcquireCalibration(DAQData);

                DAQData.byteCodes = byteCodes;

                List<double> data = new List<double>();
                data.AddRange(DAQData.GetMonitorChannel((int)PMTMon.PMT_PMTFeedbackGreen));
                // AddRange copies the samples into a new list, so the stored data no longer
                // depends on this step's DAQData.
                GreenLaserData.Add(laserVoltage.ToString(), data);

                data = new List<double>();
                data.AddRange(DAQData.GetMonitorChannel((int)PMTMon.PMT_PMTFeedbackRed));
                RedLaserData.Add(laserVoltage.ToString(), data);

                laserVoltage += voltageIncrement;
            }

            //finally set pmt voltage to 100 
            GC.SetPMTVoltage(100);
            RC.SetPMTVoltage(100);
        }

        public void WriteDataToDisk()
        {
            List<HWTestLibSupport.DataContainer> dataList = new List<HWTestLibSupport.DataContainer>();
            List<string> labelsList = new List<string>();

            // Labels and containers are added in the same loop, so the i-th label names the i-th
            // column of samples; both follow the dictionary's key order.
            foreach (string key in GreenLaserData.Keys)
            {
                labelsList.Add(key);
                HWTestLibSupport.DataContainer data = new HWTestLibSupport.DataContainer();
                data.StoreThis(GreenLaserData[key]);
                dataList.Add(data);
            }

            HTLS.DumpTraceData(GreenDataFile, labelsList.ToArray(), dataList.ToArray());


            dataList = new List<HWTestLibSupport.DataContainer>();
            labelsList = new List<string>();
            foreach (string key in RedLaserData.Keys)
            {
                labelsList.Add(key);
                HWTestLibSupport.DataContainer data = new HWTestLibSupport.DataContainer();
                data.StoreThis(RedLaserData[key]);
                dataList.Add(data);
            }

            HTLS.DumpTraceData(RedDataFile, labelsList.ToArray(), dataList.ToArray());
        }

        public void PreloadData(string redFileName, string greenFileName)
        {
        }

        public void CalcMeans()
        {
            // Means are added in the raw dictionaries' key order, so PresentStats lists the steps
            // in that same order.
            foreach (string key in GreenLaserData.Keys)
            {
                double mean = Stats.Mean(GreenLaserData[key]);
                GreenLaserMeanData.Add(key, mean);
            }

            foreach (string key in RedLaserData.Keys)
            {
                double mean = Stats.Mean(RedLaserData[key]);
                RedLaserMeanData.Add(key, mean);
            }
        }

        public void PresentStats()
        {
            double testValue = 0;

            HTLS.ReportSubSectionHeader("Green");
            foreach (string key in GreenLaserMeanData.Keys)
            {
                // The key is the set voltage as text from AcquireData; parsing it gives back the
                // number the mean is judged against.
                testValue = Double.Parse(key);
                bool passed = Stats.InRelativeRange(GreenLaserMeanData[key], testValue, voltageTolerance);
                // For example, a 300 V step with a 295.5 V mean gives |(300 − 295.5) / 300| =
                // 0.015; GreenMaxError keeps the largest such value across all steps.
                GreenMaxError = Math.Max(GreenMaxError, Math.Abs((Double.Parse(key) - GreenLaserMeanData[key]) / Double.Parse(key)));

                // {0} is used twice, as label and as nominal value, and {2} is the band in volts,
                // so at 300 V it prints 4.50.
                HTLS.WriteReportResult(String.Format("Test{0}: {1:F2} V [{0:F2} +/- {2:F2} V] [{3}]",
                    testValue, GreenLaserMeanData[key], testValue * voltageTolerance, passed == true ? "Pass" : "Fail"));

                if (passed == false)
                {
                    GreenOutOfRangeVoltage = GreenLaserMeanData[key];
                    GreenTestPassed = false;
                }
            }
            HTLS.InsertExplicitLink(Path.GetFileName(GreenDataFile), "GreenData.csv");

            HTLS.ReportSubSectionHeader("Red");
            foreach (string key in RedLaserMeanData.Keys)
            {
                testValue = Double.Parse(key);
                bool passed = Stats.InRelativeRange(RedLaserMeanData[key], Double.Parse(key), voltageTolerance);
                // Same calculation as for green; RedMaxError keeps the worst step of the red
                // sweep.
                RedMaxError = Math.Max(RedMaxError, Math.Abs((testValue - RedLaserMeanData[key]) / testValue));

                HTLS.WriteReportResult(String.Format("Test {0}: {1:F2} V [{0:F2} +/- {2:F2} V] [{3}]",
                    testValue, RedLaserMeanData[key], testValue * voltageTolerance, passed == true ? "Pass" : "Fail"));

                if (passed == false)
                {
                    RedOutOfRangeVoltage = RedLaserMeanData[key];
                    RedTestPassed = false;
                }
            }
            HTLS.InsertExplicitLink(Path.GetFileName(RedDataFile), "RedData.csv");
        }
    }
}
