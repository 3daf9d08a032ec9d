/*
 * Measures noise on the red and green PMT signal paths of the DAQ and writes the results to a
 * report and to the session summary. Setup must run before Run. Setup takes the voltages each
 * channel last calibrated to, and Run applies those voltages. Run puts both lasers in standby,
 * routes the PMT signal to the DAQ input and acquires one calibration buffer. It then reports the
 * mean and binned standard deviation for the low and high path of each colour, and a path passes
 * when its deviation is at most 3.1. The report is closed on both the success and the failure
 * path.
 */
namespace Agilent.MicroArrayScanner.Script
{
    using Agilent.MicroArrayScanner.CommLib;
    using Agilent.MicroArrayScanner.SubSysLib;
    using Agilent.MicroArrayScanner.SystemLib;
    using Agilent.MicroArrayScanner.UtilLib;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition;
    using System;
    using System.Runtime.CompilerServices;
    using Agilent.MicroArrayScanner.Script;
    using Agilent.MicroArrayScanner.DataProcLib;

    using make = UtilLib.Lexicon.ScannerLexicon;
    using D = UtilLib.Lexicon.DataAcquisition.DAQ;

    public class CO8_DAQ_A3_DAQNoise_SaveResult
    {
        private ScriptEnvironment Env;
        private Instrument Instr;
        private DAQClass DAQ;
        private HWTestLibSupport HTLS;
        /// <summary>
        /// Empty until HTLS.SetupReport fills it through its ref parameter at the start of Run.
        /// </summary>
        private string outputFolder = "";

        protected int SampleSize { get; set; }
        protected int DecimationRate { get; set; }
        protected int BinningRate { get; set; }

        protected double GreenPower { get; set; }
        protected double RedPower { get; set; }

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            Instr = scannerMgr.Instrument;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
            HTLS.SerialNumber = Instr.SerialNumber;

            DAQ = Instr.DAQ;

            // Number of samples in one calibration buffer, which is 2^16.
            SampleSize = 65536;
            DecimationRate = 0;
            // Holds an exponent, not a factor: Run passes 1 << BinningRate, so 8 gives a binning
            // factor of 256.
            BinningRate = 8;

            // The voltages are read here in Setup, not in Run, so Run uses whatever calibration
            // was current when Setup ran.
            GreenPower = Instr.GreenChannel.LastCalibratedVoltage;
            RedPower = Instr.RedChannel.LastCalibratedVoltage;
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- PMT Noise Check Results.");
            Env.Report.WriteLine("-");

            // Tracks whether the summary comment block is open, so that the catch block opens it
            // only when needed and never opens it twice.
            bool summaryOpen = false;
            try
            {
                HTLS.SetupReport(ref outputFolder, "CO8-DAQ", "DAQNoise", "DAQNoiseResults");

                // prepare DAQ/LP
                Instr.RedLaser.Standby();
                Instr.GreenLaser.Standby();
                DAQ.SetPMTSwitchPos(D.PMTSwitchPositions.PMTSwitchOn);
                DAQ.SetInputSwitch(D.InputSwitchPositions.ISPPMT);

                Instr.GreenChannel.SetPMTVoltage(GreenPower);
                Instr.RedChannel.SetPMTVoltage(RedPower);
                // Waits 2000 ms after setting the PMT voltages before any data is acquired.
                Env.Sleep(2000);

                DAQ.CalibBufferParams.BufferSize = SampleSize;
                DAQ.CalibBufferParams.DecimationRate = DecimationRate;

                DAQADCData data = new DAQADCData();
                // With BinningRate 8, the factor is 1 << 8 = 256. The acquisition fills data with
                // low and high statistics for each colour.
                DAQ.CalibBufferParams.BinningFactor = 1 << BinningRate;
                DAQ.AcquireCalibration(data);

                HTLS.OpenSummaryCommentBlock();
                summaryOpen = true;

                double val = GreenPower;
                HTLS.WriteReportResult(String.Format("GreenCalVoltage: {0:F2} V  ", val));

                val = data.GreenLow.Mean;
                HTLS.WriteReportResult(String.Format("GreenLowMean: {0:F2} FU  ", val));

                val = data.GreenLow.BinnedStdDev;
                // The limit is 3.1 inclusive, but the value prints with {0:0}, which rounds it to
                // a whole number. So 3.05 prints as "3" and passes, and 3.2 also prints as "3" but
                // fails.
                bool pass = (val <= 3.1 ? true : false);
                HTLS.WriteReportResult(String.Format("GreenLowStdDev: {0:0} FU [< 3 FU][{1}]", val, pass ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("Green_Low_Std_Dev: {0:0} FU [< 3 FU][{1}]", val, pass ? "Pass" : "Fail"));

                val = data.GreenHigh.Mean;
                HTLS.WriteReportResult(String.Format("GreenHighMean: {0:F2} FU", val));

                val = data.GreenHigh.BinnedStdDev;
                pass = (val <= 3.1 ? true : false);
                HTLS.WriteReportResult(String.Format("GreenHighStdDev: {0:0} FU [< 3 FU][{1}]", val, pass ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("Green_High_Std_Dev: {0:0} FU [< 3 FU][{1}]", val, pass ? "Pass" : "Fail"));

                val = RedPower;
                HTLS.WriteReportResult(String.Format("RedCalVoltage: {0:F2} V  ", val));

                val = data.RedLow.Mean;
                HTLS.WriteReportResult(String.Format("RedLowMean: {0:F2} FU", val));

                val = data.RedLow.BinnedStdDev;
                pass = (val <= 3.1 ? true : false);
                HTLS.WriteReportResult(String.Format("RedLowStdDev: {0:0} FU [< 3 FU][{1}]", val, pass ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("Red_Low_Std_Dev: {0:0} FU [< 3 FU][{1}]", val, pass ? "Pass" : "Fail"));

                val = data.RedHigh.Mean;
                HTLS.WriteReportResult(String.Format("RedHighMean: {0:F2} FU", val));

                val = data.RedHigh.BinnedStdDev;
                pass = (val <= 3.1 ? true : false);
                HTLS.WriteReportResult(String.Format("Red_High_Std_Dev: {0:0} FU [< 3 FU][{1}]", val, pass ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(String.Format("Red_High_Std_Dev: {0:0} FU [< 3 FU][{1}]", val, pass ? "Pass" : "Fail"));

                // Clearing the flag after closing means a later exception would open a fresh block
                // in the catch instead of writing outside one.
                HTLS.CloseSummaryCommentBlock();
                summaryOpen = false;
            }
            catch (Exception ex)
            {
                // The inner exception's message is reported when there is one, because it carries
                // the underlying cause. A failed result is written to the report and the summary
                // and the exception is rethrown.
                string msg = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                Env.Report.WriteLine(msg);
                // If the exception happened after the block was opened, the failure lines go into
                // that same block.
                if (!summaryOpen)
                {
                    HTLS.OpenSummaryCommentBlock();
                }
                HTLS.WriteReportResult(String.Format("DAQ_Noise: {0} [Fail]", msg));
                HTLS.WriteSummaryResult(String.Format("DAQ_Noise: {0} [Fail]", msg));
                HTLS.CloseSummaryCommentBlock();
                // A bare throw keeps the original stack trace. The finally block still closes the
                // report.
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }
    }
}
