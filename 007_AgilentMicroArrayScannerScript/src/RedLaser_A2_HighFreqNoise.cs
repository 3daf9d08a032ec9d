/*
 * Measures red laser high-frequency noise by capturing a large monitor buffer through the DAQ
 * calibration path and plotting the result in the HTLS report. Run sets up the report, then
 * SetTestParams fixes the buffer size that AcquireData needs. AcquireData enables the laser, waits
 * for stable power, captures and writes the data to the output folder, and returns the laser to
 * standby. ProcessData then prints the MonitorSummary.csv table, reads PSD_PD_red.txt, converts
 * each value to power and plots it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;

namespace Agilent.MicroArrayScanner.Script
{
    public class RedLaser_A2_HighFreqNoise
    {
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private RedLaserClass RL;
        // Define Systems an Subsystems being used
        private DAQClass DAQ;

        // Define supporting libraries
        private HWTestLibSupport HTLS;
        private string outputFolder = "";
        /// <summary>
        /// Monitor codes attached to the acquired data before it is written; AcquireData appends to
        /// this list on each call.
        /// </summary>
        private List<int> monitors = new List<int>();

        public RedLaser_A2_HighFreqNoise()
        { }
        /// <summary>
        /// Buffer length for the DAQ capture; zero until SetTestParams runs, which Run does before
        /// AcquireData.
        /// </summary>
        private int numMonitorPoints;

        //
        // SetTestParams()
        //
        private void SetTestParams()                        
        {
            numMonitorPoints = 4194304;                     // see  78314 Scanner Laser HFN Test PIP
            // Test Params summary Section
            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(string.Format("NumMonitorPoints: {0}", numMonitorPoints));
            Env.Report.WriteLine("-");
        }

        // Setup and Run are the two primary participants of all Agilent test
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            DAQ = Instr.DAQ;
            RL = Instr.RedLaser;
            // Our Version of the Report Class being Used.
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Red Laser Test A2: High Frequency Noise.");
            Env.Report.WriteLine("-");
            // use new HWTestLibSupport.SetupReport
            HTLS.SetupReport(ref outputFolder, "RedLaser", "HighFrequencyNoise", "Red Laser High Freq Noise Test");
            // Report Test Parameters
            SetTestParams();
            try
            {
                //Acquire the Data from the System: CYP_PCB v1.1.4.0 or Newer
                AcquireData();

                //Process the Data Collected
                ProcessData();
                
                // Only reached when acquisition and processing both return normally; the verdict
                // comes from whatever HTLS recorded.
                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (Exception e)
            {
                Env.ScriptResult = "Fail";
                string buffer = string.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(buffer);
                HTLS.ExceptionOccurred = true;
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }

        private void AcquireData()
        {
            // monitors only contains the Internal_Power_Monitor
            monitors.Add(2130903427);   // 0x7F040103  (0x7f << 24 | 0x4 << 16 | 0x01 << 8 | 0x3 << 0)        name:Laser_RedId0_PowerInternalPowerMw

            ((Lasers)RL).Enable();
            ((Lasers)RL).SetPower();
            ((Lasers)RL).WaitForPowerStable();

            // The FPGA Input mux is set here
            DAQ.CalibBufferParams.BufferSize = numMonitorPoints;                /* OUT */
            DAQ.CalibBufferParams.DecimationRate = 0x00;                        /* OUT */
            DAQ.SetInputSwitch(InputSwitchPositions.ISPMonitor);

            DAQMonitorData dData = new DAQMonitorData();
            DAQ.AcquireCalibration((DAQDataClass)dData);
            // byteCodes is set after AcquireCalibration and before OutputData, so the monitor list
            // is in place when the data is written.
            dData.byteCodes = monitors;
            ((DAQDataClass)dData).OutputData(outputFolder, true);
            ((Lasers)RL).Standby();
        }

        /// <summary>
        /// Expects PSD_PD_red.txt in outputFolder; LoadListData opens it directly, so a missing
        /// file throws and ends the test through Run's exception handler.
        /// </summary>
        private void ProcessData()
        {
            // Convert the Acquired Laser Noise
            PresentSummaryData("MonitorSummary.csv");

            // Bin to power conversion for the red laser
            //
            // 1) Read PSD_PD_red.txt into a list:
            List<double> psd_red_tmp = LoadListData(outputFolder + "PSD_PD_red.txt");

            // 2) Convert and Plot
            List<double> noisePower = new List<double>();

            // 2a) Convert
            double sampleValue = 0.0;
            foreach (double ub in psd_red_tmp)
            {
                sampleValue = ub;

                // Maps a value on 0 to 4095 linearly onto the offset to full-scale range: with
                // full scale 2.0 and offset 0.5, a value of 2047.5 gives 0.5 * 1.5 + 0.5 = 1.25,
                // then 1250 after the factor of 1000.
                sampleValue /= 4095.0;
                sampleValue *= (((Lasers)RL).LaserParams.ExternalPowerADCFullScale - ((Lasers)RL).LaserParams.ExternalPowerADCOffset);
                sampleValue += ((Lasers)RL).LaserParams.ExternalPowerADCOffset;

                sampleValue *= 1000;        // V --> mV
                noisePower.Add(sampleValue);
            }
            //2b) Plot
            PlotNoiseData(noisePower, "RedLaserNoise");
        }

        /// <summary>
        /// Splits the whole file on CRLF only and keeps the tokens that parse as double. Blank and
        /// non-numeric lines such as headers are dropped silently, so the result can be shorter
        /// than the line count, and a file with bare LF endings becomes a single token.
        /// </summary>
        public List<double> LoadListData(string fileName)
        {
            List<double> data = new List<double>();
            StreamReader sr = new StreamReader(fileName);
            string sData = sr.ReadToEnd();                        // data is string of interest
            string[] separator = { "\r\n" };
            string[] sTokens = sData.Split(separator, StringSplitOptions.RemoveEmptyEntries);
            foreach (string token in sTokens)
            {
                double value;
                if (double.TryParse(token, out value))
                {
                    data.Add(value);
                }
            }
            return data;
        }

        /// <summary>
        /// Writes one report line per CSV row with every column as name: value; writes nothing when
        /// the file is absent.
        /// </summary>
        public void PresentSummaryData(string fileName)
        {
            String buffer;
            
            if (File.Exists(outputFolder + fileName))
            {
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("High Frequency Noise Test Summary");

            Dictionary<string, List<double>> monitorList = Stats.LoadCSV(outputFolder + fileName);
            Dictionary<string, List<string>> monitorTable = Stats.LoadCSVTable(outputFolder + fileName);
            string firstKey = string.Empty;
            // Get numSamples
            foreach (string key in monitorTable.Keys)
            {
                firstKey = key;
                break;
            }
            // The row count comes from the first column, so every column is assumed to have at
            // least that many entries.
            int count = monitorTable[firstKey].Count;
            for (int index = 0; index < count; index++)
            {
                buffer = string.Empty;
                foreach (string key in monitorTable.Keys)
                {
                    // Cells containing a dot are shown from the numeric load with two decimals and
                    // other cells verbatim; this relies on LoadCSV and LoadCSVTable returning rows
                    // in the same order.
                    if (monitorList[key].Count > 0 && monitorTable[key][index].Contains("."))
                    {
                        buffer += string.Format("{0}: {1:F2}&nbsp;&nbsp;", key, monitorList[key][index]);
                    }
                    else
                    {
                        buffer += string.Format("{0}: {1}&nbsp;&nbsp;", key, monitorTable[key][index]);
                    }
                }
                HTLS.WriteLine(buffer);
            }
            HTLS.WriteLine(" ");
            }
        }

        /// <summary>
        /// The section header is always written, but the plot appears only when there is data;
        /// OverSamplingRate is passed to PlotData unchanged.
        /// </summary>
        public void PlotNoiseData(List<double> LaserNoiseData, string dataName)
        {
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Data Plots");
            double OverSamplingRate = 312500.0;
            if (LaserNoiseData.Count > 0)
            {
                HTLS.WriteLine(dataName);
                HTLS.PlotData(LaserNoiseData.ToArray(), OverSamplingRate, 0, "", dataName, "mW");
                HTLS.WriteLine(" ");
            } 
        }

    }
}
