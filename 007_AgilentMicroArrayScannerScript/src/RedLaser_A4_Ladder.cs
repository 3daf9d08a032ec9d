/*
 * Runs a red laser power ladder. For each of five set powers, the laser is set, given 5 seconds to
 * settle, and one undecimated calibration buffer is captured from the monitor input. The red
 * monitor channel of each capture is kept, and all traces are written as columns of one CSV named
 * by power. The file is then read back to report basic statistics per power and a link to the CSV.
 * Run calls SetupReport first because it sets outputFolder, which both the write and the read use.
 */
using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SubSysLib;


namespace Agilent.MicroArrayScanner.Script
{
    #region RedLaser_A4_Ladder

    public class RedLaser_A4_Ladder
    {
        #region Fields

        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private RedLaserClass RL;

        private DSPTraceClass DSPTrace;
        private DAQClass DAQ;
        private HWTestLibSupport HTLS;

        private string outputFolder = "";

        private string RedDataFileName = "RedLaserLadderData.csv";

        /// <summary>
        /// Set powers in watts; the reports multiply by 1000, so 0.005 shows as 5 mw. Each entry's
        /// ToString becomes a CSV column name.
        /// </summary>
        private double[] PowerLevels = new double[] { 0.001, 0.003, 0.005, 0.010, 0.015 };
        /// <summary>
        /// One stored trace per power level, in PowerLevels order, matching the column names built
        /// in AcquireData.
        /// </summary>
        private List<HWTestLibSupport.DataContainer> RedPowerData = new List<HWTestLibSupport.DataContainer>();

        private int RedMonitor;
        private int numMonitorPoints;

        private Dictionary<string, List<double>> RedLadderData;

        #endregion

        #region Setup

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;

            Instr = ScannerMgr.Instrument;
            DSPTrace = Instr.DSPTrace;
            DAQ = Instr.DAQ;
            RL = Instr.RedLaser;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        private void SetTestParams()
        {
            RedMonitor = 0x7F030183;
            // Samples per calibration buffer: 0x40000 is 262144.
            numMonitorPoints = 0x40000;

            // Writes to the report, so it depends on the report opened by SetupReport in Run.
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Test Params");

            HTLS.WriteLine(" ");
            HTLS.WriteReportResult("NumMonitorPoints: " + numMonitorPoints);

            Env.Report.WriteLine("-");
        }

        #endregion

        #region Run

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Red Laser Test A4: Ladder.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "RedLaser", "Ladder", "Red Laser Power Ladder Test");
            SetTestParams();

            try
            {
                AcquireData();

                ProcessData();

                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (Exception ex)
            {
                Env.ScriptResult = "Fail";
                string eMsg = string.Format("Exception Occurred: {0}", ex.Message);
                Env.Report.WriteLine(eMsg);
                HTLS.ExceptionOccurred = true;
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }

        #endregion

        #region public

        public void ProcessData()
        {
            // Reloads the CSV written at the end of AcquireData, so AcquireData must have run
            // first with the same output folder.
            RedLadderData = Stats.LoadCSV( outputFolder + RedDataFileName);
            PresentStats();
            AddCsvFileLinks();
        }

        public void PresentStats()
        {
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Laser Ladder Test Statistics");
            HTLS.WriteLine(" ");

            foreach (string key in RedLadderData.Keys)
            {
                // Column names are the powers' ToString output, so parsing them back gives watts;
                // with the same culture both ways, "0.015" returns 0.015 and is shown as 15 mw.
                double value = Convert.ToDouble( key );
                string laserStat = string.Format("Red Laser @{0} mw: ", value * 1000);
                HTLS.ReportBasicStats(laserStat, RedLadderData[key], "mw", 1, 3);
            }
        }

        public void AddCsvFileLinks()
        {
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Links to CSV Data Files");
            HTLS.WriteLine(" ");

            HTLS.InsertExplicitLink(RedDataFileName, "Red Laser Ladder Test CSV Data");
        }

        public void AcquireData()
        {
            // Cleared so a repeated call stores only this run's traces, keeping them aligned with
            // the fresh dataGuiNames list.
            RedPowerData.Clear();

            List<int> byteCodes = new List<int>();
            byteCodes.Add(RedMonitor);

            RL.Enable();

            List<string> dataGuiNames = new List<string>();

            DAQ.CalibBufferParams.BufferSize = numMonitorPoints;
            // Buffer size and decimation are set once before the loop and apply to every capture.
            DAQ.CalibBufferParams.DecimationRate = 0x0;        // No decimation

            DAQ.SetInputSwitch(UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPMonitor);
            foreach (double power in PowerLevels)
            {
                Env.Report.WriteLine("Ladder test @ " + (power * 1000) + " mw");
                dataGuiNames.Add(power.ToString());
                RL.SetPower(power);
                // The 5 second sleep after each power change comes before the capture, so each
                // trace is taken after the new setting.
                Env.Sleep(5000);

                DAQMonitorData DataAcquired = new DAQMonitorData();

                DAQ.AcquireCalibration(DataAcquired);

                // The red monitor code is attached to the acquired data before its channel is
                // pulled out by that same code.
                DataAcquired.byteCodes = byteCodes;
                HWTestLibSupport.DataContainer savedTrace = new HWTestLibSupport.DataContainer();
                savedTrace.StoreThis(DataAcquired.GetMonitorChannel(RedMonitor));
                RedPowerData.Add(savedTrace);
            }

            // The laser goes to standby before the file is written; the file holds one column per
            // power, with names in the same order as the stored traces.
            RL.Standby();
            HTLS.DumpTraceData(outputFolder + RedDataFileName, dataGuiNames.ToArray(), RedPowerData.ToArray());
        }

        #endregion
    }

    #endregion
}
