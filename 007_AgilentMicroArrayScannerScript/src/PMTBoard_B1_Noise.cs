/*
 * Runs a noise test on the four DAQ calibration channels (red and green, high and low) in four
 * stages: Offset, Reference, ZeroPMT and NominalPMT. Setup must be called before Run, because it
 * assigns the instrument handles and the static HTLS report helper. Run loads the parameters and
 * the static limits table, then AcquireData sets the DAQ input switch for each stage and calls
 * DoTest. DoTest resets four CalibStats collectors, fills them with numCycles acquisitions, and
 * has each collector write a CSV and check its figures against that stage's row of limits. The
 * script result is taken from HTLS.testPassed; the local testPassed is not used for it.
 */
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DAQLexicon = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using LaserLexicon = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser;


namespace Agilent.MicroArrayScanner.Script
{
    /// <summary>
    /// One instance drives one run. The fields below are filled by Setup, SetTestParams and
    /// NewStats, and are read throughout DoTest.
    /// </summary>
    public class PMTBoard_B1_Noise
    {
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;
        DAQClass DAQ;
        /// <summary>
        /// Static so the nested CalibStats, which holds no reference to the outer instance, can
        /// write to the report. Every call to Setup replaces it.
        /// </summary>
        static HWTestLibSupport HTLS;

        /// <summary>
        /// Set by SetTestParams. Decimation and binning are exponents: the report shows them as 1
        /// &lt;&lt; value.
        /// </summary>
        int numPoints;
        int decimation;
        int binning;
        double nomimalPMTVoltRed;
        double nomimalPMTVoltGrn;
        int numCycles;

        /// <summary>
        /// The four collectors are replaced by NewStats at the start of every stage. DoTest then
        /// fills them one acquisition at a time.
        /// </summary>
        CalibStats RH; 
        CalibStats RL;
        CalibStats GH;
        CalibStats GL;

        double samplePeriod;

        /// <summary>
        /// Holds the per-acquisition summary figures of one channel for one stage, one entry per
        /// cycle. The eight lists stay the same length because Add appends to all of them together.
        /// </summary>
        class CalibStats
        {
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

