/*
 * Measures ADC statistics for four PMT board signals (red and green, each in high and low form)
 * with both lasers in standby and each PMT at its last good voltage, then checks the results
 * against fixed limits. Run sets up the report and fills the test parameters and the static limits
 * table. AcquireData then configures the DAQ calibration buffer, parks the lasers, sets the
 * voltages and calls DoTest. DoTest gathers numCycles acquisitions into four CalibStats
 * accumulators; each one's Output writes a CSV, judges mean and noise, and writes report and
 * summary lines. Lasers that were not in standby are re-enabled at their target power afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser;
using RedLaser = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser;
using GreenLaser = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class PMTBoard_F1_DynamicRange
    {
        #region Reference Declarations
        private ScriptEnvironment Env;

        private ScannerMgrClass ScannerMgr;

        private Instrument Instr;
        private DAQClass DAQ;

        /// <summary>
        /// Static so the nested CalibStats can write report and summary lines through it without
        /// holding its own reference; each Setup call replaces it.
        /// </summary>
        private static HWTestLibSupport HTLS;
        #endregion

        #region Local variables

        private string outputFolder = "";
        private bool testPassed = true;
        /// <summary>
        /// Keyed by test name, each array holding six values in the order shown in SetTestLimits;
        /// CalibStats.Output looks up its TestName here, so SetTestLimits must run before DoTest or
        /// the lookup throws KeyNotFoundException.
        /// </summary>
        static private Dictionary<string, double[]> limits = new Dictionary<string, double[]>();
        static private Dictionary<string, string> TestLimitStrings = new Dictionary<string, string>();
        
        /// <summary>
        /// These acquisition settings are filled by SetTestParams at the start of each Run.
        /// </summary>
        private int numPoints;
        private int decimation;
        private int binning;
        private double nomimalPMTVoltRed;
        private double nomimalPMTVoltGrn;
        private int numCycles;

        /// <summary>
        /// One accumulator per signal, recreated by NewStats at the start of each DoTest, so values
        /// never carry over between tests.
        /// </summary>
        private CalibStats RH;
        private CalibStats RL;
        private CalibStats GH;
        private CalibStats GL;
        private double samplePeriod;

        /// <summary>
        /// Collects per-acquisition statistics for one signal in parallel lists with one entry per
        /// Add call, so index i across all lists refers to the same acquisition.
        /// </summary>
        private class CalibStats
        {
            #region Reference Declarations
            public string Name;
            public string TestName;
            public List<double> Mean;
            public List<double> StdDev;
            public List<double> BinnedStdDev;
            public List<double> Min;
            public List<double> Percentile1;
            public List<double> Median;
            public List<double> Percentile99;
            public List<double> Max;
            #endregion

            #region CalibStruct Constructor

            /// <summary>
            /// Name decides, through its High suffix, which limit pair the mean is checked against;
            /// TestName selects the limits entry. All lists start empty.
            /// </summary>
            public CalibStats(string name, string testName)
            {
                Name = name;
                Mean = new List<double>();
                StdDev = new List<double>();
                BinnedStdDev = new List<double>();
                Min = new List<double>();
                Percentile1 = new List<double>();
                Median = new List<double>();
                Percentile99 = new List<double>();
                Max = new List<double>();

                TestName = testName;
            }

            #endregion

            /// <summary>
            /// Appends each statistic from the channel data; the lists grow together, which Output
            /// relies on when it indexes all eight by the Mean count.
            /// </summary>
            public void Add(ChannelData CD)
            {
                Mean.Add(CD.Mean);
                StdDev.Add(CD.StdDev);
                BinnedStdDev.Add(CD.BinnedStdDev);
                Min.Add(CD.Min);
                Percentile1.Add(CD.Percentile1);
                Median.Add(CD.Median);
                Percentile99.Add(CD.Percentile99);
                Max.Add(CD.Max);
            }

            /// <summary>
            /// Writes the CSV first and then evaluates; StreamWriter overwrites an existing file.
            /// The testName and target parameters only pass through to SummaryOutput, while the
            /// limits come from the TestName set at construction.
            /// </summary>
            public bool Output(string filePath, string testName, string target)
            {
                double meanVal = 0;
                double noiseVal = 0;
                double binnedNoiseVal = 0;

                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(filePath))
                {
                    sw.WriteLine(String.Format("Mean,SD,BinnedSD,Min,Percentile1,Median,Percentile99,Max"));

                    // One CSV row per acquisition, with two decimals per value; with numCycles at
                    // 1 the file has a header and a single row.
                    for (int i = 0; i < Mean.Count; i++)
                    {
                        sw.WriteLine(String.Format("{0:0.00},{1:0.00},{2:0.00},{3:0.00},{4:0.00},{5:0.00},{6:0.00},{7:0.00}",
                                                    Mean[i], StdDev[i], BinnedStdDev[i],
                                                    Min[i], Percentile1[i], Median[i], Percentile99[i], Max[i]));

                    }
                }

                bool meanOk, noiseOk, binnedNoiseOk;

                // Indexes 0 and 2 serve as centre and tolerance for High signals and 1 and 3 for
                // the others; 4 and 5 are the noise and binned-noise ceilings.
                double[] testLimits = limits[TestName];

                meanVal = Stats.Mean(Mean);

                HTLS.ReportSubSectionHeader(Name);

                // With the NominalPMT row { 900, 900, 200, 200, 10, 3 }, a High signal is reported
                // against 900 +/- 200 FU, and a Low one is too, since indexes 1 and 3 hold the
                // same numbers.
                if (Name.EndsWith("High"))
                {
                    meanOk = Stats.InRange(meanVal, testLimits[0], testLimits[2]);
                    HTLS.WriteReportResult(String.Format("Mean: {0:0.00} FU [{1} +/- {2} FU] [{3}]"
                               , Stats.Mean(Mean), testLimits[0], testLimits[2], (meanOk) ? "Pass" : "Fail"));
                }
                else
                {
                    meanOk = Stats.InRange(meanVal, testLimits[1], testLimits[3]);
                    HTLS.WriteReportResult(String.Format("Mean: {0:0.00} FU [{1} +/- {2} FU] [{3}]"
                               , Stats.Mean(Mean), testLimits[1], testLimits[3], (meanOk) ? "Pass" : "Fail"));
                }

                // Noise uses the largest standard deviation across all acquisitions, and the check
                // is strict: exactly 10 fails against a limit of 10.
                noiseVal = Stats.Max(StdDev);
                
                noiseOk = noiseVal < testLimits[4];
                HTLS.WriteReportResult(String.Format("Noise: {0:0.00} FU [< {1} FU] [{2}]"
                                        , Stats.Max(StdDev), testLimits[4], ((noiseOk) ? "Pass" : "Fail")));

                // The same strict rule applies to the binned deviation: 2.99 passes and 3.00 fails
                // against the limit of 3.
                binnedNoiseVal = Stats.Max(BinnedStdDev);

                binnedNoiseOk = binnedNoiseVal < testLimits[5];
                HTLS.WriteReportResult(String.Format("Binned Noise: {0:0.00} FU [<{1} FU] [{2}]"
                                        , Stats.Max(BinnedStdDev), testLimits[5], ((binnedNoiseOk) ? "Pass" : "Fail")));

                // output mean and noise to summary file
                SummaryOutput(testName, target, meanVal, noiseVal, binnedNoiseVal, meanOk, noiseOk, binnedNoiseOk);

                // return OK value
                return meanOk && noiseOk && binnedNoiseOk;
            }

            /// <summary>
            /// Writes summary lines only for the two named tests; for NominalPMT that means the two
            /// noise lines, so the mean verdict reaches the report but not the summary, and any
            /// other test name writes nothing.
            /// </summary>
            private void SummaryOutput(string testName, string target, 
                double mean, double noise, double binnedNoise,
                bool meanPass, bool noisePass, bool binnedNoisePass)
            {
                double[] testLimits;

                if (testName.CompareTo("Offset") == 0)
                {
                    // For Offset, the centre and tolerance pair is picked as in Output: indexes 0
                    // and 2 for RH and GH, and 1 and 3 for RL and GL.
                    testLimits = limits["Offset"];

                    if (target.CompareTo("RH") == 0)
                    {                       
                        HTLS.WriteSummaryResult(String.Format("Offset_RHMean: {0:F2} FU [{1} +/- {2} FU] [{3}]", mean, testLimits[0], testLimits[2], (meanPass) ? "Pass" : "Fail"));
                    }
                    else if (target.CompareTo("RL") == 0)
                    {
                        HTLS.WriteSummaryResult(String.Format("Offset_RLMean: {0:F2} FU [{1} +/- {2} FU] [{3}]", mean, testLimits[1], testLimits[3], (meanPass) ? "Pass" : "Fail"));
                    }
                    else if (target.CompareTo("GH") == 0)
                    {
                        HTLS.WriteSummaryResult(String.Format("Offset_GHMean: {0:F2} FU [{1} +/- {2} FU] [{3}]", mean, testLimits[0], testLimits[2], (meanPass) ? "Pass" : "Fail"));
                    }
                    else if (target.CompareTo("GL") == 0)
                    {
                        HTLS.WriteSummaryResult(String.Format("Offset_GLMean: {0:F2} FU [{1} +/- {2} FU] [{3}]", mean, testLimits[1], testLimits[3], (meanPass) ? "Pass" : "Fail"));
                    }
                }
                else if (testName.CompareTo("NominalPMT") == 0)
                {
                    testLimits = limits["NominalPMT"];

                    // targ ends up equal to target for the four known codes and stays empty for
                    // any other value.
                    string targ = "";
                    if (target.CompareTo("RH") == 0)
                    {
                        targ = "RH";
                    }
                    else if (target.CompareTo("RL") == 0)
                    {
                        targ = "RL";
                    }
                    else if (target.CompareTo("GH") == 0)
                    {
                        targ = "GH";
                    }
                    else if (target.CompareTo("GL") == 0)
                    {
                        targ = "GL";
                    }

                    HTLS.WriteSummaryResult(String.Format("NominalPMT_{0}Noise: {1:F2} FU [< {2} FU] [{3}]", targ, noise, testLimits[4], (noisePass) ? "Pass" : "Fail"));
                    HTLS.WriteSummaryResult(String.Format("NominalPMT_{0}BinnedNoise: {1:F2} FU [< {2} FU] [{3}]", targ, binnedNoise, testLimits[5], (binnedNoisePass) ? "Pass" : "Fail"));
                }
            }
        }
        #endregion

        #region Script entry points

        /// <summary>
        /// Replaces the static HTLS that CalibStats instances also use, so Setup must precede Run.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;

            Instr = ScannerMgr.Instrument;
            DAQ = Instr.DAQ;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        /// <summary>
        /// The nominal voltages are read from each channel's LastGoodVoltage when Run starts;
        /// decimation and binning are exponents, so 0 and 6 appear in the report as 1 and 64.
        /// </summary>
        private void SetTestParams()
        {
            // initialize params
            numPoints = 65536;
            decimation = 0;
            binning = 6;
            nomimalPMTVoltRed = Instr.RedChannel.LastGoodVoltage;
            nomimalPMTVoltGrn = Instr.GreenChannel.LastGoodVoltage;
            // Every branch sets one cycle, so the test level does not change how many acquisitions
            // are taken.
            switch (Env.TestLevel)
            {
                case 1: /* short */
                    numCycles = 1;
                    break;

                case 2: /* medium */
                default:
                    numCycles = 1;
                    break;

                case 3: /* long */
                    numCycles = 1;
                    break;
            }

            // document test conditions
            HTLS.ReportSectionHeader("Test Params");
            HTLS.WriteReportResult(String.Format("NumPoints: {0}", numPoints));
            HTLS.WriteReportResult(String.Format("Decimation: {0}", (1 << decimation)));
            HTLS.WriteReportResult(String.Format("Binning: {0}", (1 << binning)));
            HTLS.WriteReportResult(String.Format("TestCycles: {0}", numCycles));
        }

        /// <summary>
        /// Only the NominalPMT row is defined, and NominalPMT is the only test name AcquireData
        /// runs.
        /// </summary>
        private void SetTestLimits()
        {
                                //     RH,   RL,  GH,   GL,  NOISE, BINNED
            limits["NominalPMT"] =    new double[] { 900, 900, 200, 200,   10,  3 };
        }

        public void Run()
        {
            #region Housekeeping

            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- PMT Board Test F1: Dynamic Range.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "PMTBoard", "Noise", "PMT Board Dynamic Range");
            SetTestParams();
            SetTestLimits();

            // With decimation 0 this is 1 / 45.0E6, roughly 2.22e-8.
            samplePeriod = (1 << decimation) / 45.0E6;
            
            // Reset on each Run because AcquireData accumulates into it with &=.
            testPassed = true;
            #endregion

            try 
            {
                HTLS.OpenSummaryCommentBlock();

                #region Main test algorithm                
                AcquireData();
                #endregion

                HTLS.CloseSummaryCommentBlock();

                // The script verdict is taken from HTLS.testPassed.
                Env.ScriptResult = (HTLS.testPassed) ? "Pass" : "Fail";
            }
            catch (Exception e)
            {
                Env.ScriptResult = "Fail";
                string errMsg = string.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(errMsg);
                HTLS.ExceptionOccurred = true;
                // Rethrows after marking the exception, so the caller sees it while the finally
                // block still closes the report.
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }
        #endregion

        #region Script functions

        /// <summary>
        /// Configures the calibration buffer before any acquisition (decimation exponent 0, 65536
        /// points), which SetCalibrationBufferParams then applies.
        /// </summary>
        private void AcquireData()
        {
            DAQ.CalibBufferParams.DecimationRate = decimation;
            DAQ.CalibBufferParams.BufferSize = numPoints;
            DAQ.SetCalibrationBufferParams();
            string testName = "NominalPMT";

            DAQ.SetPMTSwitchPos(PMTSwitchPositions.PMTSwitchOff);

            // Modes are captured before any change so the restore at the end knows which lasers
            // were active; a laser already in standby is left alone at both ends.
            RedLaser.Modes redMode = Instr.RedLaser.Mode;
            GreenLaser.Modes greenMode = Instr.GreenLaser.Mode;

            // set lasers to standby (if needed)
            if (redMode != RedLaser.Modes.ModeStandby)
            {
                Instr.RedLaser.Standby();
            }

            if (greenMode != GreenLaser.Modes.ModeStandby)
            {
                Instr.GreenLaser.Standby();
            }

            // set the PMT voltage to the nominal starting values

            Instr.GreenChannel.SetPMTVoltage(nomimalPMTVoltGrn);
            // The voltages are set only after both lasers are in standby, so the acquisition runs
            // at these voltages with no laser active.
            Instr.RedChannel.SetPMTVoltage(nomimalPMTVoltRed);

            // Folds DoTest's result in with &=, so a single failing signal keeps testPassed false.
            testPassed &= DoTest(testName);

            // reset lasers and power up state to match earlier state

            if (redMode != RedLaser.Modes.ModeStandby)
            {
                // Enable is followed by SetPower with the laser's TargetPower, so power is
                // restored as well as mode.
                Instr.RedLaser.Enable();
                Instr.RedLaser.SetPower(Instr.RedLaser.TargetPower);
            }

            if (greenMode != GreenLaser.Modes.ModeStandby)
            {
                Instr.GreenLaser.Enable();
                Instr.GreenLaser.SetPower(Instr.GreenLaser.TargetPower);
            }
        }

        /// <summary>
        /// Each signal's Output runs even after an earlier failure, because &amp;= on a bool
        /// evaluates its right side every time, so all four CSV files and report blocks are
        /// written.
        /// </summary>
        private bool DoTest(string testName)
        {
            bool ok = true;
            
            double[] testLimits = limits[testName];

            Env.Report.WriteLine("Running " + testName + "...");
            HTLS.ReportSectionHeader(testName);

            if (testName.CompareTo("NominalPMT") == 0)
            {
                string str = string.Format("At PMT voltages set to: Red = {0:F2} volt, Green = {1:F2} volt.", nomimalPMTVoltRed, nomimalPMTVoltGrn);
                Env.Report.WriteLine(str); 
                HTLS.WriteReportResult(str);
            }

            // Fresh accumulators are made before the loop so each cycle's Add goes into new lists.
            NewStats(testName);
            // One DAQADCData object is reused for every cycle, so the plots below draw on whatever
            // the final AcquireCalibration left in it.
            DAQADCData adcData = new DAQADCData();

            for (int i = 0; i < numCycles; i++)
            {
                DAQ.AcquireCalibration(adcData);
                                
                RH.Add(adcData.RedHigh);
                RL.Add(adcData.RedLow);
                GH.Add(adcData.GreenHigh);
                GL.Add(adcData.GreenLow);               
            }

            // The output path joins outputFolder and the file name with a backslash, e.g.
            // RH_NominalPMT_Stats.csv.
            ok &= RH.Output(outputFolder + "\\RH_" + testName + "_Stats.csv", testName, "RH");

            HTLS.Write("Noise: ");
            HTLS.PlotChannel(adcData.RedHigh.Data, decimation, testName, "RH");

            HTLS.Write("Binned Noise: ");
            // The binned plot converts the raw list to an array and bins it by 1 << binning, i.e.
            // 64, passing binning where the raw plot passes decimation.
            HTLS.PlotChannel(Stats.Bin(Stats.ConvertListToArray(adcData.RedHigh.Data), 1 << binning), binning, testName, "RHBinned");

            ok &= RL.Output(outputFolder + "\\RL_" + testName + "_Stats.csv", testName, "RL");

            HTLS.Write("Noise: ");
            HTLS.PlotChannel(adcData.RedLow.Data, decimation, testName, "RL");

            HTLS.Write("Binned Noise: ");
            HTLS.PlotChannel(Stats.Bin(Stats.ConvertListToArray(adcData.RedLow.Data), 1 << binning), binning, testName, "RLBinned");

            ok &= GH.Output(outputFolder + "\\GH_" + testName + "_Stats.csv", testName, "GH");

            HTLS.Write("Noise: ");
            HTLS.PlotChannel(adcData.GreenHigh.Data, decimation, testName, "GH");

            HTLS.Write("Binned Noise: ");
            HTLS.PlotChannel(Stats.Bin(Stats.ConvertListToArray(adcData.GreenHigh.Data), 1 << binning), binning, testName, "GHBinned");

            ok &= GL.Output(outputFolder + "\\GL_" + testName + "_Stats.csv", testName, "GL");

            HTLS.Write("Noise: ");
            HTLS.PlotChannel(adcData.GreenLow.Data, decimation, testName, "GL");

            HTLS.Write("Binned Noise: ");
            HTLS.PlotChannel(Stats.Bin(Stats.ConvertListToArray(adcData.GreenLow.Data), 1 << binning), binning, testName, "GLBinned");
            
            return ok;
        }

        /// <summary>
        /// Names ending in High select the High limit pair in Output; the names also serve as the
        /// report subsection titles.
        /// </summary>
        private void NewStats(string testName)
        {
            RH = new CalibStats("RedHigh", testName);
            RL = new CalibStats("RedLow", testName);
            GH = new CalibStats("GreenHigh", testName);
            GL = new CalibStats("GreenLow", testName);
        }
        #endregion
    }
}
