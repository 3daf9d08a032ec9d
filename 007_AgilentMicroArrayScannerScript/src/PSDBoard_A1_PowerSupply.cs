/*
 * Measures four monitor channels on the PSD board, checking each mean voltage against a nominal
 * window and each standard deviation against a noise limit. Run opens the report, which fills
 * outputFolder by ref, and records the parameters and limits. AcquireData then captures one
 * calibration buffer and writes the channels to MonitorData.csv, and ProcessData reads that file
 * back to report on each channel. The limits dictionary and the monitors list are keyed by the
 * same integer codes, so every code in monitors needs an entry in limits. Any exception sets the
 * result to Fail and is rethrown, and the report is closed in either case.
 */
using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;


namespace Agilent.MicroArrayScanner.Script
{
	public class PSDBoard_A1_PowerSupply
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
			// 1048576 is 2^20, the sample count requested for the capture buffer in AcquireData.
			numMonitorPoints = 1048576;

			HTLS.ReportSectionHeader("Test Params");
			HTLS.WriteReportResult(string.Format("NumMonitorPoints: {0}", numMonitorPoints));
		}

		private void SetTestLimits()
		{
			// Limits are nominal value, +/- range, noise limit
			limits.Add(2130903435, new double[3] { 15.0, 0.5, 0.010 });
			// Worked example: for the 3.5 entry, a mean of 3.62 V lies within 0.15 of nominal and
			// passes, while a standard deviation of 0.010 V fails because the noise test is a
			// strict less-than.
			limits.Add(2130903434, new double[3] { 3.5, 0.15, 0.010 });
			limits.Add(2130903433, new double[3] { 5.0, 0.25, 0.010 });
			limits.Add(2130903436, new double[3] { -5.0, 0.25, 0.010 });
		}

		public void Run()
		{
			Env.Report.WriteLine("-");
			Env.Report.WriteLine("- PSD Board Test A1: Power Supply.");
			Env.Report.WriteLine("-");

			HTLS.SetupReport(ref outputFolder, "PSDBoard", "PowerSupply", "PSD Board Power Supply");

			SetTestParams();
			// Dictionary.Add throws on a key that is already present, so a second Run on the same
			// instance fails here; monitors would also gain repeated entries.
			SetTestLimits();

			monitors.Add(2130903435);
			monitors.Add(2130903434);
			monitors.Add(2130903433);
			monitors.Add(2130903436);

			try
			{
				Env.Report.WriteLine("Running power supply test...");

				HTLS.OpenSummaryCommentBlock();

				AcquireData();
				ProcessData();

				HTLS.CloseSummaryCommentBlock();

				// The verdict comes from HTLS.testPassed; the meanTest and noiseTest values in
				// ProcessData only appear in the report and summary strings.
				Env.ScriptResult = (HTLS.testPassed) ? "Pass" : "Fail";
			}
			catch (Exception e)
			{
				Env.ScriptResult = "Fail";

				string str = string.Format("Exception Occurred: {0}", e.Message);
				Env.Report.WriteLine(str);
				HTLS.ExceptionOccurred = true;
				// The exception is flagged and then rethrown, so the caller still sees it.
				// CloseSummaryCommentBlock is skipped on this path, but the finally block still
				// closes the report.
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

			// The codes are assigned after the capture and before OutputData, so that call sees
			// which channels are listed.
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

			// Each column header is the code's decimal text, which is the key ProcessData uses to
			// find the column again after reloading the file.
			HTLS.DumpTraceData(MonitorDataFileName, headers.ToArray(), containerList.ToArray());
		}

		private void ProcessData()
		{
			double[] daqData;

			Dictionary<string, List<double>> MonitorData = Stats.LoadCSV(outputFolder + MonitorDataFileName);
			double fInterval = 1.6000000000000003e-05;

			HTLS.ReportSectionHeader("Power Supply Test");

			foreach (int m in monitors)
			{
				daqData = MonitorData[m.ToString()].ToArray();

				double mean = Stats.Mean(daqData);
				double noise = Stats.StdDev(daqData);

				double nominal		= limits[m][0];
				double meanRange	= limits[m][1];
				double noiseRange	= limits[m][2];

				bool meanTest = Stats.InRange(mean, nominal, meanRange);
				bool noiseTest = noise < noiseRange;

				HTLS.ReportSubSectionHeader(ScannerLexicon.Instance[m].ParamName);
				HTLS.WriteReportResult(string.Format("Pts: {0}", daqData.Length));
				
				HTLS.WriteReportResult(string.Format("Mean: {0:0.000} V [{1:0.000} +/- {2:0.000} V] [{3}]", mean, nominal, meanRange, meanTest ? "Pass" : "Fail"));
				HTLS.WriteSummaryResult(string.Format("{0}_Mean: {1:0.000} V [{2:0.000} +/- {3:0.000} V] [{4}]", Lex[m].ParamName, mean, nominal, meanRange, meanTest ? "Pass" : "Fail"));

				// Noise is compared in volts but printed in millivolts: the 0.010 limit shows as
				// 10.000 mV.
				HTLS.WriteReportResult(string.Format("Noise: {0:0.000} mV [< {1:0.000} mV] [{2}]", noise * 1000.0, noiseRange * 1000.0, noiseTest ? "Pass" : "Fail"));
				HTLS.WriteSummaryResult(string.Format("{0}_Noise: {1:0.000} mV [< {2:0.000} mV] [{3}]", Lex[m].ParamName, noise * 1000.0, noiseRange * 1000.0, noiseTest ? "Pass" : "Fail"));

				// 1.0 / fInterval is about 62500 and is passed to PlotData along with the samples.
				HTLS.PlotData(daqData, 1.0 / fInterval, 0, "", Lex[m].ParamName, "volts");
			}
		}
	}
}