            /// <summary>
            /// Only the scalar results are copied in, so the caller may reuse and overwrite the
            /// same ChannelData on the next acquisition.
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
            /// First writes every cycle as a CSV row. It then checks three things against
            /// limits[TestName]: the average of the per-cycle means, the largest per-cycle StdDev
            /// and the largest BinnedStdDev. Returns true only if all three pass. The limits table
            /// must already be loaded, or the lookup throws KeyNotFoundException.
            /// </summary>
            public bool Output(string filePath, string testName, string target)
            {
            	double meanWorst = 0.0;
                double noiseWorst = 0.0;
                double binnedNoiseWorst = 0.0;

                // Output statistics to file.
                using (StreamWriter sw = new StreamWriter(filePath))
                {
                    // The header order must match the column order of the row format below.
                    sw.WriteLine(string.Format("Mean,SD,BinnedSD,Min,Percentile1,Median,Percentile99,Max"));
                    for (int i = 0; i < Mean.Count; i++)
                    {
                        // Row count follows Mean.Count. Each value is written with two decimals,
                        // for example 1003.456 becomes 1003.46.
                        sw.WriteLine(string.Format("{0:0.00},{1:0.00},{2:0.00},{3:0.00},{4:0.00},{5:0.00},{6:0.00},{7:0.00}", 
                            Mean[i], StdDev[i], BinnedStdDev[i], Min[i], Percentile1[i], Median[i], Percentile99[i], Max[i]));
                    }
                }
                
                // Check against test limits.
                double[] TestLimits = limits[TestName];
                // Despite its name, meanWorst is the average of all cycle means, not an extreme
                // value.
                meanWorst = Stats.Mean(Mean);
                HTLS.ReportSubSectionHeader(Name);

                // Tolerance on mean varies depending on channel target.
                bool meanTestPassed;
                // Names ending in High ("RedHigh", "GreenHigh") use indices 0 and 2; the low
                // channels use 1 and 3. For Reference this means 52000 +/- 4000 FU for high
                // channels and 5000 +/- 1000 FU for low channels, as the report text shows.
                if (Name.EndsWith("High"))
                {
                    meanTestPassed = Stats.InRange(meanWorst, TestLimits[0], TestLimits[2]);
                    HTLS.WriteReportResult(string.Format("Mean: {0:0.00} FU [{1} +/- {2} FU] [{3}]", 
                        Stats.Mean(Mean), TestLimits[0], TestLimits[2], meanTestPassed ? "Pass" : "Fail"));
                }
                else
                {
                    meanTestPassed = Stats.InRange(meanWorst, TestLimits[1], TestLimits[3]);
                    HTLS.WriteReportResult(string.Format("Mean: {0:0.00} FU [{1} +/- {2} FU] [{3}]",
                        Stats.Mean(Mean), TestLimits[1], TestLimits[3], meanTestPassed ? "Pass" : "Fail"));
                }

                // Strict less-than. For Offset the limit is 10, so a worst SD of 9.99 passes and
                // exactly 10 fails.
                noiseWorst = Stats.Max(StdDev);
                bool noiseTestPassed = noiseWorst < TestLimits[4];
                HTLS.WriteReportResult(string.Format("Noise: {0:0.00} FU [< {1} FU] [{2}]", 
                    Stats.Max(StdDev), TestLimits[4], noiseTestPassed ? "Pass" : "Fail"));

                binnedNoiseWorst = Stats.Max(BinnedStdDev);
                bool binnedNoiseTestPassed = binnedNoiseWorst < TestLimits[5];
                HTLS.WriteReportResult(string.Format("Binned Noise: {0:0.00} FU [<{1} FU] [{2}]", 
                    Stats.Max(BinnedStdDev), TestLimits[5], binnedNoiseTestPassed ? "Pass" : "Fail"));

                // Adds the summary-file lines. The report lines above go to the detailed report
                // only.
                SummaryOutput(testName, target, meanWorst, noiseWorst, binnedNoiseWorst, meanTestPassed, noiseTestPassed, binnedNoiseTestPassed);

                return meanTestPassed && noiseTestPassed && binnedNoiseTestPassed;
            }

