/*
 * Measures the step-response bandwidth of the four DAQ calibration channels and the electrical
 * crosstalk between red and green. Setup must run before Run. Run first takes offset and reference
 * acquisitions to get each channel's baseline and full-scale levels, then acquires the switched
 * step signal. ProcessChannel times its 10%–90% transitions, converts them to a bandwidth with
 * 0.35 / t and checks it against 500 kHz–1 MHz. The crosstalk checks switch one colour and measure
 * how far the other high channel's SD rises above its offset SD. The script result comes from
 * HTLS.testPassed.
 */
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using System;
using System.Collections.Generic;
using DAQLexicon = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;

namespace Agilent.MicroArrayScanner.Script
{
    public class PMTBoard_B2_Bandwidth
    {
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;
        DAQClass DAQ;
        HWTestLibSupport HTLS;

        int numMonitorPoints;
        int decimation;
        int numCycles;

        /// <summary>
        /// Exclusive bandwidth limits in Hz, set by SetTestLimits.
        /// </summary>
        double BWLow;
        double BWHigh;
        double ctLimit;

        string outputFolder = "";

        double samplePeriod;
        /// <summary>
        /// Overwritten by each ProcessChannel call, so after Run it holds the last channel
        /// processed, GreenLow.
        /// </summary>
        double BandWidth;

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

        void SetTestParams()
        {
            // 8192 samples must hold numCycles full step periods (rise and fall) for every
            // channel. Otherwise the channel is reported as Fail.
            numMonitorPoints = 8192;
            decimation = 0;
            numCycles = 5;
            // Limit in FU on the rise of a high channel's SD over its offset SD.
            ctLimit = 10.0;
                        
            HTLS.ReportSectionHeader("Test Params");
            HTLS.WriteReportResult(string.Format("NumMonitorPoints: {0}", numMonitorPoints));
            // Reported as the raw exponent here, not as 1 << decimation.
            HTLS.WriteReportResult(string.Format("Decimation: {0}", decimation));
            HTLS.WriteReportResult(string.Format("TestCycles: {0}", numCycles));
            HTLS.WriteReportResult(string.Format("CrossTalkLimit: {0}", ctLimit));
        }

        void SetTestLimits()
        {
            BWLow = 500.0E3;
            BWHigh = 1.0E6;
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- PMT Board Test B2: PMT Board Bandwidth Test.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "PMTBoard", "Bandwidth", "PMT Board Bandwidth Report");

            SetTestParams();

            SetTestLimits();

            // With decimation 0 this is 1 / 45e6, about 22.2 ns. ProcessChannel uses it to turn
            // sample-index differences into time.
            samplePeriod = (1 << decimation) / 45.0E6;

