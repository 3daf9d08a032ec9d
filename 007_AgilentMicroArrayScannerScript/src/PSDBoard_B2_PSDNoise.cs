/*
 * Captures two PSD monitor channels in one DAQ calibration buffer and checks each channel's mean
 * offset and standard deviation, in counts, against upper limits. Run opens the report, which
 * fills outputFolder by ref, then sets the parameters and limits and registers the codes.
 * AcquireData saves the channels to MonitorData.csv, headed by their codes. ProcessData reloads
 * that file, finds each column by code text and reports the results. Every code in monitors needs
 * a matching limits entry. On an exception the result becomes Fail and the exception is rethrown,
 * and the finally block closes the report in both outcomes.
 */
using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.Script
{
	public class PSDBoard_B2_PSDNoise
	{
		ScriptEnvironment		Env;
		ScannerMgrClass			ScannerMgr;
		Instrument				Instr;

		DAQClass				DAQ;
		DAQMonitorData			monitorData;

		HWTestLibSupport		HTLS;
		ScannerLexicon			Lex	= ScannerLexicon.Instance;

		int 					numMonitorPoints;

		string 					outputFolder		= "";
		string					MonitorDataFileName	= "MonitorData.csv";

		Dictionary<int, double[]>	limits				= new Dictionary<int, double[]>();
		List<int>					monitors			= new List<int>(); 


		public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
		{
			Env = env;
			ScannerMgr = scannerMgr;
			Instr = ScannerMgr.Instrument;
			DAQ = Instr.DAQ;

			monitorData = new DAQMonitorData();
			HTLS = new HWTestLibSupport(Instr.SerialNumber);
			HTLS.Make = Instr.Make;
			HTLS.Model = Instr.Model;
		}

		private void SetTestParams()
		{
			// 2^20 samples, requested as the capture buffer size in AcquireData.
			numMonitorPoints = 1048576;

			HTLS.ReportSectionHeader("Test Params");
			HTLS.WriteReportResult(string.Format("NumMonitorPoints: {0}", numMonitorPoints));
		}

		private void SetTestLimits()
		{
			// Each pair is {offset maximum, noise maximum}; ProcessData reads index 0 and index 1.
			limits.Add(2130903428, new double[2] { 50.0, 20.0 });
			limits.Add(2130903429, new double[2] { 50.0, 20.0 });
		}

		public void Run()
		{
			Env.Report.WriteLine("-");
			Env.Report.WriteLine("- PSD Board Test B1: PSD Noise.");
			Env.Report.WriteLine("-");

			HTLS.SetupReport(ref outputFolder, "PSDBoard", "PSDNoise", "PSD Board PSD Noise");

			SetTestParams();
			// Dictionary.Add throws on a repeated key, so this instance supports only one Run.
			SetTestLimits();

			monitors.Add(2130903428);
			monitors.Add(2130903429);

			try
			{
				Env.Report.WriteLine("Running PSD noise test...");

				HTLS.OpenSummaryCommentBlock();

				AcquireData();
				ProcessData();

				HTLS.CloseSummaryCommentBlock();

				// Pass or Fail is taken from HTLS.testPassed, not from the offset and noise flags
				// computed in ProcessData.
				Env.ScriptResult = (HTLS.testPassed) ? "Pass" : "Fail";
			}
			catch (Exception e)
			{
				Env.ScriptResult = "Fail";

				string str = string.Format("Exception Occurred: {0}", e.Message);
				Env.Report.WriteLine(str);
				HTLS.ExceptionOccurred = true;
				// The exception is rethrown after being recorded; the summary comment block is not
				// closed on this path, though the report still is.
				throw;
			}
			finally
			{
				HTLS.CloseReport();
			}
		}

		private void AcquireData()
		{
			HWTestLibSupport.DataContainer container;
			List<HWTestLibSupport.DataContainer> containerList = new List<HWTestLibSupport.DataContainer>();
			List<string> headers = new List<string>();

			DAQ.CalibBufferParams.BufferSize = numMonitorPoints;
			DAQ.CalibBufferParams.DecimationRate = 0;

			DAQ.SetInputSwitch(Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPMonitor);
			DAQ.AcquireCalibration(monitorData);

			// The channel codes are set after the capture and before OutputData, so the output
			// step sees them.
			monitorData.byteCodes = monitors;
			monitorData.OutputData(outputFolder, true);

			foreach (int m in monitors)
			{
				double[] daqData = monitorData.GetMonitorChannel(m);

				headers.Add(m.ToString());

				container = new HWTestLibSupport.DataContainer();
				container.StoreThis(daqData);
				containerList.Add(container);
			}

			// The headers are the codes as decimal text, matching the keys ProcessData uses on the
			// reloaded table.
			HTLS.DumpTraceData(MonitorDataFileName, headers.ToArray(), containerList.ToArray());
		}

		private void ProcessData()
		{
			double[] daqData;
			double fInterval = 1.6000000000000003e-05;

			Dictionary<string, List<double>> MonitorData = Stats.LoadCSV(outputFolder + MonitorDataFileName);

			foreach (int m in monitors)
			{
				daqData = MonitorData[m.ToString()].ToArray();

				double mean = Stats.Mean(daqData);
				double noise = Stats.StdDev(daqData);

				double offsetMax = limits[m][0];
				double noiseMax = limits[m][1];

				// Both tests are strict upper bounds: a mean of 49.999 passes, 50.0 fails, and any
				// negative mean passes.
				bool offsetTest = mean < offsetMax;
				bool noiseTest = noise < noiseMax;

				// This header is emitted inside the loop, once for each monitor.
				HTLS.ReportSectionHeader("PSD Noise Test");
				HTLS.ReportSubSectionHeader(ScannerLexicon.Instance[m].ParamName);
				HTLS.WriteReportResult(string.Format("Pts: {0}", daqData.Length));

				HTLS.WriteReportResult(string.Format("Offset: {0:0.000} cts [< {1:0.00} cts] [{2}]", mean, offsetMax, offsetTest ? "Pass" : "Fail"));
				HTLS.WriteSummaryResult(string.Format("{0}_Offset: {1:0.000} cts [{2:0.00} cts] [{3}]", Lex[m].ParamName, mean, offsetMax, offsetTest ? "Pass" : "Fail"));

				HTLS.WriteReportResult(string.Format("Noise: {0:0.000} cts [< {1:0.00} cts] [{2}]", noise, noiseMax, noiseTest ? "Pass" : "Fail"));
				HTLS.WriteSummaryResult(string.Format("{0}_Noise: {1:0.000} cts [< {2:0.00} cts] [{3}]", Lex[m].ParamName, noise, noiseMax, noiseTest ? "Pass" : "Fail"));

				// 1.0 / fInterval is about 62500 and is passed to PlotData alongside the samples.
				HTLS.PlotData(daqData, 1.0 / fInterval, 0, "", Lex[m].ParamName, "volts");
			}
		}
	}
}