            /// <summary>
            /// Chooses which figures appear in the summary by stage. Offset and Reference report
            /// only the mean, with RH/GH using the high indices and RL/GL the low ones. The other
            /// stages report only noise and binned noise. A test name that matches no branch writes
            /// nothing.
            /// </summary>
            void SummaryOutput(string testName, string target, double mean, double noise, double binnedNoise, bool meanPass, bool noisePass, bool binnedNoisePass)
            {
                double[] l;
                if (testName.CompareTo("Offset") == 0)
                {
                    l = limits["Offset"];
                    if (target.CompareTo("RH") == 0)
                    {
                        // Note that l is looked up again here by the testName argument, while
                        // Output checked against the collector's own TestName. In DoTest the two
                        // are the same.
                        HTLS.WriteSummaryResult(string.Format("Offset_RHMean: {0:F2} FU [{1} +/- {2} FU] [{3}]",
                            mean, l[0], l[2], meanPass ? "Pass" : "Fail"));
                    }
                    else if (target.CompareTo("RL") == 0)
                    {
                        HTLS.WriteSummaryResult(string.Format("Offset_RLMean: {0:F2} FU [{1} +/- {2} FU] [{3}]",
                            mean, l[1], l[3], meanPass ? "Pass" : "Fail"));
                    }
                    else if (target.CompareTo("GH") == 0)
                    {
                        HTLS.WriteSummaryResult(string.Format("Offset_GHMean: {0:F2} FU [{1} +/- {2} FU] [{3}]",
                            mean, l[0], l[2], meanPass ? "Pass" : "Fail"));
                    }
                    else if (target.CompareTo("GL") == 0)
                    {
                        HTLS.WriteSummaryResult(string.Format("Offset_GLMean: {0:F2} FU [{1} +/- {2} FU] [{3}]",
                            mean, l[1], l[3], meanPass ? "Pass" : "Fail"));
                    }                    
                }
                else if (testName.CompareTo("Reference") == 0)
                {
                    l = limits["Reference"];
                    if (target.CompareTo("RH") == 0)
                    {
                        HTLS.WriteSummaryResult(string.Format("Reference_RHMean: {0:F2} FU [{1} +/- {2} FU] [{3}]",
                            mean, l[0], l[2], meanPass ? "Pass" : "Fail"));
                    }
                    else if (target.CompareTo("RL") == 0)
                    {
                        HTLS.WriteSummaryResult(string.Format("Reference_RLMean: {0:F2} FU [{1} +/- {2} FU] [{3}]",
                            mean, l[1], l[3], meanPass ? "Pass" : "Fail"));
                    }
                    else if (target.CompareTo("GH") == 0)
                    {
                        HTLS.WriteSummaryResult(string.Format("Reference_GHMean: {0:F2} FU [{1} +/- {2} FU] [{3}]",
                            mean, l[0], l[2], meanPass ? "Pass" : "Fail"));
                    }
                    else if (target.CompareTo("GL") == 0)
                    {
                        HTLS.WriteSummaryResult(string.Format("Reference_GLMean: {0:F2} FU [{1} +/- {2} FU] [{3}]",
                            mean, l[1], l[3], meanPass ? "Pass" : "Fail"));
                    }                    
                }
                else 
                {
                    if (testName.CompareTo("ZeroPMT") == 0)
                    {
                        l = limits["ZeroPMT"];
                        // If target is none of the four codes, s stays empty and the label becomes
                        // e.g. "ZeroPMT_Noise".
                        string s="";
                        if (target.CompareTo("RH") == 0)
			            {
				            s = ("RH");
                        }
			            else if (target.CompareTo("RL") == 0)
                        {
				            s = ("RL");
                        }
			            else if (target.CompareTo("GH") == 0)
                        {
				            s = ("GH");
                        }
			            else if (target.CompareTo("GL") == 0)
                        {
				            s = ("GL");
                        }

			            HTLS.WriteSummaryResult(string.Format("ZeroPMT_{0}Noise: {1:F2} FU [< {2} FU] [{3}]",
                            s, noise, l[4], noisePass ? "Pass" : "Fail"));
         
			            HTLS.WriteSummaryResult(string.Format("ZeroPMT_{0}BinnedNoise: {1:F2} FU [< {2} FU] [{3}]",
                            s, binnedNoise, l[5], binnedNoisePass ? "Pass" : "Fail"));
                    }
		            else if (testName.CompareTo("NominalPMT") == 0)
                    {
                        l = limits["NominalPMT"];
			            string s="";
			            if (target.CompareTo("RH") == 0)
			            {
			                s = ("RH");
                        }
			            else if (target.CompareTo("RL") == 0)
			            {
				            s = ("RL");
                        }
			            else if (target.CompareTo("GH") == 0)
			            {
				            s = ("GH");
                        }
			            else if (target.CompareTo("GL") == 0)
			            {
				            s = ("GL");
                        }

			            HTLS.WriteSummaryResult(string.Format("NominalPMT_{0}Noise: {1:F2} FU [< {2} FU] [{3}]", 
                            s, noise, l[4], noisePass ? "Pass" : "Fail"));
			            HTLS.WriteSummaryResult(String.Format("NominalPMT_{0}BinnedNoise: {1:F2} FU [< {2} FU] [{3}]", 
                            s, binnedNoise, l[5], binnedNoisePass ? "Pass" : "Fail"));
                    }
		            else if (testName.CompareTo("ReferenceLightOn") == 0)
                    {
                        l = limits["ReferenceLightOn"];
			            string s="";
			            if (target.CompareTo("RH") == 0)
                        {
				            s = ("RH");
                        }
			            else if (target.CompareTo("RL") == 0)
                        {
				            s = ("RL");
                        }
			            else if (target.CompareTo("GH") == 0)
                        {
				            s = ("GH");
                        }
			            else if (target.CompareTo("GL") == 0)
                        {
				            s = ("GL");
                        }
                        HTLS.WriteSummaryResult(string.Format("ReferenceLightOn_{0}Noise: {1:F2} FU [< {2} FU] [{3}]",
                            s, noise, l[4], noisePass ? "Pass" : "Fail"));
                        HTLS.WriteSummaryResult(string.Format("ReferenceLightOn_{0}BinnedNoise: {1:F2} FU [< {2} FU] [{3}]", 
                            s, binnedNoise, l[5], binnedNoisePass ? "Pass" : "Fail"));
                    }
                }
            }
        }

