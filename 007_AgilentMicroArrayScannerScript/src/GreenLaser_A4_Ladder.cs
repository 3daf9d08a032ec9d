/*
 * Steps the green laser through five power settings, captures a block of one monitor channel at
 * each setting through the DAQ calibration buffer, and reports basic statistics for each setting.
 * AcquireData writes all blocks to a CSV, using each power value as a column header. ProcessData
 * reads that file back, and PresentStats turns each header into a number again for its label.
 * SetTestParams must run before AcquireData, because it sets the channel code and buffer size that
 * AcquireData uses.
 */
using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class GreenLaser_A4_Ladder
    {
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;

        private GreenLaserClass GL;
        private DSPTraceClass DSPTrace;
        private DAQClass DAQ;

        HWTestLibSupport HTLS;

        private string outputFolder = "";
        private string GreenDataFileName = "GreenLaserLadderData.csv";
        /// <summary>
        /// Values are in watts: the report multiplies them by 1000 and labels them mw, so 0.001
        /// shows as 1 mw and 0.015 as 15 mw. Each value's ToString also becomes a CSV column
        /// header.
        /// </summary>
        private double[] PowerLevels = { 0.001, 0.003, 0.005, 0.010, 0.015 };

        // Green PMT data
        int GreenMonitor;
        int numMonitorPoints;

        /// <summary>
        /// One container per power level in PowerLevels order; AcquireData clears it first, so a
        /// repeated run starts from an empty list.
        /// </summary>
        List<HWTestLibSupport.DataContainer> GreenPowerData = new List<HWTestLibSupport.DataContainer>();

        private Dictionary<string, List<double>> GreenLadderData;

        /// <summary>
        /// Set the test params
        /// </summary>
        private void SetTestParams()
        {
            GreenMonitor = 0x7F030182;
            // 1024 * 256 = 262144 samples are captured at each power level.
            numMonitorPoints = 1024 * 256;

            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteLine(" ");
            HTLS.WriteReportResult(string.Format("NumMonitorPoints: {0}", numMonitorPoints));
            Env.Report.WriteLine("-");
        }

        /// <summary>
        /// Setup the test
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;

            //Prepare the subsystems
            DSPTrace = Instr.DSPTrace;
            DAQ = Instr.DAQ;

            //Prepare the subsystems
            GL = (GreenLaserClass)Instr.GreenLaser;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        /// <summary>
        /// Run the scanner test
        /// </summary>
        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Green Laser Test A4: Ladder.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "GreenLaser", "Ladder", "Green Laser Power Ladder Test");
            // Sets GreenMonitor and numMonitorPoints, which AcquireData needs, and writes the
            // parameter section only after SetupReport has created the report.
            SetTestParams();

            try
            {
                AcquireData();

                // ProcessData reads the CSV that AcquireData has just written, so this order is
                // required.
                ProcessData();
                Env.ScriptResult = HTLS.testPassed ? HWTestLibSupport.Pass : HWTestLibSupport.Fail;
            }
            catch (Exception e)
            {
                Env.ScriptResult = HWTestLibSupport.Fail;
                string msg = string.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(msg);
                HTLS.ExceptionOccurred = true;
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
 
        }

        /// <summary>
        /// Analyze the results
        /// </summary>
        public void ProcessData()
        {
            GreenLadderData = Stats.LoadCSV(outputFolder + GreenDataFileName);
            PresentStats();
            AddCsvFileLinks();
        }

        /// <summary>
        /// Presents Stats
        /// </summary>
        public void PresentStats()
        {
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Laser Ladder Test Statistics");
            HTLS.WriteLine(" ");

            foreach (string key in GreenLadderData.Keys)
            {
                double numKey = Convert.ToDouble(key);
                string message = string.Format("Green Laser @{0} mw: ", numKey*1000);
                HTLS.ReportBasicStats(message, GreenLadderData[key], "mw", 1, 3);
            }

        }

        /// <summary>
        /// Adds relative links to csv files.
        /// </summary>
        public void AddCsvFileLinks()
        {
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Links to CSV Data Files");
            HTLS.WriteLine(" ");
            HTLS.InsertExplicitLink(
               GreenDataFileName,
               "Green Laser Ladder Test CSV Data");
        }

        public void AcquireData()
        {
            GreenPowerData.Clear();

            // Green PMT data container
            List<int> bytecodes = new List<int>();
            bytecodes.Add(GreenMonitor);

            // Enable lasers, power stabilization and turn lasers to max. rated power level
            GL.Enable();
            List<string> Headers = new List<string>();

            // The buffer settings are applied once, before the loop, and hold for every capture.
            DAQ.CalibBufferParams.BufferSize = numMonitorPoints;
            DAQ.CalibBufferParams.DecimationRate = 0;

            DAQ.SetInputSwitch( UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPMonitor );

            // At each level the laser gets 5 s to settle before the DAQ capture.
            foreach (double powerLevel in PowerLevels)
            {
                Env.Report.WriteLine(string.Format("Ladder test @ {0} mw", powerLevel * 1000));
                Headers.Add(powerLevel.ToString());

                GL.SetPower(powerLevel);
                Env.Sleep(5000);

                DAQMonitorData mondata = new DAQMonitorData();

                DAQ.AcquireCalibration(mondata);

                // byteCodes is assigned after the capture and before GetMonitorChannel looks up
                // the channel by the same code.
                mondata.byteCodes = bytecodes;

                HWTestLibSupport.DataContainer tempContainer = new HWTestLibSupport.DataContainer();
                tempContainer.StoreThis(mondata.GetMonitorChannel
                                       ( GreenMonitor ) );
                GreenPowerData.Add(tempContainer);
            }

            //Standby laser
            GL.Standby();

            // Headers and GreenPowerData are filled in the same loop, so CSV column k holds the
            // samples for PowerLevels[k]; the file is written after the laser is put in standby.
            HTLS.DumpTraceData(outputFolder + GreenDataFileName, Headers.ToArray(), GreenPowerData.ToArray());
        }
    }
}
