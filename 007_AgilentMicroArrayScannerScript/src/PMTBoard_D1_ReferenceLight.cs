using System;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition;
using PMTSwitchPositions = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.PMTSwitchPositions;
using RefLightStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ.RefLightStates;

namespace Agilent.MicroArrayScanner.Script
{
  /// <summary>
  /// Operator-judged test: the reference light is toggled and pass or fail rests only on the
  /// operator's yes or no answer.
  /// </summary>
  public class PMTBoard_D1_ReferenceLight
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
      Env.Report.WriteLine("-");
      Env.Report.WriteLine(@"- PMT Board Test D1: Reference Light.");
      Env.Report.WriteLine("-");

      HTLS.SetupReport(ref outputFolder, "PMTBoard", "ReferenceLight", "PMT Board Reference Light");

      SetTestParams();
      SetTestLimits();

      try
      {
        HTLS.OpenSummaryCommentBlock();

        //This is where the actual test happens
        Env.Report.WriteLine("Running reference light test...");

        //Write test results to log file
        HTLS.ReportSectionHeader("Reference Light Test");

        // Both PMT paths are switched in before flashing.
        DAQ.SetPMTSwitchPos(PMTSwitchPositions.PMTSwitchOn);

        // Each cycle is one second on and one second off, so the default five cycles flash for
        // about ten seconds.
        for (int i = 0; i < numCycles; i++)
        {
          DAQ.SetReferenceLight(RefLightStates.RLSLightOn);
	        Env.Sleep(1000);
          DAQ.SetReferenceLight(RefLightStates.RLSLightOff);
	        Env.Sleep(1000);
        }

        // The dialog defaults to yes, so accepting it without looking records a pass.
        bool passOrFail = Env.InputYn.ShowYnDialog("Did the light flash mes?", true);

        HTLS.WriteReportResult(string.Format("ReferenceLight: [FlashObserved Y/N] [{0}]", passOrFail ? "Pass" : "Fail"));
        HTLS.WriteSummaryResult(string.Format("ReferenceLight: [FlashObserved Y/N] [{0}]", passOrFail ? "Pass" : "Fail"));

        //Set the script result, visible by ScannerMgr to indicate the script status
        HTLS.CloseSummaryCommentBlock();
        // The script result comes from HTLS.testPassed, read after the summary block is closed,
        // not from passOrFail directly.
        Env.ScriptResult = HTLS.testPassed ? "Pass" : "Fail";
      }
      catch (Exception err)
      {
        Env.ScriptResult = "Fail";
        string outStr = string.Format("Exception Occurred: {0}", err.Message);
        Env.Report.WriteLine(outStr);
        // Flagging the exception before rethrowing lets CloseReport in the finally block record
        // that the run was aborted.
        HTLS.ExceptionOccurred = true;
        throw;
      }
      finally
      {
        // Runs on success and on failure, so the report is always closed.
        HTLS.CloseReport();
      }
    }
  }
}
