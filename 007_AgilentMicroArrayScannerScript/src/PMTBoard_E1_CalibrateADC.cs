/*
 * Runs the instrument's ADC calibration and records the resulting gain ratios, offsets and noise
 * values in the hardware test report and summary. Setup must run first, because it builds the
 * HWTestLibSupport object that Run uses to open the report, write the parameter section and the
 * summary block, and close the report. Run writes the calibration values when the result is
 * Success or ActivityWarning, but the CalibrateADC line passes only on Success. The final
 * ScriptResult is taken from HTLS.testPassed after the summary block is closed. On an exception it
 * marks Fail, flags HTLS and rethrows, and finally closes the report either way.
 */
using System;
using System.Collections.Generic;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;

namespace Agilent.MicroArrayScanner.Script
{
  public class PMTBoard_E1_CalibrateADC
  {
    ScriptEnvironment Env;
    ScannerMgrClass ScannerMgr;
    Instrument Instr;
    DAQClass DAQ;

    HWTestLibSupport HTLS;
    ScannerLexicon Lex = ScannerLexicon.Instance;
    string outputFolder = "";

    public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
    {
      Env = env;
      ScannerMgr = scannerMgr;
      Instr = ScannerMgr.Instrument;
      DAQ = Instr.DAQ;

      HTLS = new HWTestLibSupport(Instr.SerialNumber);
      HTLS.Make = Instr.Make;
      HTLS.Model = Instr.Model;
    }

    int numCycles;
    /// <summary>
    /// The cycle count is fixed here and recorded in the report's Test Params section.
    /// </summary>
    void SetTestParams()
    {
      //This is where we would set test parameters
      numCycles = 5;

      //Generate a file containing all the test parameter that were set and a log entry
      HTLS.ReportSectionHeader("Test Params");
      HTLS.WriteReportResult(string.Format("NumCycles: {0}", numCycles));
    }

    void SetTestLimits()
    {
      //This is where we would check the test parameters for validity against a predefined set of limits
    }

    public void Run()
    {
      List<int> refLightVolts = new List<int>();
      ActivityResult.ResultCodes res;

      Env.Report.WriteLine("-");
      Env.Report.WriteLine(@"- PMT Board Test E1: Calibrate ADC.");
      Env.Report.WriteLine("-");

      // SetupReport takes outputFolder by ref, so it can set the folder the report goes to. It
      // runs before the try, so if it throws, the finally that closes the report is skipped.
      HTLS.SetupReport(ref outputFolder, "PMTBoard", "CalibrateADC", "PMT Board Calibrate ADC");

      SetTestParams();
      SetTestLimits();

      try
      {
        HTLS.OpenSummaryCommentBlock();

        //This is where the actual test happens
        Env.Report.WriteLine("Running ADC calibration test...");

        //Write test results to log file
        HTLS.ReportSectionHeader("ADC Calibration Test");

        // The outcome comes back as a result code. Only thrown exceptions reach the catch below,
        // so a non-success code still ends in a normal report.
        res = ((InstrumentBase)Instr).CalibrateADC(refLightVolts);

        // Only Success counts as a pass. A warning result still reports the values below
        // but fails.
        bool passOrFail = (res == ActivityResult.ResultCodes.Success);

        //analyze the results
        Env.Report.WriteLine(string.Format("Activity result: {0}", res.ToString()));
        // Values are read from Instr.CurScanCalibParams and written only for Success or
        // ActivityWarning; any other code leaves them out of the report.
        if (res == ActivityResult.ResultCodes.Success ||
            res == ActivityResult.ResultCodes.ActivityWarning)
        {
          #region report the test result
          HTLS.WriteReportResult(string.Format("RedGainRatio: {0}", Instr.CurScanCalibParams.RedGainRatio));
          HTLS.WriteSummaryResult(string.Format("GreenGainRatio: {0}", Instr.CurScanCalibParams.GreenGainRatio));

          HTLS.WriteReportResult(string.Format("RedHighOffset: {0}, RedLowOffset:{1}", 
            Instr.CurScanCalibParams.RedHighOffset, Instr.CurScanCalibParams.RedLowOffset));
          HTLS.WriteSummaryResult(string.Format("RedHighOffset: {0}, RedLowOffset:{1}", 
            Instr.CurScanCalibParams.RedHighOffset, Instr.CurScanCalibParams.RedLowOffset));

          HTLS.WriteReportResult(string.Format("GreenHighOffset: {0}, GreenLowOffset:{1}",
            Instr.CurScanCalibParams.GreenHighOffset, Instr.CurScanCalibParams.GreenLowOffset));
          HTLS.WriteSummaryResult(string.Format("GreenHighOffset: {0}, GreenLowOffset:{1}",
            Instr.CurScanCalibParams.GreenHighOffset, Instr.CurScanCalibParams.GreenLowOffset));

          HTLS.WriteReportResult(string.Format("RedHighNoise: {0}, RedLowNoise:{1}",
            Instr.CurScanCalibParams.RedHighNoise, Instr.CurScanCalibParams.RedLowNoise));
          HTLS.WriteSummaryResult(string.Format("RedHighNoise: {0}, RedLowNoise:{1}",
            Instr.CurScanCalibParams.RedHighNoise, Instr.CurScanCalibParams.RedLowNoise));

          HTLS.WriteReportResult(string.Format("GreenHighNoise: {0}, GreenLowNoise:{1}",
            Instr.CurScanCalibParams.GreenHighNoise, Instr.CurScanCalibParams.GreenLowNoise));
          HTLS.WriteSummaryResult(string.Format("GreenHighNoise: {0}, GreenLowNoise:{1}",
            Instr.CurScanCalibParams.GreenHighNoise, Instr.CurScanCalibParams.GreenLowNoise));
          #endregion
        }

        // The line ends with the verdict; for example, an ActivityWarning result is logged as
        // "CalibrateADC: ActivityWarning [= Success] [Fail]".
        HTLS.WriteReportResult(string.Format("CalibrateADC: {0} [= Success] [{1}]", res.ToString(), passOrFail ? "Pass" : "Fail"));
        HTLS.WriteSummaryResult(string.Format("CalibrateADC: {0} [=Success] [{1}]", res.ToString(), passOrFail ? "Pass" : "Fail"));

        //Set the script result, visible by ScannerMgr to indicate the script status
        HTLS.CloseSummaryCommentBlock();
        // ScriptResult comes from HTLS.testPassed, read after the summary block is closed, rather
        // than from passOrFail directly.
        Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
      }
      catch (Exception err)
      {
        Env.ScriptResult = "Fail";
        string outStr = string.Format("Exception Occurred: {0}", err.Message);
        Env.Report.WriteLine(outStr);
        // Fail is recorded and HTLS is flagged before the exception is rethrown; finally still
        // closes the report.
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