            try
            {
                HTLS.OpenSummaryCommentBlock();

                Env.Report.WriteLine("Running bandwidth test...");
                HTLS.ReportSectionHeader("Bandwidth Test");
                DAQ.CalibBufferParams.BufferSize = numMonitorPoints;
                DAQ.CalibBufferParams.DecimationRate = decimation;

                ChannelData channelData;
                // The same buffer is reused for every acquisition, so the offset and reference
                // figures are copied into locals before the next acquisition overwrites them.
                DAQADCData data = new DAQADCData();

                // Get the offset and reference values.
                DAQ.SetInputSwitch(DAQLexicon.InputSwitchPositions.ISPOffset);
                DAQ.AcquireCalibration(data);
                double offsetRH = data.RedHigh.Mean;
                // Offset SD is kept only for the high channels, because only those are used in the
                // crosstalk checks.
                double offsetRHStdDev = data.RedHigh.StdDev;
                double offsetGH = data.GreenHigh.Mean;
                double offsetGHStdDev = data.GreenHigh.StdDev;
                double offsetRL = data.RedLow.Mean;
                double offsetGL = data.GreenLow.Mean;

                DAQ.SetInputSwitch(DAQLexicon.InputSwitchPositions.ISPReference);
                DAQ.AcquireCalibration(data);
                double referenceRH = data.RedHigh.Mean;
                double referenceGH = data.GreenHigh.Mean;
                double referenceRL = data.RedLow.Mean;
                double referenceGL = data.GreenLow.Mean;

                // Now acquire using the switched signal.
                DAQ.SetInputSwitch(DAQLexicon.InputSwitchPositions.ISPSwitched);
                DAQ.AcquireCalibration(data);
                data.OutputData(outputFolder + "SwitchedData.csv", true);

                // Process and plot.
                channelData = data.RedHigh;
                // Each channel is measured against its own offset and reference levels.
                ProcessChannel(channelData, offsetRH, referenceRH, "RedHigh");
                channelData = data.RedLow;
                ProcessChannel(channelData, offsetRL, referenceRL, "RedLow");
                channelData = data.GreenHigh;
                ProcessChannel(channelData, offsetGH, referenceGH, "GreenHigh");
                channelData = data.GreenLow;
                ProcessChannel(channelData, offsetGL, referenceGL, "GreenLow");

                Env.Report.WriteLine("Running electrical crosstalk test...");
                HTLS.ReportSectionHeader("Electrical Crosstalk Test");

                // Note: The next measurement works by measuring the unsaturated
                // channel's noise while the other channel is switched in.

                // Check Red-to-Green.
                HTLS.ReportSubSectionHeader("Red-to-Green Crosstalk");
                DAQ.SetInputSwitch(DAQLexicon.InputSwitchPositions.ISPSwitchedRed);
                DAQ.AcquireCalibration(data);
                data.OutputData(outputFolder + "RedSwitchedData.csv", true);

                // Example: a green SD of 14 FU with an offset SD of 5 FU gives 9 FU, which is
                // below the limit of 10 and passes.
                string result = (data.GreenHigh.StdDev - offsetGHStdDev < ctLimit) ? "Pass" : "Fail";
                HTLS.WriteReportResult(string.Format("GreenCrosstalk: {0:F2} FU [< {1:F2} FU] [{2}]", 
                    data.GreenHigh.StdDev - offsetGHStdDev, ctLimit, result));
                HTLS.WriteSummaryResult(string.Format("GreenCrosstalk: {0:F2} FU [< {1:F2} FU] [{2}]",
                    data.GreenHigh.StdDev - offsetGHStdDev, ctLimit, result));
                HTLS.PlotChannel(data.GreenHigh.Data, decimation, "RedSwitched", "GreenHigh");

                // Check Green-to-Red.
                HTLS.ReportSubSectionHeader("Green-to-Red Crosstalk");
                DAQ.SetInputSwitch(DAQLexicon.InputSwitchPositions.ISPSwitchedGreen);
                DAQ.AcquireCalibration(data);
                data.OutputData(outputFolder + "GreenSwitchedData.csv", true);

                result = (data.RedHigh.StdDev - offsetRHStdDev < ctLimit) ? "Pass" : "Fail";
                HTLS.WriteReportResult(string.Format("RedCrosstalk: {0:F2} FU [< {1:F2} FU] [{2}]", 
                    data.RedHigh.StdDev - offsetRHStdDev, ctLimit, result));
                HTLS.WriteSummaryResult(string.Format("RedCrosstalk: {0:F2} FU [< {1:F2} FU] [{2}]", 
                    data.RedHigh.StdDev - offsetRHStdDev, ctLimit, result));
                HTLS.PlotChannel(data.RedHigh.Data, decimation, "GreenSwitched", "RedHigh");

                HTLS.CloseSummaryCommentBlock();
                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (Exception ex)
            {                
                Env.ScriptResult = "Fail";
                string s = string.Format("Exception Occurred: {0}", ex.Message);
                Env.Report.WriteLine(s);
                HTLS.ExceptionOccurred = true;
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }

        /// <summary>
        /// Finds numCycles falling and rising edges in CD.Data, records each edge's 90%→10% or
        /// 10%→90% time, averages these times and reports 0.35 / mean as the bandwidth. It relies
        /// on the indexer throwing ArgumentOutOfRangeException when it reads past the end.
        /// </summary>
        private void ProcessChannel(ChannelData CD, double offset, double reference, string channelName)
        {
            // Thresholds are fractions of the offset-to-reference span. Example: offset 1000 and
            // reference 51000 give 3500, 6000, 46000 and 48500.
            double yThreshold = offset + 0.05 * (reference - offset);  // Threshold crossing zero reference.
            double y1Threshold = offset + 0.10 * (reference - offset); // y1 threshold value.
            double y2Threshold = offset + 0.90 * (reference - offset); // y2 threshold value.
            double yTopThreshold = offset + 0.95 * (reference - offset); // y top threshold value.

            // Cycles are output to this list.
            List<double> bwPerCycle = new List<double>();

            // Scanning data indices during cycle analysis.
            int scanningIndex = 0;
            int y1Index = 0;
            int y2Index = 0;

            // Measure the bandwidth over numCycles.
            bool dataExhausted = false;
            try
            {
            // Each cycle adds two entries, so 5 cycles give 10 transition times. The 95% and 5%
            // scans make sure the trace has fully settled before the next edge is timed.
            for (int cycleCount = 0; cycleCount < numCycles; ++cycleCount)
            {
                // Scan to the top point of the trace.
                while (CD.Data[scanningIndex++] < yTopThreshold) ;
                while (CD.Data[scanningIndex++] > y2Threshold) ;
                y2Index = scanningIndex;

                while (CD.Data[scanningIndex++] > y1Threshold) ;
                y1Index = scanningIndex;
                // Example: the signal falls from 90% to 10% in 18 samples, which is 18 × 22.2 ns ≈
                // 400 ns.
                bwPerCycle.Add((y1Index - y2Index) * samplePeriod);

                // Now the flat part of the step is over, scan down to the
                // bottom point.
                while (CD.Data[scanningIndex++] > yThreshold) ;

                while (CD.Data[scanningIndex++] < y1Threshold) ;
                y1Index = scanningIndex;

                while (CD.Data[scanningIndex++] < y2Threshold) ;
                y2Index = scanningIndex;
                bwPerCycle.Add((y2Index - y1Index) * samplePeriod);
            }
            }
            catch (ArgumentOutOfRangeException)
            {
                // The thresholds were not crossed numCycles times within the data.
                dataExhausted = true;
            }

            // Output bandwidth. If the data ran out, NaN makes the limit check fail.
            double meanTransitionTime = dataExhausted ? double.NaN : Stats.Mean(bwPerCycle);
            // 0.35 / rise time is the usual single-pole estimate of bandwidth, in Hz. For 400 ns
            // it gives 875 kHz, which passes. NaN gives NaN, and the comparisons below are then
            // false.
            double timeConstant = 0.35 / meanTransitionTime;
            BandWidth = timeConstant;

            // Check bandwidth against limits.
            string result = ((timeConstant > BWLow) && (timeConstant < BWHigh)) ? "Pass" : "Fail";
            HTLS.ReportSubSectionHeader(channelName);
            HTLS.WriteReportResult(string.Format("Bandwidth: {0:F1} kHz, [{1:F1} < BW < {2:F1}] [{3}]",
                timeConstant / 1000.0, BWLow / 1000.0, BWHigh / 1000.0, result));
            HTLS.WriteSummaryResult(string.Format("{0}Bandwidth: {1:F1} kHz, [{2:F1} < BW < {3:F1}] [{4}]",
                channelName, timeConstant / 1000.0, BWLow / 1000.0, BWHigh / 1000.0, result));

            // Plot this channel.
            HTLS.PlotChannel(CD.Data, decimation, "Switched", channelName);
        }
    }
}
