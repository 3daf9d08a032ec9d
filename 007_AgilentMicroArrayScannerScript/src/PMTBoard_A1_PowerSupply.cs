/*
 * Checks six PMT board monitor channels from a single DAQ capture, judging each one on its mean
 * voltage and its noise. SetTestLimits fills a limits table keyed by the same monitor codes Run
 * puts in byteCodes, so every code read in the loop must have an entry. Each channel's figures go
 * to both report and summary, and its samples are plotted. The overall Pass or Fail is taken from
 * HTLS.testPassed. The report is opened before the try and closed in the finally.
 */
using System;
using System.Collections.Generic;

using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using PMTMon = Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.PMTBoardMonitor.PMTBoard;


namespace Agilent.MicroArrayScanner.Script
{
    public class PMTBoard_A1_PowerSupply
    {
        ScannerLexicon Lex = ScannerLexicon.Instance;
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;
        DAQClass DAQ;
        HWTestLibSupport HTLS;

        string outputFolder = "";

        int numMonitorPoints;

        /// <summary>
        /// Maps a monitor code to {nominal volts, allowed deviation in volts, noise limit in
        /// volts}; it is filled with Add, so SetTestLimits can run only once per instance.
        /// </summary>
        Dictionary<int, double[]> limits = new Dictionary<int, double[]>();

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {

            this.Env = env;
            this.ScannerMgr = scannerMgr;
            this.Instr = ScannerMgr.Instrument;
            DAQ = Instr.DAQ;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        private void SetTestParams()
        {
            // 1048576 is 2^20 samples in the capture buffer.
            numMonitorPoints = 1048576;
            
            HTLS.ReportSectionHeader("Test Params");
            HTLS.WriteReportResult(String.Format("NumMonitorPoints: {0}",numMonitorPoints));
        }

        private void SetTestLimits()
        {
            // For example, PMT_V15a is judged against 15.3 V with a 1.2 V allowance, and its
            // standard deviation must stay below 0.01 V, printed as 10.000 mV.
            limits.Add((int)PMTMon.PMT_V1_8a, new double[] { 1.8, 0.1, 0.01 });
            limits.Add((int)PMTMon.PMT_V1_8d, new double[] { 1.8, 0.1, 0.01 });
            limits.Add((int)PMTMon.PMT_V15a, new double[] { 15.3, 1.2, 0.01 });
            limits.Add((int)PMTMon.PMT_V15pmt, new double[] { 15.3, 0.6, 0.01 });
            limits.Add((int)PMTMon.PMT_V3_3d, new double[] { 3.5, 0.15, 0.01 });
            limits.Add((int)PMTMon.PMT_V5a, new double[] { 5.0, 0.2, 0.01 });
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- PMT Board Test A1: Power Supply.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "PMTBoard", "PowerSupply", "PMT Board Power Supply");
            
            SetTestParams();
            SetTestLimits();

            List<int> byteCodes = new List<int>();
            byteCodes.Add((int)PMTMon.PMT_V1_8a);
            byteCodes.Add((int)PMTMon.PMT_V1_8d);
            byteCodes.Add((int)PMTMon.PMT_V15a);
            byteCodes.Add((int)PMTMon.PMT_V15pmt);
            byteCodes.Add((int)PMTMon.PMT_V3_3d);
            byteCodes.Add((int)PMTMon.PMT_V5a);

            try
            {
                HTLS.OpenSummaryCommentBlock();

                Env.Report.WriteLine("Running power supply test...");
                HTLS.ReportSectionHeader("Power Supply Test");

                //call the required code to execute.
                DAQ.CalibBufferParams.BufferSize = numMonitorPoints;
                DAQ.CalibBufferParams.DecimationRate = 0;
                DAQ.SetInputSwitch(UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPMonitor);

                DAQMonitorData DAQData = new DAQMonitorData();
                DAQ.AcquireCalibration(DAQData);

                // byteCodes is set after the capture and before OutputData and GetMonitorChannel
                // are used; it names the six channels written out and read below.
                DAQData.byteCodes = byteCodes;
                DAQData.OutputData(outputFolder, true);

                // The sample period gives the rate passed to PlotData: 1 / 3.2e-6 s = 312500
                // samples per second.
                double samplePeriod = 3.2000000000000003E-06;
                //extract performed calculations
                foreach (int i in byteCodes)
                {
                    double[] dataPoints = DAQData.GetMonitorChannel(i);

                    double mean = Stats.Mean(dataPoints);
                    double std = Stats.StdDev(dataPoints);

                    double pass_mean = limits[i][0];
                    double limit_mean = limits[i][1];
                    double limit_noise = limits[i][2];

                    bool passVal = Stats.InRange(mean, pass_mean, limit_mean);
                    // The comparison is strict, so noise exactly at the limit counts as Fail.
                    bool passNoise = std < limit_noise;

                    HTLS.ReportSubSectionHeader(Lex[i].ParamName);
                    HTLS.WriteReportResult(String.Format("Pts: {0}", dataPoints.Length));

                    HTLS.WriteReportResult(String.Format("Mean: {0:0.000} V [{1:0.000} +/- {2:0.000} V] [{3}]",
                        mean, pass_mean, limit_mean, passVal == true ? "Pass" : "Fail"));
                    HTLS.WriteSummaryResult(String.Format("{0}_Mean: {1:0.000} V [{2:0.000} +/- {3:0.000} V] [{4}]",
                        Lex[i].ParamName, mean, pass_mean, limit_mean, passVal == true ? "Pass" : "Fail"));

                    // The factor of 1000 is for display only, so 0.004 V of noise prints as 4.000
                    // mV.
                    HTLS.WriteReportResult(String.Format("Noise: {0:0.000} mV [< {1:0.000} mV] [{2}]",
                        std * 1000, limit_noise * 1000 , passNoise == true ? "Pass" : "Fail"));
                    HTLS.WriteSummaryResult(String.Format("{0}_Noise: {1:0.000} mV [< {2:0.000} mV] [{3}]",
                        Lex[i].ParamName, std * 1000, limit_noise * 1000, passNoise == true ? "Pass" : "Fail"));

                    HTLS.PlotData(dataPoints, 1/samplePeriod, 0, "", Lex[i].ParamName, "volts");
                }

                HTLS.CloseSummaryCommentBlock();

                // The script result comes from HTLS.testPassed; passVal and passNoise only feed
                // the printed text.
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
    }
}