        /// <summary>
        /// Filled by HTLS.SetupReport through ref. DoTest builds its CSV paths by appending "\\"
        /// and a file name to it.
        /// </summary>
        string outputFolder = "";

        /// <summary>
        /// Each stage result is ANDed in here. Run's script result reads HTLS.testPassed instead.
        /// </summary>
        bool testPassed = true;

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            DAQ = Instr.DAQ;

            // A fresh helper per Setup, tagged with this instrument's serial number, make and
            // model.
            HTLS = new HWTestLibSupport(Instr.SerialNumber);

            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        void SetTestParams()
        {
            // Buffer length per acquisition; AcquireData sends it to the DAQ as BufferSize.
            numPoints = 65536;
            // Decimation 0 keeps every sample (reported as 1). Binning 6 groups 1 << 6 = 64
            // samples per bin for the binned plots.
            decimation = 0;
            binning = 6;
            // Read once, before any stage, so the NominalPMT stage can drive each PMT to its last
            // good voltage.
            nomimalPMTVoltRed = ((AnalogChannelClass)Instr.RedChannel).LastGoodVoltage;
            nomimalPMTVoltGrn = ((AnalogChannelClass)Instr.GreenChannel).LastGoodVoltage;

            // Test level 1, 2 or 3 gives 8, 64 or 256 acquisitions per stage. Any other level
            // falls back to 8.
            switch (Env.TestLevel)
            {
                case 1: numCycles = 8;
                    break;
                case 2: numCycles = 64;
                    break;
                case 3: numCycles = 256;
                    break;
                default: numCycles = 8;
                    break;
            }

            HTLS.ReportSectionHeader("Test Params");
	        HTLS.WriteReportResult(string.Format("NumPoints: {0}", numPoints));
	        HTLS.WriteReportResult(string.Format("Decimation: {0}", 1 << decimation)); 
	        HTLS.WriteReportResult(string.Format("Binning: {0}", 1 << binning));
            HTLS.WriteReportResult(string.Format("TestCycles: {0}", numCycles));
        }

        /// <summary>
        /// Static, so CalibStats can read it. Each row holds six values, in the index order given
        /// in SetTestLimits.
        /// </summary>
        static Dictionary<string, double[]> limits = new Dictionary<string, double[]>();
        static Dictionary<string, string> TestLimitStrings = new Dictionary<string, string>();

        void SetTestLimits()
        {
            // Clearing first lets Run be called again; otherwise Dictionary.Add would throw on the
            // duplicate keys.
            limits.Clear();
            // 0:MeanHigh, 1:MeanLow, 2:MeanHighPlusMinus, 3:MeanLowPlusMinus, 4:Noise, 5:BinnedNoise
            limits.Add("Offset", new double[] { 1000, 1000, 500, 500, 10, 2});
            // 0:MeanHigh, 1:MeanLow, 2:MeanHighPlusMinus, 3:MeanLowPlusMinus, 4:Noise, 5:BinnedNoise
            limits.Add("Reference", new double[] { 52000, 5000, 4000, 1000, 20, 5});
            // 0:MeanHigh, 1:MeanLow, 2:MeanHighPlusMinus, 3:MeanLowPlusMinus, 4:Noise, 5:BinnedNoise
            limits.Add("ZeroPMT", new double[] { 1000, 1000, 500, 500, 10, 2});
            // 0:MeanHigh, 1:MeanLow, 2:MeanHighPlusMinus, 3:MeanLowPlusMinus, 4:Noise, 5:BinnedNoise
            limits.Add("NominalPMT", new double[] { 1000, 1000, 500, 500, 12, 4});
        }

