/*
 * Measures green laser high-frequency noise. AcquireData brings the laser to stable power and
 * captures numMonitorPoints DAQ calibration samples on the monitor input. It tags them with one
 * monitor byte code and writes them to the report folder. ProcessData then shows
 * MonitorSummary.csv as text lines and reads PSD_PD_green.txt from that folder. It scales those
 * counts to milliwatts with the laser's ADC parameters and plots them. Run marks the script Fail
 * and rethrows on any exception, and it always closes the report.
 */
namespace Agilent.MicroArrayScanner.Script
{
  using System;
  using System.IO;
  using System.Collections.Generic;
    using Agilent.MicroArrayScanner.SystemLib;
    using Agilent.MicroArrayScanner.SubSysLib;
  using Agilent.MicroArrayScanner.UtilLib;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition;


    public class GreenLaser_A2_HighFreqNoise
    {
        ScriptEnvironment Env;
        ScannerMgrClass ScannerMgr;
        Instrument Instr;
        GreenLaserClass GL;
        DAQClass DAQ;

        HWTestLibSupport HTLS;

        private string outputFolder = "";
        List<int> monitors = new List<int>();
        /// <summary>
        /// Set in SetTestParams; 4194304 is 2^22 points.
        /// </summary>
        private int numMonitorPoints;

        /// <summary>
        /// Writes to the report, so it has to run after SetupReport has opened it.
        /// </summary>
        private void SetTestParams()
        {
            numMonitorPoints = 4194304;

            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteReportResult(string.Format("NumMonitorPoints: {0}", numMonitorPoints));

            Env.Report.WriteLine("-");

        }

        #region IScript Members

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            DAQ = Instr.DAQ;
            GL = Instr.GreenLaser;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;

        }

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- Green Laser Test A2: High Frequency Noise.");
            Env.Report.WriteLine("-");


            HTLS.SetupReport(ref outputFolder, "GreenLaser", "HighFrequencyNoise", "Green Laser High Freq Noise Test");

            SetTestParams();

            try
            {
                AcquireData();
                ProcessData();

                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (Exception e)
            {
                Env.ScriptResult = "Fail";
                string s = string.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(s);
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
            monitors.Add(0x7F030182);

            GL.Enable();
            GL.SetPower();
            // Waits for stable power, so the capture does not include the laser settling.
            GL.WaitForPowerStable();

            // Sets the buffer size and decimation before the input switch and the capture, so the
            // capture uses them.
            DAQ.CalibBufferParams.BufferSize = numMonitorPoints;
            DAQ.CalibBufferParams.DecimationRate = 0;
            DAQ.SetInputSwitch(Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPMonitor);

            DAQMonitorData monitorData = new DAQMonitorData();

            DAQ.AcquireCalibration(monitorData);

            // The byte codes are attached after the capture and before OutputData, which writes
            // the files that ProcessData reads.
            monitorData.byteCodes = monitors;

            monitorData.OutputData(outputFolder, true);

            // Standby comes only after the data has been written out.
            GL.Standby();

        }

        private void ProcessData()
        {

            PresentSummaryData("MonitorSummary.csv");

            // Reads numbers from the output folder, one per line.
            List<double> LaserData = LoadListData(outputFolder + "PSD_PD_green.txt"); // PSD_PD_green.txt

            List<double> GreenLaserNoiseData = new List<double>();
            double tempVal = 0;
            foreach (double d in LaserData)
            {
                tempVal = d;
                // Maps a count from 0 to 4095 onto the offset-to-full-scale range, then multiplies
                // by 1000. Example: 2047.5 counts with a full scale of 4 and an offset of 0 give
                // 2.0, then 2000.
                tempVal = tempVal / 4095.0;
                tempVal = tempVal * (GL.LaserParams.ExternalPowerADCFullScale - GL.LaserParams.ExternalPowerADCOffset);
                tempVal = tempVal + GL.LaserParams.ExternalPowerADCOffset;
                tempVal *= 1000;
                GreenLaserNoiseData.Add(tempVal);
            }

          PlotNoiseData(GreenLaserNoiseData, "GreenLaserNoise");
        }

        public List<double> LoadListData(string fileName)
        {
            List<double> returnValue = new List<double>();
            StreamReader sr = new StreamReader(fileName);
            string lines = sr.ReadToEnd();

            string[] delim = { "\r\n" };

            // Splits only on CRLF; lines that do not parse as a double are dropped.
            string[] results = lines.Split(delim, StringSplitOptions.RemoveEmptyEntries);

            foreach (string s in results)
            {
                double outVal;
                if (double.TryParse(s, out outVal))
                { returnValue.Add(outVal); }
            }

            return returnValue;
        }

        public void PresentSummaryData(string fileName)
        {
            // Nothing is written if the summary file is absent.
            if (File.Exists(outputFolder + fileName))
            {
                HTLS.WriteLine(" ");
                HTLS.ReportSubSectionHeader("High Frequency Noise Test Summary");

                // The same CSV is loaded twice: as numbers for formatting and as text for raw
                // display and for spotting a decimal point.
                Dictionary<string, List<double>> MonitorDataDouble = Stats.LoadCSV(outputFolder + fileName);
                Dictionary<string, List<string>> MonitorDataString = Stats.LoadCSVTable(outputFolder + fileName);

                string firstKey = string.Empty;
                foreach (string key in MonitorDataString.Keys)
                {
                    firstKey = key;
                    break;

                }

                // The row count is taken from the first column, so every column is expected to
                // have at least that many rows.
                int maxCount = MonitorDataString[firstKey].Count;
                for (int i = 0; i < maxCount; i++)
                {
                    string lineString = string.Empty;
                    foreach (string key in MonitorDataString.Keys)
                    {
                        // Columns with numeric data that contain a "." print with two decimals;
                        // any other value prints as its raw text.
                        if (MonitorDataDouble[key].Count > 0) // if data is double/float
                        {
                            if (MonitorDataString[key][i].Contains(".")) // if data os double/float (vibration readings) 
                            {
                                lineString += string.Format("{0}: {1:F2}&nbsp;&nbsp;", key, MonitorDataDouble[key][i]);
                            }
                            else // (Temperatures, etc.)
                            {
                                lineString += string.Format("{0}: {1}&nbsp;&nbsp;", key, MonitorDataString[key][i]);
                            }
                        }
                        else
                        {
                            lineString += string.Format("{0}: {1}&nbsp;&nbsp;", key, MonitorDataString[key][i]);
                        }
                    }

                    HTLS.WriteLine(lineString);
                }
                HTLS.WriteLine(" ");
            }
        }

        public void PlotNoiseData(List<double> LaserNoiseData, string dataName)
        {
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Data Plots");


          // magic number - samplingFreq
            double samplingFreq = 312500;

            // The plot section header is still written when there is no data; only the plot is
            // skipped.
            if (LaserNoiseData.Count > 0)
            {
                HTLS.WriteLine(dataName);
                HTLS.PlotData(LaserNoiseData.ToArray(), samplingFreq, 0, "", dataName, "mW");
                HTLS.WriteLine(" ");
            }

        }

    #endregion

    }
}
