/*
 * Measures drift of both PMT high-voltage supplies. Run sets both PMTs to 400 V, has the status
 * monitor log two monitor channels to HvMonitorData.txt for an hour, then reloads that file.
 * CreateDataGroups splits each column into fixed-size intervals, sized from the first column's
 * values, and averages each interval. PublishStats copies the full raw columns, plots the raw and
 * mean series for each colour, and writes stats and file links to the report. The per-colour lists
 * and interval dictionaries are instance fields that these methods fill in order, so AcquireData
 * must finish before ProcessData, and CreateDataGroups must run before PublishStats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.Script;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.DataProcLib;

namespace Agilent.MicroArrayScanner.Script
{
    /// <summary>
    /// Test B3: PMT Board HV Power Supply Drift.
    /// </summary>
    public class PMTBoard_B3_HVPowerSupplyDrift
    {
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;
        private StatusMonitorClass SM;
        private DSPTraceClass DSPTrace;
        private GreenChannelClass GC;
        private RedChannelClass RC;
        private HWTestLibSupport HTLS;
        private ScannerLexicon Lex = ScannerLexicon.Instance;

        public PMTBoard_B3_HVPowerSupplyDrift()
        {
        }

        /// <summary>
        /// Caches the instrument, status monitor, trace and both channel objects, and builds the
        /// report helper from the serial number, make and model.
        /// </summary>
        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;
            SM = Instr.StatusMonitor;
            DSPTrace = Instr.DSPTrace;
            GC = Instr.GreenChannel;
            RC = Instr.RedChannel;
            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        List<int> monitors;
        int numMonitorPoints;
        int DataCollectionInterval;
        int DataSampleInterval;
        Dictionary<string, List<double>> MonitorData;
        private void SetTestParams()
        {
            // This reported value is separate from the count that CreateDataGroups derives from
            // the loaded file.
            numMonitorPoints = 65536;

            //Collect data for 60 minutes with a sample rate of once every half minute.
            DataCollectionInterval = 60;
            // Sample interval in seconds; CreateDataGroups uses it as the time span that sizes
            // each averaging group.
            DataSampleInterval = 30;

            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Test Params");
            HTLS.WriteLine(" ");
            HTLS.WriteReportResult(string.Format("NumMonitorPoints: {0}", numMonitorPoints));
            HTLS.WriteReportResult(string.Format("Data Collection Interval: {0} min.", DataCollectionInterval));
            HTLS.WriteReportResult(string.Format("Data Sample Interval: {0} sec.", DataSampleInterval));
        }

        string outputFolder = "";
        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- PMT Board Test B3: HV Power Supply Drift.");
            Env.Report.WriteLine("-");
            //Setup debug, report, and raw data file 
            HTLS.SetupReport(ref outputFolder, "PMTBoard", "HVPowerSupplyDrift", "PMT Board HV Power Supply Drift Report");

            SetTestParams();

            // These are the two monitor IDs passed to the status monitor when logging starts.
            monitors = new List<int>();
            monitors.Add(2139226507);
            monitors.Add(2139226505);

            try
            {
                HTLS.OpenSummaryCommentBlock();

                Env.Report.WriteLine("Running HV power supply drift test...");
                // Re-reads the instrument and its status monitor from the manager before
                // acquisition.
                Instr = ScannerMgr.Instrument;
                SM = Instr.StatusMonitor;
                AcquireData();
                // Reads back the same file that AcquireData logged to, so the two paths must stay
                // identical.
                ProcessData(outputFolder + "HvMonitorData.txt");

                HTLS.WriteSummaryResult(string.Format("RedHvDrift: HV Drift Test [{0}]", RedDriftPass ? "Pass" : "Fail"));
                HTLS.WriteSummaryResult(string.Format("GrnHvDrift: HV Drift Test [{0}]", GreenDriftPass ? "Pass" : "Fail"));

                HTLS.CloseSummaryCommentBlock();

                Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
            }
            catch (Exception e)
            {
                Env.ScriptResult = "Fail";
                string exception = string.Format("Exception Occurred: {0}", e.Message);
                Env.Report.WriteLine(exception);
                HTLS.ExceptionOccurred = true;
                throw;
            }
            finally
            {
                // Closes the report whether or not the test threw; the exception itself is
                // rethrown above.
                HTLS.CloseReport();
            }
        }

        /// <summary>
        /// CreateDataGroups and PublishStats fill these fields and nothing clears them.
        /// Dictionary.Add throws on an existing key, so CreateDataGroups can run only once per
        /// instance.
        /// </summary>
        Dictionary<int, List<double>> RedMonitorDataIntervals = new Dictionary<int, List<double>>();
        Dictionary<int, List<double>> GreenMonitorDataIntervals = new Dictionary<int, List<double>>();
        List<double> RedMonitorMeanData = new List<double>();
        List<double> GreenMonitorMeanData = new List<double>();
        List<double> MonitorMeanTimestampData = new List<double>();
        List<double> TimeStampRawDriftData = new List<double>();
        List<double> RedRawDriftData = new List<double>();
        List<double> GreenRawDriftData = new List<double>();

        public void AcquireData()
        {
            // Both PMTs go to 400 V, with a 5 s settle before logging starts.
            GC.SetPMTVoltage(400.0);
            RC.SetPMTVoltage(400.0);
            Env.Report.WriteLine("Setting PMT voltage to 400v.");
            Env.Sleep(5000);

            SM.Configure(monitors, outputFolder + "HvMonitorData.txt", 1);

            // 120 waits of 30 s give 60 minutes. At i = 0 the report shows 60 minutes, at i = 1 it
            // shows 59 minutes and 30 seconds, and at i = 119 it shows 0 minutes and 30 seconds.
            for (int i = 0; i < (2 * DataCollectionInterval); i++)
            {
                int miniutesRemaining = (DataCollectionInterval - (i / 2));
                if (i % 2 == 0)
                {
                    Env.Report.WriteLine(string.Format("Collecting Data: {0} minutes to go.", miniutesRemaining));
                }
                else
                {
                    Env.Report.WriteLine(string.Format("Collecting Data: {0} minutes and 30 seconds to go.", miniutesRemaining - 1));
                }
                Env.Sleep(30000);
            }

            SM.CloseLogFile();
        }

        public void ProcessData(string fileName)
        {
            CreateDataGroups(fileName);
            PublishStats();
        }

        public void PublishStats()
        {
            string[] redMeasurements = { "Red PMT Voltage" };
            string[] greenMeasurements = { "Green PMT Voltage" };

            foreach (string MonitorItem in MonitorData.Keys)
            {
                // Keys are sorted by substring with the timestamp test first, so a key containing
                // both "TimeStamp" and a colour name counts as timestamp. Keys matching none of
                // the three are ignored.
                if (MonitorItem.Contains("TimeStamp"))
                {
                    // GetRange over the whole list copies every sample, including any beyond the
                    // last full interval that the mean data leaves out.
                    TimeStampRawDriftData.AddRange(MonitorData[MonitorItem].GetRange(0, MonitorData[MonitorItem].Count));
                }
                else if (MonitorItem.Contains("Red"))
                {
                    RedRawDriftData.AddRange(MonitorData[MonitorItem].GetRange(0, MonitorData[MonitorItem].Count));
                }
                else if (MonitorItem.Contains("Green"))
                {
                    GreenRawDriftData.AddRange(MonitorData[MonitorItem].GetRange(0, MonitorData[MonitorItem].Count));
                }
            }

            Stats.Plot(TimeStampRawDriftData.ToArray(), RedRawDriftData.ToArray(), outputFolder + "RedHvRawDriftData", "sec", "volts", redMeasurements, false, false); ;
            Stats.Plot(TimeStampRawDriftData.ToArray(), GreenRawDriftData.ToArray(), outputFolder + "GreenHvRawDriftData", "sec", "volts", greenMeasurements, false, false); ;
            // The mean plots use the first timestamp of each interval as the x value for that
            // interval's mean.
            Stats.Plot(MonitorMeanTimestampData.ToArray(), RedMonitorMeanData.ToArray(), outputFolder + "RedHvMeanDriftData", "sec", "volts", redMeasurements, false, false); ;
            Stats.Plot(MonitorMeanTimestampData.ToArray(), GreenMonitorMeanData.ToArray(), outputFolder + "GreenHvMeanDriftData", "sec", "volts", greenMeasurements, false, false); ;

            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("HV Power Supply Drift Test");
            HTLS.WriteLine(" ");
            HTLS.ReportMediumStats("RedLaser Raw HV Drift Test", RedRawDriftData, "v", 1.0, 3);
            HTLS.ReportMediumStats("GreenLaser Raw HV Drift Test", GreenRawDriftData, "v", 1.0, 3);
            HTLS.ReportMediumStats("RedLaser Mean HV Drift Test", RedMonitorMeanData, "v", 1.0, 3);
            HTLS.ReportMediumStats("GreenLaser Mean HV Drift Test", GreenMonitorMeanData, "v", 1.0, 3);
            HTLS.WriteLine(" ");
            // These base names must match those given to Stats.Plot above, so the links point at
            // the written files.
            HTLS.InsertLinkForPlotFiles("RedHvRawDriftData", "RedLaser HV Raw Drift Test CSV Data", "RedLaser HV Raw Drift Test EMF Plot");
            HTLS.InsertLinkForPlotFiles("GreenHvRawDriftData", "GreenLaser HV Raw Drift Test CSV Data", "GreenLaser HV Raw Drift Test EMF Plot");
            HTLS.InsertLinkForPlotFiles("RedHvMeanDriftData", "RedLaser HV Drift Mean Test CSV Data", "RedLaser HV Mean Drift Test EMF Plot");
            HTLS.InsertLinkForPlotFiles("GreenHvMeanDriftData", "GreenLaser HV Mean Drift Test CSV Data", "GreenLaser HV Mean Drift Test EMF Plot");
        }

        bool RedDriftPass = true;
        bool GreenDriftPass = true;

        public void CreateDataGroups(string fileName)
        {
            // The first key the dictionary enumerates serves as the reference column for sizing
            // intervals.
            MonitorData = Stats.LoadCSV(fileName);
            int numMonitorPoints = 0;
            string testKey = string.Empty;

            foreach (string monitorKey in MonitorData.Keys)
            {
                testKey = monitorKey;
                break;
            }
            numMonitorPoints = MonitorData[testKey].Count; ;
            double sampleInterval = Convert.ToDouble(DataSampleInterval);
            int intervalCount = 0;
            // Forcing the first reference value to 0 makes the scan below advance at least once.
            // That keeps intervalCount at 1 or more, so the division that follows is never by
            // zero. The column must hold at least one value.
            MonitorData[testKey][0] = 0.0;

            // Counts the leading values below the sample interval. With values 0, 10, 20, 30, ...
            // and a 30 s interval, the scan stops at index 3, so intervalCount is 3.
            for (; MonitorData[testKey][intervalCount] < sampleInterval && intervalCount < numMonitorPoints; intervalCount++) ;

            // Integer division drops a partial tail: 100 values in groups of 3 give 33 intervals
            // and leave the last value out of the means.
            int totalIntervals = numMonitorPoints / intervalCount;

            foreach (string MonitorItem in MonitorData.Keys)
            {
                if (MonitorItem.Contains("TimeStamp"))
                {
                    for (int i = 0; i < totalIntervals; i++)
                    {
                        MonitorMeanTimestampData.Add(MonitorData[MonitorItem][i * intervalCount]);
                    }
                }
                else if (MonitorItem.Contains("Red"))
                {
                    for (int i = 0; i < totalIntervals; i++)
                    {
                        // Interval i covers values from i*intervalCount up to but excluding
                        // (i+1)*intervalCount, which stays within the list for every i below
                        // totalIntervals.
                        RedMonitorDataIntervals.Add(i, MonitorData[MonitorItem].GetRange(i * intervalCount, intervalCount));
                    }
                }
                else if (MonitorItem.Contains("Green"))
                {
                    for (int i = 0; i < totalIntervals; i++)
                    {
                        GreenMonitorDataIntervals.Add(i, MonitorData[MonitorItem].GetRange(i * intervalCount, intervalCount));
                    }
                }
            }

            for (int i = 0; i < totalIntervals; i++)
            {
                // If the file lacks a red or a green column, that colour's dictionary has no key
                // i, and this lookup throws KeyNotFoundException.
                RedMonitorMeanData.Add(Stats.Mean(RedMonitorDataIntervals[i]));
                GreenMonitorMeanData.Add(Stats.Mean(GreenMonitorDataIntervals[i]));
            }
        }

      

    }
}