        public void Run()
        {
            // The DAQ safety setting is turned off for the whole test. The saved value is restored
            // in finally, even if an acquisition throws.
            bool saveDaqSafety = Instr.DAQ.DAQSafetyParams.Enable;
            Instr.DAQ.SetSafety(false);

            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- PMT Board Test B1: Noise.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "PMTBoard", "Noise", "PMT Board Noise");

            SetTestParams();
            SetTestLimits();

            samplePeriod = (1 << decimation) / 45.0E6;

            testPassed = true;

            try
            {
                // If AcquireData throws, this block is left unclosed, but CloseReport still runs
                // in finally.
                HTLS.OpenSummaryCommentBlock();

                AcquireData();

                HTLS.CloseSummaryCommentBlock();
                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (Exception ex)
            {
                Env.ScriptResult ="Fail";
                string s = string.Format("Exception Occurred: {0}", ex.Message);
                Env.Report.WriteLine(s);
                HTLS.ExceptionOccurred = true;
                // Rethrows after marking the report, so the caller still sees the original
                // exception.
                throw;
            }
            finally
            {
                HTLS.CloseReport();
                Instr.DAQ.SetSafety(saveDaqSafety);
            }
        }

        private void AcquireData()
        {
            // The buffer settings take effect only through SetCalibrationBufferParams, which must
            // run before the first AcquireCalibration.
            DAQ.CalibBufferParams.DecimationRate = decimation;
            DAQ.CalibBufferParams.BufferSize = numPoints;
            DAQ.SetCalibrationBufferParams();

            // Stages run in a fixed order. ZeroPMT and NominalPMT both read the PMT input, so
            // NominalPMT relies on the ISPPMT switch set for ZeroPMT and only turns the PMT on.
            string testName = "Offset";
            DAQ.SetInputSwitch(DAQLexicon.InputSwitchPositions.ISPOffset);
            // &= always evaluates its right side, so every stage runs even after an earlier one
            // has failed.
            testPassed &= DoTest(testName);

            testName = "Reference";
            DAQ.SetInputSwitch(DAQLexicon.InputSwitchPositions.ISPReference);
            testPassed &= DoTest(testName);

            testName = "ZeroPMT";
            DAQ.SetInputSwitch(DAQLexicon.InputSwitchPositions.ISPPMT);
            DAQ.SetPMTSwitchPos(DAQLexicon.PMTSwitchPositions.PMTSwitchOff);
            testPassed &= DoTest(testName);

            testName = "NominalPMT";
            DAQ.SetPMTSwitchPos(DAQLexicon.PMTSwitchPositions.PMTSwitchOn);
            // The laser modes are saved so that only lasers that were not already in standby are
            // re-enabled afterwards, at their TargetPower.
            LaserLexicon.RedLaser.Modes redMode = Instr.RedLaser.Mode;
            LaserLexicon.GreenLaser.Modes greenMode = Instr.GreenLaser.Mode;
            if (redMode != LaserLexicon.RedLaser.Modes.ModeStandby)
                ((Lasers)Instr.RedLaser).Standby();
            if (greenMode != LaserLexicon.GreenLaser.Modes.ModeStandby)
                ((Lasers)Instr.GreenLaser).Standby();
            ((AnalogChannelClass)Instr.GreenChannel).SetPMTVoltage(nomimalPMTVoltGrn);
            ((AnalogChannelClass)Instr.RedChannel).SetPMTVoltage(nomimalPMTVoltRed);
            testPassed &= DoTest(testName);
            if (redMode != LaserLexicon.RedLaser.Modes.ModeStandby)
            {
                ((Lasers)Instr.RedLaser).Enable();
                ((Lasers)Instr.RedLaser).SetPower(((Lasers)Instr.RedLaser).TargetPower);
            }
            if (greenMode != LaserLexicon.GreenLaser.Modes.ModeStandby)
            {
                ((Lasers)Instr.GreenLaser).Enable();
                ((Lasers)Instr.GreenLaser).SetPower(((Lasers)Instr.GreenLaser).TargetPower);
            }
        }

