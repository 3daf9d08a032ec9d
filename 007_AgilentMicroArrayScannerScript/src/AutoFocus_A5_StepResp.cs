namespace Agilent.MicroArrayScanner.Script
{
   using System;
   using System.Collections.Generic;
   using Agilent.MicroArrayScanner.CommLib;
   using Agilent.MicroArrayScanner.SubSysLib;
   // FW Data Processing is a stub for DT use
   using Agilent.MicroArrayScanner.SystemLib;
   using Agilent.MicroArrayScanner.UtilLib;
   using Agilent.MicroArrayScanner.UtilLib.Lexicon;

   /// <summary>
   /// Records a commanded step on the autofocus axis and plots 400 samples on each side of the step
   /// edge.
   /// </summary>
   public class AutoFocus_A5_StepResp
   {

      protected ScannerLexicon m_Lex = ScannerLexicon.Instance;

      #region Private Data Members for Private Methods

      private ScriptEnvironment Env;
      private ScannerMgrClass ScannerMgr;
      private Instrument Instr;
      private AutoFocusClass AF;
      private DSPTraceClass DSPTrace;
      private HWTestLibSupport HTLS;
      private string outputFolder = String.Empty;
      private string DumpFile = string.Empty;

      // Lists of position data from DSP Trace
      private List<double> m_Current = new List<double>();
      private List<double> m_ActualPosition = new List<double>();
      private List<double> m_CommandedPosition = new List<double>();
      private bool SkipLoader;
      List<double[]> xData = new List<double[]>();
      private string ScanPlotName = "AutoFocus_StepResp_Plot.txt";

      #endregion Private Data Members

      #region IScriptTest Members

      /// <summary>
      /// Setup the test script before execution. Setup should NEVER throw an exception - the main script engine needs to be
      /// made aware of the DclErrors that are present. handle setup problems by logging the error. Run() should throw
      /// DclException. There is an Essert populated in env
      /// </summary>
      /// <param name="env">ScriptEnvironment specifying test requirements and unique id </param>
      /// <param name="scannerMgr">HW manager interface object</param>
      public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
      {
         this.Env = env;
         this.ScannerMgr = scannerMgr;
         this.Instr = this.ScannerMgr.Instrument;
         this.AF = this.Instr.AutoFocus;
         this.DSPTrace = this.Instr.DSPTrace;
         this.HTLS = new HWTestLibSupport(this.Instr.SerialNumber);
         // use equipment own make model - not the script args
         this.HTLS.Make = this.Instr.Make;
         this.HTLS.Model = this.Instr.Model;
         switch (Env.TestLevel)
         {
            case 1:
               SkipLoader = false;
               break;
            case 2:
               SkipLoader = true;
               break;
            case 3:
               SkipLoader = true;
               break;
            default:
               SkipLoader = false;
               break;
         }

      }

      /// <summary>
      /// Perform the function of this script
      /// </summary>
      public void Run()
      {
         this.Env.Report.WriteLine("-");
         this.Env.Report.WriteLine("- AutoFocus Test A5: Autofocus Step Response Test.");
         this.Env.Report.WriteLine("-");

         // setup report and reporting vehicle
         this.HTLS.SetupReport(ref outputFolder, "AutoFocus", "Step Response Test", "AutoFocus step Response Test");
         // write the first section header to the document
         this.HTLS.ReportSectionHeader("AutoFocus Step Response Test");
         DumpFile = this.outputFolder + "AF_StepResp_Trace.txt";

         uint Timeout = 10000;
         // notify of a movement at the beginning and end of the protocol
         List<int> Notification = new List<int>();
         try
         {

            // put in the clear slot, set slide type, load Scan_Protocol
            this.Env.Report.Write("Load Scan Protocols...");
            SlotClass slot = new SlotClass(1);
            // use Scan protocol to get run parameters
            slot.ScanProtocol = this.ScannerMgr.ScanProtocolMgr.GetProtocol("Devel-SmallCenter_5um");
            //resetting system in case of any earlier exception errors
            if (!SkipLoader)
            {
               this.Env.Report.Write("Load Slide...");
               this.Instr.LoadSlide(Notification, slot, false, Timeout);
            }
            this.SetupTrace();

            // The stage goes to the same 0.05 position as in the SysID test, so the two tests are
            // taken at the same stage location.
            this.Instr.SlowStage.Move(50000 * 1e-6);

            this.StepResp();

            if (!SkipLoader)
            {
               // eject the slide
               this.Env.Report.Write("Eject Slide...");
               this.Instr.EjectSlide(Notification, slot, Timeout);
            }

            this.Env.ScriptResult = this.HTLS.testPassed ? "Pass" : "Fail";
         }
         catch (Exception e)
         {
            // failures, one must set the script result and rethrow the exception,
            // or the client will know nothing of the result.
            this.Env.ScriptResult = "Fail";
            string Err = string.Format("Exception Occurred: {0}", e.Message);
            this.Env.Report.WriteLine(Err);
            this.HTLS.ExceptionOccurred = true;
            throw;
         }
         finally
         {
            // clean up at the end
            this.HTLS.CloseReport();
         }
      }
      #endregion IScriptTest Members

      #region Private Methods
      /// <summary>
      /// Unlike the SysID test, this method writes no pass/fail result, so the verdict depends only
      /// on other writes to HTLS.
      /// </summary>
      public void StepResp()
      {
         // home first if the autofocus is in homing mode
         if ((int)AF.Mode == 33752321)
         {
            AF.Home();
         }
         AF.Hold();
         this.SetStepParams();

         //Start the Trace
         DSPTrace.Start();
         // This pause comes after the trace starts and before the step starts, so the trace holds
         // the level before the edge that the edge search in PlotStepResp needs.
         this.Env.Sleep(1000);
         AF.SysID();
         // With the 12.5 kHz rate, one second gives about 12500 samples after the step.
         Env.Sleep(1000);

         AF.Hold();
         //Stop the Trace
         DSPTrace.Stop();

         // wait for mode to become idle
         WaitForTraceCompletion();

         DSPTrace.Dump(DumpFile, false);
         // get the trace in and run analysis
         ExtractData();
         PlotStepResp();

      }
      private void PlotStepResp()
      {
         int StepStart = 0;
         // The search starts at 500, which keeps i - 1 valid and leaves at least 400 samples
         // before the edge. The first rise in commanded position is taken as the step.
         for (int i = 500; i < m_CommandedPosition.Count; i++)
         {
            if (m_CommandedPosition[i] > m_CommandedPosition[i - 1])
            {
               StepStart = i;
               break;
            }
         }
         // 0 means no edge was found. A real edge can never be at index 0, because the search
         // starts at 500.
         if (StepStart == 0)
            throw (new Exception("Cannot find step edge."));

         // The window is 800 samples, from edge - 400 up to but excluding edge + 400. If the trace
         // ends before edge + 400, reading the list throws.
         int StepStop = StepStart - 400;
         int StepStart1 = StepStart + 400;
         this.xData.Add(List2Array(m_CommandedPosition, StepStop, StepStart1, false));
         this.xData.Add(List2Array(m_ActualPosition, StepStop, StepStart1, false));
         string[] xAxisLegends = new string[]{	
				"Commanded Position",
				"Actual Position",
				"",
				"",
				" "};

         Stats.Plot(xData, GetX(xData[0]), this.outputFolder + @"\" + ScanPlotName, "Time (ms)", "AutoFocus Positions(m)",
            xAxisLegends, false, false);
         //Insert the link to HTML report as a picturebox if acceptance test
         this.HTLS.InsertLink(ScanPlotName, "[Scanner AutoFocus - Step Response Plot]");
      }

      /// <summary>
      /// Converts a list values to an array
      /// </summary>
      /// <param name="Value"></param>
      /// <param name="StartIndex"></param>
      /// <param name="StopIndex"></param>
      /// <param name="scale"></param>
      /// <returns></returns>
      public double[] List2Array(List<double> Value, int StartIndex, int StopIndex, bool scale)
      {
         // The maximum is taken over the whole list, even though only the window is copied.
         double MaxValue = Stats.Max(Value);
         double[] dataArray = new double[StopIndex - StartIndex];
         for (int i = StartIndex; i < StopIndex; i++)
         {
            dataArray[i - StartIndex] = Value[i];
            if (scale && MaxValue > 0)
            {
               dataArray[i - StartIndex] /= MaxValue;
            }
         }

         return dataArray;
      }
      /// <summary>
      /// gets an array of time intervals
      /// </summary>
      /// <param name="Value"></param>
      /// <returns></returns>
      private double[] GetX(double[] Value)
      {
         // times at 12.5khz = 0.08ms 
         double[] dataArray = new double[Value.Length];
         for (int i = 0; i < Value.Length; i++)
         {
            // One sample at 12.5 kHz lasts 0.08 ms, so an 800-sample window spans 0 to 63.92 ms,
            // with time 0 at StepStart - 400.
            dataArray[i] = i * 0.08;
         }
         return dataArray;
      }
      /// <summary>
      /// Gets a sub array of values based on the start and stop indeces
      /// </summary>
      /// <param name="Value"></param>
      /// <param name="StartIndex"></param>
      /// <param name="StopIndex"></param>
      /// <param name="scale"></param>
      /// <returns></returns>
      private double[] GetSubArray(double[] Value, int StartIndex, int StopIndex, bool scale)
      {
         double MaxValue = Stats.Max(Value);
         double[] dataArray = new double[StopIndex - StartIndex];
         for (int i = StartIndex; i < StopIndex; i++)
         {
            dataArray[i - StartIndex] = Value[i];
            if (scale && MaxValue > 0)
            {
               dataArray[i - StartIndex] /= MaxValue;
            }
         }

         return dataArray;
      }

      /// <summary>
      /// Extracts the Data list variables out of the DSP Trace Class
      /// </summary>
      private void ExtractData()
      {
         m_ActualPosition.Clear();
         m_Current.Clear();
         m_CommandedPosition.Clear();
         m_ActualPosition = DSPTrace.GetChannelAsDouble(33755909); // feedback position
         m_Current = DSPTrace.GetChannelAsDouble(33755907);  // current
         m_CommandedPosition = DSPTrace.GetChannelAsDouble(33755908); // commanded position
      }

      /// <summary>
      /// Sets up the DSP Trace
      /// </summary>
      private void SetupTrace()
      {
         DSPTrace.Clear();
         // set the channels as specified by the protocol
         DSPTrace.SetTraceChannel(2114061057); // time stamp
         DSPTrace.SetTraceChannel(33755913); // PSD
         DSPTrace.SetTraceChannel(33755909); // feedback position
         DSPTrace.SetTraceChannel(33755908); // commanded position
         //Trace Current
         DSPTrace.SetTraceChannel(33755907);
         // we rely on the post scan to shut it off, and want all data gathered - we check for an empty file after a scan anyway
         // a lost trace.
         DSPTrace.DSPTraceParams.PreTriggerSize = 100000000;// Autofocus has samples at 12.5kHz 1.0 secsamples
         DSPTrace.DSPTraceParams.PostTriggerSize = 0;
         // sampled at half forward display rate
         DSPTrace.DSPTraceParams.TraceRate = 1;

         DSPTrace.SetTraceParams();
         // setup the trace dump file map
         int[] Channel = new int[] { 2114061057, 
            33755908, 
            33755909, 
            33755907,
            33755913
         };
         string[] ChannelDescript = new string[] { "TimeStamp", "CommandedPos", "ActualPos", "Current", "PSD" };

         DSPTrace.SetDumpFileMap(Channel, ChannelDescript);

         this.Env.Report.WriteLine("-");

         // setup homing params - must paralel the HomeChequeParams in the Srv_Init.dls
         AF.TrajectoryHomeParams.MaxVelocity = 0.01;	// m/s - must match Srv_Init.dls Params
         AF.TrajectoryHomeParams.MaxAcceleration = 100.0; // m/s2 - must match Srv_Init.dls Params
         AF.SetTrajectoryHomeParams();
      }

      /// <summary>
      /// Sets the correct system ID parameters from Autofocus_SysID.Doc in DAB10
      /// </summary>
      private void SetStepParams()
      {
         float Fstart = 0.5f;  //Units Hz, Start Freq.
         float fStop = 50f;    // NF = 0.5*f(sampling)=0.5*12.5kHz=6.25kHz, Stop Freq.
         float SweepTime = 50; //In seconds, at least 50 secs
         float Amp = 1.5260185e-09f; // step amplitude
         //Number of samples = 1024 to 1048576
         AF.SysIDParams.Amp = Amp;           //Coil Current, Amplitude of the sinusoid (Limited by the disk max Current 50 mA)
         AF.SysIDParams.FStart = Fstart;   //Units Hz, Start Freq.
         AF.SysIDParams.FStop = fStop;     // Units Hz, Stop Freq.
         AF.SysIDParams.SweepTime = SweepTime; //In seconds, at least 50 secs

         AF.SysIDParams.SysIDZero = 0.0003;		// Disable closed loop settings, taken from Test protocol in Srv_Init.dls
         // This type code is the only difference from the open-loop sweep setup in the SysID test.
         // The sweep fields are still sent, using the same SetSysIDParams call.
         AF.SysIDParams.SysIDType = 33757698; // taken from Test protocol in Srv_Init.dls
         AF.SetSysIDParams();
      }

      /// <summary>
      /// Waits for the trace mode to go back to idle following a AfModeStart command
      /// </summary>
      private void WaitForTraceCompletion()
      {
         // As in the SysID test, this loop polls once per second and has no timeout.
         while ((int)DSPTrace.Mode != 2114060804)
         {
            Env.Sleep(1000);
         }
      }

      #endregion Private methods
   }
}
