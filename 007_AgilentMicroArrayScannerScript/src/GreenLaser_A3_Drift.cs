/*
 * Runs a timed green laser power test and grades it by how much the power, averaged over
 * successive time buckets, varies across the run. Run first lets HTLS.SetupReport fill
 * outputFolder and then picks the duration from the test level. AcquireData logs three monitor
 * channels to a CSV in that folder while the laser is on, and ProcessData reads that CSV back.
 * ProcessDriftIntervalData splits the rows into buckets by time stamp, and PopulateRanges and
 * PopulateMeanValues turn those buckets into per-bucket means. The relative standard deviation of
 * the means, in percent, is then compared with a fixed limit; a stop request ends logging early
 * and skips the analysis.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.Script
{
    public class GreenLaser_A3_Drift
    {
        private ScriptEnvironment Env;
        private ScannerMgrClass ScannerMgr;
        private Instrument Instr;

        private GreenLaserClass GL;
        private StatusMonitorClass SM;

        HWTestLibSupport HTLS;
       
        /// <summary>
        /// Filled in by HTLS.SetupReport through its ref parameter; the CSV path is this string
        /// joined directly with LaserDrift, so any path separator has to come from the folder
        /// string itself.
        /// </summary>
        private string outputFolder = "";
        private string LaserDrift = "LaserDrift.csv";
        /// <summary>
        /// Channel codes handed to SM.Configure; AcquireData fills it with the external power,
        /// internal power and photodiode monitor channels.
        /// </summary>
        List<int> statusMonitors;
        private Dictionary<string, List<double>> LaserDriftData;

        Stopwatch SW;

        /// <summary>
        /// Standard deviation of the per-bucket external power means divided by their mean, in
        /// percent; compared with StdDevLaserDriftTolerance.
        /// </summary>
        double StdDevOfMeans;
        List<double> TimeIndexes;
        List<double> ExternalLaserPower;
        List<double> InternalLaserPower;
        /// <summary>
        /// IntervalStart and IntervalEnd are parallel lists of inclusive row indexes, one pair per
        /// time bucket.
        /// </summary>
        List<int> IntervalStart = new List<int>();
        List<int> IntervalEnd = new List<int>();
        List<double> ExternalLaserMeanIntervalData = new List<double>();
        List<double> InternalLaserMeanIntervalData = new List<double>();

        /// <summary>
        /// Setup the test
        /// </summary>
        public void Setup( ScriptEnvironment env, 
                           ScannerMgrClass scannerMgr )
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;

            //Prepare the subsystems
            GL = (GreenLaserClass)Instr.GreenLaser;
            SM = Instr.StatusMonitor;
            HTLS = new HWTestLibSupport( Instr.SerialNumber );
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;

            statusMonitors = new List<int>();

            SW = new Stopwatch();
        }

        int dataCollectionTime;
        /// <summary>
        /// Limit in percent; the result is Pass only when StdDevOfMeans is strictly below it, so
        /// 4.999 passes and 5.000 fails.
        /// </summary>
        double StdDevLaserDriftTolerance;
    
        private void SetTestParams()
        {
            // Level 1 logs for 240 s, level 2 for 900 s and level 3 for 3600 s; any other level
            // falls back to 240 s.
            switch ( Env.TestLevel )
            {
                case 1:
                    dataCollectionTime = 240;
                    break;

                case 2:
                    dataCollectionTime = 900;
                    break;

                case 3:
                    dataCollectionTime = 3600;
                    break;

                default:
                    dataCollectionTime = 240;
                    break;
            }
            StdDevLaserDriftTolerance = 5.0;
        }


        /// <summary>
        /// Run the scanner test
        /// </summary>
        public void Run()
        {  
            Env.Report.WriteLine( "-" );
            Env.Report.WriteLine( "- Green Laser Test A3: Drift." );
            Env.Report.WriteLine( "-" );

            // Must come before anything uses outputFolder, since it supplies the folder the CSV is
            // written to and read back from.
            HTLS.SetupReport( ref outputFolder, "GreenLaser", "Drift", "Green Laser Drift Test" );
            SetTestParams();

            HTLS.ReportSectionHeader( "Green Laser Drift Test" );
            HTLS.WriteReportResult( "" );

            HTLS.ReportSubSectionHeader( "Test Params" );
            HTLS.WriteReportResult( string.Format( "Data Collection Time: {0} sec", dataCollectionTime ) );

            try
            {
                HTLS.OpenSummaryCommentBlock();

                AcquireData();

                // After a stop the CSV covers only part of the run, so the analysis is skipped,
                // but the summary block is still closed below.
                if ( !Env.StopRequested )
                {
                    ProcessData();
                }

                HTLS.CloseSummaryCommentBlock();
              
                if ( Env.StopRequested )
                {
                    Env.Report.WriteLine( "Green Laser Drift Test aborted by user." );
                    Env.ScriptResult = "Aborted";
                    HWTestLibSupport.TestAborted = true;
                }
                else
                {
                    Env.ScriptResult = HTLS.testPassed ? HWTestLibSupport.Pass : HWTestLibSupport.Fail;
                }
            }
            catch ( Exception e )
            {
                Env.ScriptResult = HWTestLibSupport.Fail; 
                string msg = string.Format( "Exception Occurred: {0}", e.Message );
                Env.Report.WriteLine( msg );
                HTLS.ExceptionOccurred = true;
                // Rethrown after the result and exception flag are set; the finally block still
                // closes the report.
                throw;
            }
            finally
            {
                HTLS.CloseReport();
            }
        }

        /// <summary>
        /// Collect data for drift calculation.
        /// </summary>
        private void AcquireData()
        {

            //Add the monitor channels
            statusMonitors.Add( (int)UtilLib.Lexicon.Laser.GreenLaser.Power.ExternalPower );
            statusMonitors.Add( (int)UtilLib.Lexicon.Laser.GreenLaser.Power.InternalPower );
            statusMonitors.Add( (int)UtilLib.Lexicon.Monitor.LaserBoardStatus.LaserBoardStatusMonitors.Laser_PDMonitorGreen );

            //Enable lasers, power stabilization and turn lasers to max. rated power level
            GL.Enable();
            GL.SetPower();

            // Reset before Start so the elapsed time counts from this run and not from any earlier
            // use of the same Stopwatch.
            SW.Reset();
            SW.Start();

            // Starts logging the listed channels to outputFolder plus LaserDrift, the same path
            // ProcessData later loads.
            SM.Configure( statusMonitors, outputFolder + LaserDrift, 1 );

            // The time is checked only once per 5 s pass because of the sleep below, so logging
            // can run up to about 5 s past dataCollectionTime; a 240 s run ends somewhere near 240
            // to 245 s.
            while ( SW.Elapsed.TotalSeconds < dataCollectionTime )
            {
                if ( Env.StopRequested )
                {
                    break;
                }
                Env.Report.WriteLine(string.Format("Laser Drift Elapsed.TotalSeconds {0:F0} sec : Duration {1} sec",
                    SW.Elapsed.TotalSeconds, dataCollectionTime));
                Env.Sleep(5000);
            }

            //close csv file
            SM.CloseLogFile();
            
            //Standby lasers
            GL.Standby();
        }

        /// <summary>
        /// Data processing and analysis.
        /// </summary>
        private void ProcessData()
        {
            //Calculate drift from monitor data.
            LaserDriftData = Stats.LoadCSV(outputFolder + LaserDrift);

            ProcessDriftIntervalData(LaserDriftData);

            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Test Results");
            // The same value, limit and verdict are written twice, once to the detailed report and
            // once, with a shorter label, to the summary block opened in Run.
            HTLS.WriteReportResult(string.Format("{0} {1:F3} {2} [<{3} {2}][{4}]", 
                "Green Laser Drift StdDev:", 
                StdDevOfMeans,
                "%",
                StdDevLaserDriftTolerance,
                StdDevOfMeans < StdDevLaserDriftTolerance ? HWTestLibSupport.Pass : HWTestLibSupport.Fail));

            HTLS.WriteSummaryResult(string.Format("{0} {1:F3} {2} [<{3} {2}][{4}]",
                "Grn_Laser_Drift_StdDev:",
                StdDevOfMeans,
                "%",
                StdDevLaserDriftTolerance,
                StdDevOfMeans < StdDevLaserDriftTolerance ? HWTestLibSupport.Pass : HWTestLibSupport.Fail));

            PlotDriftData(LaserDriftData);
        }

        /// <summary>
        /// Partitions data into intervals bases on a time interval
        /// </summary>
        /// <param name="warmupData"></param>
        public void ProcessDriftIntervalData(Dictionary<string, List<double>> warmupData)
        {
            List<List<double>> externalLaserRangeData = new List<List<double>>();
            List<List<double>> internalLaserRangeData = new List<List<double>>();

            //Pick the columns from the supplied csv data.
            foreach (string key in warmupData.Keys)
            {
                // Columns are matched by substring, so any key containing the text is taken, and a
                // later matching key in enumeration order replaces an earlier one.
                if (key.Contains("TimeStamp"))
                {
                    TimeIndexes = warmupData[key];
                }

                if (key.Contains("ExternalPower"))
                {
                    ExternalLaserPower = warmupData[key];
                }

                if (key.Contains("InternalPower"))
                {
                    InternalLaserPower = warmupData[key];
                }
            }

            // Bucket boundary in the units of the TimeStamp column; it rises by one each time a
            // bucket closes.
            double threshold = 1.0;

            //Partition TimeIndexes into time intervals of threshold.
            IntervalStart.Add(0);

            // With time stamps 0.3, 0.8, 1.2, 1.7, 2.1, row 2 reaches 1, closes bucket 0..2, opens
            // one at 3 and raises the threshold to 2; row 4 reaches 2 and closes 3..4, and because
            // it is the last row no new bucket opens. Each crossing raises the threshold by only
            // one, so a gap of several units gives a run of one-row buckets.
            for (int i = 0; i < TimeIndexes.Count; i++)
            {
                if ((TimeIndexes[i] / threshold) >= 1)
                {
                    IntervalEnd.Add(i);
                    if (i < TimeIndexes.Count - 1)
                    {
                        IntervalStart.Add(i + 1);
                    }
                
                    threshold++;
                }
            }

            //Account for cases where next loop data isn't collected.
            if (IntervalEnd.Count < IntervalStart.Count)
            {
                // If the data ends before the next boundary, the open bucket is closed at the last
                // row; stamps 0.3, 0.8, 1.2, 1.7 give buckets 0..2 and 3..3.
                IntervalEnd.Add(TimeIndexes.Count - 1);
            }

            PopulateRanges(IntervalStart, IntervalEnd, ExternalLaserPower, externalLaserRangeData);
            PopulateRanges(IntervalStart, IntervalEnd, InternalLaserPower, internalLaserRangeData);

            PopulateMeanValues(ExternalLaserMeanIntervalData, externalLaserRangeData);
            PopulateMeanValues(InternalLaserMeanIntervalData, internalLaserRangeData);

            // The standard deviation of the per-bucket external power means, as a percent of their
            // mean. The internal means are computed but not used here.
            StdDevOfMeans = Stats.StdDev(ExternalLaserMeanIntervalData) / Stats.Mean(ExternalLaserMeanIntervalData.ToArray()) * 100;
        }

        /// <summary>
        /// Populates a list of lists based on start and end indexes to grab "ranges" from the 
        /// source data
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        public void PopulateRanges(List<int> start, List<int> end, List<double> src, List<List<double>> dst)
        {
            // dst[i] assumes dst starts empty, so each new list lands at index i; start and end
            // must have equal length with indexes inside src, or GetRange throws.
            for (int i = 0; i < start.Count; i++)
            {
                dst.Add(new List<double>());
                // The count is end - start + 1, so the sample at the end index is included and a
                // bucket with start == end holds one value.
                dst[i].AddRange(src.GetRange(start[i], (end[i] - start[i] + 1)));
            }
        }

        /// <summary>
        /// Calculates the mean of a list of lists. Results are appened to the dst list.
        /// </summary>
        /// <param name="dst"></param>
        /// <param name="srcData"></param>
        public void PopulateMeanValues(List<double> dst, List<List<double>> srcData)
        {
            // Means are appended in bucket order, so dst index i matches bucket i of srcData.
            for (int i = 0; i < srcData.Count; i++)
            {
                double val = Stats.Mean(srcData[i]);
                dst.Add(val);
            }
        }

        /// <summary>
        /// Makes plots of Drift Data.
        /// </summary>
        /// <param name="LaserDriftData"></param>
        public void PlotDriftData(Dictionary<string, List<double>> LaserDriftData)
        {
            HTLS.WriteLine(" ");
            HTLS.WriteLine(" ");
            HTLS.ReportSubSectionHeader("Data Plots");

            // Every column except one named exactly TimeStamp is plotted, in the dictionary's key
            // order, in volts for photodiode monitor columns and milliwatts otherwise.
            foreach (string key in LaserDriftData.Keys)
            {
                if (key != "TimeStamp")
                {
                    string units = "mW";

                    if (key.Contains("Laser_PDMonitor"))
                    {
                        units = "V";
                    }

                    List<double> monitorData = LaserDriftData[key];
                    if (monitorData.Count > 0)
                    {
                        HTLS.WriteLine(key);
                        HTLS.PlotData(monitorData.ToArray(), 10, 0, "", key, units);
                        HTLS.WriteLine(" ");
                    }
                }
            }
        }
    }
}