        /// <summary>
        /// Runs one stage: it resets the collectors, acquires numCycles buffers, then for each
        /// channel in the order RH, RL, GH, GL writes its CSV, checks its limits and plots the last
        /// buffer raw and binned.
        /// </summary>
        bool DoTest(string testName)
        {
            bool passed = true;
            double[] TestLimits = limits[testName];

            Env.Report.WriteLine("Running " + testName + "...");

            HTLS.ReportSectionHeader(testName);

            // Only the NominalPMT stage records the PMT voltages it used.
            if (testName.CompareTo("NominalPMT") == 0)
            {
                string s1 = string.Format("At PMT voltages set to: Red = {0:F2} volt, Green = {1:F2} volt.",
                        nomimalPMTVoltRed, nomimalPMTVoltGrn);
                Env.Report.WriteLine(s1);
                HTLS.WriteReportResult(s1);
            }

            // Initialize stats collectors.
            NewStats(testName);

            // A single buffer object is reused. Each acquisition overwrites it, so after the loop
            // it holds only the last cycle, which is what the plots show.
            DAQADCData data = new DAQADCData();

            // Acquire and process data.
            for (int i = 0; i < numCycles; ++i)
            {
                DAQ.AcquireCalibration(data);

                RH.Add(data.RedHigh);
                RL.Add(data.RedLow);
                GH.Add(data.GreenHigh);
                GL.Add(data.GreenLow);
            }

            // The file name is built from channel code and stage, for example
            // "RH_Offset_Stats.csv".
            passed &= RH.Output(outputFolder + "\\RH_" + testName + "_Stats.csv", testName, "RH");

            // Channel data plot (last cycle only).
            HTLS.Write("Noise: ");
            HTLS.PlotChannel(data.RedHigh.Data, decimation, testName, "RH");
            HTLS.Write("Binned Noise: ");
            // The raw samples are binned in groups of 1 << binning = 64. The exponent binning is
            // passed on for the plot.
            HTLS.PlotChannel(Stats.Bin(Stats.ConvertListToArray(data.RedHigh.Data), 1 << binning), binning, testName, "RHBinned");

            passed &= RL.Output(outputFolder + "\\RL_" + testName + "_Stats.csv", testName, "RL");

            HTLS.Write("Noise: ");
            HTLS.PlotChannel(data.RedLow.Data, decimation, testName, "RL");
            HTLS.Write("Binned Noise: ");
            HTLS.PlotChannel(Stats.Bin(Stats.ConvertListToArray(data.RedLow.Data), 1 << binning), binning, testName, "RLBinned");

            passed &= GH.Output(outputFolder + "\\GH_" + testName + "_Stats.csv", testName, "GH");

            HTLS.Write("Noise: ");
            HTLS.PlotChannel(data.GreenHigh.Data, decimation, testName, "GH");
            HTLS.Write("Binned Noise: ");
            HTLS.PlotChannel(Stats.Bin(Stats.ConvertListToArray(data.GreenHigh.Data), 1 << binning), binning, testName, "GHBinned");

            passed &= GL.Output(outputFolder + "\\GL_" + testName + "_Stats.csv", testName, "GL");

            HTLS.Write("Noise: ");
            HTLS.PlotChannel(data.GreenLow.Data, decimation, testName, "GL");
            HTLS.Write("Binned Noise: ");
            HTLS.PlotChannel(Stats.Bin(Stats.ConvertListToArray(data.GreenLow.Data), 1 << binning), binning, testName, "GLBinned");

            return passed;
        }

        void NewStats(string testName)
        {
            // These names must end in "High" or "Low", because Output picks its mean limits by
            // that suffix.
            RH = new CalibStats("RedHigh", testName);
            RL = new CalibStats("RedLow", testName);
            GH = new CalibStats("GreenHigh", testName);
            GL = new CalibStats("GreenLow", testName);
        }
    }
}
