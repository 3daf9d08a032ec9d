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
   /// Open-loop frequency-sweep diagnostic for the autofocus axis. Setup must run before Run,
   /// because Run uses the fields that Setup fills in.
   /// </summary>
   public class AutoFocus_A4_SysID
   {

      protected ScannerLexicon m_Lex = ScannerLexicon.Instance;

      #region Private Data Members

      private ScriptEnvironment Env;
      private ScannerMgrClass ScannerMgr;
      private Instrument Instr;
      private AutoFocusClass AF;
      private DSPTraceClass DSPTrace;
      private HWTestLibSupport HTLS;
      private string outputFolder = string.Empty;
      private string DumpFile = string.Empty;
      //Data Members for Trace gathering
      private double Desired_Resonant = 20.0;  //Hz      ECO 108373
      /// <summary>
      /// The pass band is Desired_Resonant ± spec, so 20 ± 5 Hz. Both bounds are exclusive because
      /// PlotFreqResp compares with a strict less-than.
      /// </summary>
      private double spec = 5; // 25% Spec - Hz
      
      // Lists of position data from DSP Trace
      private List<double> m_Current = new List<double>();
      private List<double> m_ActualPosition = new List<double>();
      private List<double> m_CommandedPosition = new List<double>();
      private bool SkipLoader;
      List<double[]> xData = new List<double[]>();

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
         // Only level 1 and unknown levels load and eject a slide. Levels 2 and 3 assume a slide
         // is already in place.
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
         this.Env.Report.WriteLine("- AutoFocus Test A4: Autofocus Sys ID Test.");
         this.Env.Report.WriteLine("-");

         // setup report and reporting vehicle
         this.HTLS.SetupReport(ref outputFolder, "AutoFocus", "SysID Test", "AutoFocus SysID Test");
         // write the first section header to the document
         this.HTLS.ReportSectionHeader("AutoFocus SysID Test");
         // The file name is appended directly to outputFolder, so the folder as returned by
         // SetupReport needs its own trailing separator.
         DumpFile = this.outputFolder + "AF_SysIDTest_Trace.txt";

         uint Timeout = 10000;
         // notify of a movement at the beginning and end of the protocol
         List<int> Notification = new List<int>();
         // The finally block always closes the report, whether the script passes, fails or throws.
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
            // The trace channels and homing parameters are set after the slide load and before any
            // axis motion, so the sweep is recorded with this configuration.
            this.SetupTrace();

            // 50000 * 1e-6 gives 0.05. The value is written in micro-units and passed in base
            // units.
            this.Instr.SlowStage.Move(50000 * 1e-6);

            this.OpenLoopSysID();
            
            if (!SkipLoader)
            {
               // eject the slide
               this.Env.Report.Write("Eject Slide...");
               this.Instr.EjectSlide(Notification, slot, Timeout);
            }

            // The verdict comes only from HTLS.testPassed, which the report writes made during the
            // sweep may have changed.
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
            // The bare rethrow keeps the original stack trace after the failure has been recorded.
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
      /// Runs the open-loop sweep, records current and position, and checks the first resonance
      /// between 10 and 40 Hz.
      /// </summary>
      public void OpenLoopSysID()
      {
         // home first if the autofocus is in homing mode
         if ((int)AF.Mode == 33752321)
         {
            AF.Home();
         }
         // The axis is held before the new sweep parameters are sent, so they are never changed
         // while the axis is moving.
         AF.Hold();
         this.SetOpenLoopSystemIDParams();
        
         AF.SysID();
         //Start the Trace
         DSPTrace.Start();
         // This wait is paired with SweepTime = 50 in SetOpenLoopSystemIDParams. Change the two
         // together, or the trace will be cut short or padded.
         Env.Sleep(50000);
         // The axis is held before the trace stops, so the end of the sweep is still captured.
         AF.Hold();
         //Stop the Trace
         DSPTrace.Stop();
         
         // wait for mode to become idle
         WaitForTraceCompletion();
         
         // The dump is written before ExtractData reads the channels, so the raw trace is kept
         // even if the analysis throws.
         DSPTrace.Dump(DumpFile, false);
         // get the trace in and run analysis
         this.ExtractData();
         // Get Frequency Response
         double[] Frequency;
         // These arrays are replaced by the out parameters of GetFreqResp, so their size has no
         // effect.
         double[] FreqResp = new double[0x100000];
         double[] PhaseResp = new double[0x100000];

         // 12500.0 is the trace sample rate in Hz, and it must match the 12.5 kHz used elsewhere.
         // The response is position over coil current.
         FFT.GetFreqResp(m_Current, m_ActualPosition, 12500.0, out FreqResp, out PhaseResp, out Frequency);
         PlotFreqResp(FreqResp, PhaseResp, Frequency, "OpenLoopPlot", 10.0, 40);

      }

      public void ClosedSysID()
      {
         AF.Hold();
         this.SetClosedLoopSystemIDParams();

         AF.SysID();
         //Start the Trace
         DSPTrace.Start();
         Env.Sleep(50000);
         AF.Hold();
         //Stop the Trace
         DSPTrace.Stop();

         // wait for mode to become idle
         WaitForTraceCompletion();

         DSPTrace.Dump(DumpFile, false);
         // get the trace in and run analysis
         this.ExtractData();
         // Get Frequency Response
         double[] Frequency;
         double[] FreqResp = new double[0x100000];
         double[] PhaseResp = new double[0x100000];

         // Plot the closed loop gain  = Tz/Td
         FFT.GetFreqResp(m_CommandedPosition, m_ActualPosition, 12500.0, out FreqResp, out PhaseResp, out Frequency);
         HTLS.WriteReportResult(String.Format(" "));
         HTLS.WriteReportResult(String.Format("Closed Loop Complimentary Sensitivity: "));
         PlotFreqResp(FreqResp, PhaseResp, Frequency, "ClosedLoop_GT_Plot", 20.0, 200.0);

         // This assumes the actual and commanded channels hold the same number of samples. The
         // loop is driven by the count of the actual-position channel.
         List<double> PosError =new List<double>();
         for (int i =0; i < m_ActualPosition.Count; i++)
         {
            PosError.Add(m_ActualPosition[i] - m_CommandedPosition[i]);
         }
         FFT.GetFreqResp(m_CommandedPosition, PosError, 12500.0, out FreqResp, out PhaseResp, out Frequency);
         HTLS.WriteReportResult(String.Format(" "));
         HTLS.WriteReportResult(String.Format("Closed Loop Sensitivity: "));
         PlotFreqResp(FreqResp, PhaseResp, Frequency, "ClosedLoop_GS_Plot", 20.0, 200.0);
      }
      /// <summary>
      /// Plots the amplitude and phase between MinFreq and MaxFreq. It writes one pass/fail line
      /// for the peak in that band to both the report and the summary.
      /// </summary>
      private void PlotFreqResp(double[] f, double[] Amp, double[] Phase, string PlotName, double MinFreq, double MaxFreq)
      {
         // Set up data for plotting
         this.xData.Clear();
         Env.Report.WriteLine(String.Format("FreqRange:{0}--{1}", MinFreq, MaxFreq));
         int StartIndex = 0;
         // If no frequency exceeds MaxFreq, the band runs to the end of the array. Because
         // GetSubArray excludes StopIndex, the last point is then dropped.
         int StopIndex = f.Length - 1;
         //Get frequency index:
         GetFreqIndex(f, MaxFreq, MinFreq, ref StartIndex, ref StopIndex);

         xData.Add(GetSubArray(Amp, StartIndex, StopIndex, false));
         


         // Find peak first resonant frequency
         double FirstResonantFreq = GetPeakFreq(f, Amp, StartIndex, StopIndex);

         // Worked example: a peak at 24.9 Hz gives |24.9 - 20| = 4.9, which is below 5, so it
         // passes. A peak at 25.0 Hz fails.
         string ReportText = string.Format("First_Resonant: {0:0.0}  [{1:0.0} +/- {2:0.0}] [{3}]",
            FirstResonantFreq, Desired_Resonant, spec, Math.Abs(FirstResonantFreq - Desired_Resonant) < spec ? "Pass" : "Fail");

         this.HTLS.WriteReportResult(ReportText);
         this.HTLS.WriteSummaryResult(ReportText);


         this.HTLS.WriteReportResult("");
         string[] xAxisLegends = new string[]{	
							"Amp",
							"Phase",
							"PSD-A",
							"PSD-B",
							" "};


         // The same exclusive Start..Stop slice is used for both x and y, so the two arrays stay
         // equal in length.
         Stats.Plot(xData, GetSubArray(f, StartIndex, StopIndex, false), this.outputFolder + @"\" + PlotName + "Amp", "Frequency(Hz)", "Amplitude",
            xAxisLegends, false, false);
         //Insert the link to HTML report as a picturebox if acceptance test
         this.HTLS.InsertLink(PlotName + "Amp", "[Scanner AutoFocus - Amplitude Plot]");



         // xData is shared between the two plots, so it is cleared here to keep the amplitude
         // series out of the phase plot.
         xData.Clear();
         xData.Add(GetSubArray(Phase, StartIndex, StopIndex, false));

         // Only the first legend is used, because xData holds a single series.
         xAxisLegends[0] = "Phase";

         Stats.Plot(xData, GetSubArray(f, StartIndex, StopIndex, false), this.outputFolder + @"\" + PlotName + "Phase", "Frequency(Hz)", "Amplitude",
            xAxisLegends, false, false);
         //Insert the link to HTML report as a picturebox if acceptance test
         this.HTLS.InsertLink(PlotName + "Phase", "[Scanner AutoFocus - Phase Plot]");
      }

      /// <summary>
      /// Gets the Peak frequency from lists of amplitude and frequencies - starting at the start index and stopping at the stop index
      /// </summary>
      /// <param name="f"></param>
      /// <param name="Amp"></param>
      /// <param name="StartIndex"></param>
      /// <param name="StopIndex"></param>
      /// <returns></returns>
      public double GetPeakFreq(double[] f, double[] Amp, int StartIndex, int StopIndex)
      {
         // If every amplitude in the range is -1 or less, or the range is empty, the method
         // returns 0.0.
         double FirstResonantFreq = 0.0;
         double tempResVal = -1;
         // StopIndex is excluded. On equal amplitudes the lowest frequency wins, because the
         // comparison is strict.
         for (int i = StartIndex; i < StopIndex; i++)
         {
            if (tempResVal < Amp[i])
            {
               FirstResonantFreq = f[i];
               tempResVal = Amp[i];
            }
         }
         return FirstResonantFreq;
      }
      /// <summary>
      /// Gets a sub array of values based on the start and stop indeces
      /// </summary>
      /// <param name="Value"></param>
      /// <param name="StartIndex"></param>
      /// <param name="StopIndex"></param>
      /// <param name="scale"></param>
      /// <returns></returns>
      public double[] GetSubArray(Double[] Value, int StartIndex, int StopIndex, bool scale)
      {
         // The scale reference is the maximum of the whole input array, not just the slice. With
         // scale set, a slice whose maximum is at or below 0 is returned unscaled.
         double MaxValue = Stats.Max(Value);
         // The result length is Stop - Start, with Stop excluded. If StopIndex is less than
         // StartIndex, creating the array throws.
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
      /// gets the start and end indeces for the start and end frequencies given from the list of frequency values
      /// </summary>
      /// <param name="f"></param>
      /// <param name="MaxFreq"></param>
      /// <param name="MinFreq"></param>
      /// <param name="StartIndex"></param>
      /// <param name="StopIndex"></param>
      private void GetFreqIndex(double[] f, double MaxFreq, double MinFreq, ref int StartIndex, ref int StopIndex)
      {
         // StartIndex ends at the last bin below MinFreq, and StopIndex at the first bin above
         // MaxFreq. With 0.5 Hz bins, Min = 10 and Max = 40, the band runs from the 9.5 Hz bin up
         // to, but not including, the 40.5 Hz bin. The frequency array must be ascending.
         for (int i = 0; i < f.Length; i++)
         {
            if (f[i] < MinFreq)
            {
               StartIndex = i;
            }
            if (f[i] > MaxFreq)
            {
               StopIndex = i;
               break;
            }
         }
      }

      /// <summary>
      /// Extracts the Data list variables out of the DSP Trace Class
      /// </summary>
      private void ExtractData()
      {
         // The lists are replaced by new ones on the next lines, so anyone still holding a
         // reference to an old list sees it emptied.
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
      public void SetupTrace()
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

         // The DSPTraceParams fields take effect only when SetTraceParams sends them.
         DSPTrace.SetTraceParams();
         // setup the trace dump file map
         int[] Channel = new int[] { 2114061057, 
            33755908, 
            33755909, 
            33755907,
            33755913
         };
         string[] ChannelDescript = new string[] { "TimeStamp", "CommandedPos", "ActualPos", "Current", "PSD"};

         // The two arrays are matched by position, and their order sets the dump file columns, not
         // the order in which channels were added.
         DSPTrace.SetDumpFileMap(Channel, ChannelDescript);

         this.Env.Report.WriteLine("-");
         // setup homing params - must paralel the HomeChequeParams in the Srv_Init.dls
         AF.TrajectoryHomeParams.MaxVelocity = 0.01;	// m/s - must match Srv_Init.dls Params
         AF.TrajectoryHomeParams.MaxAcceleration = 100.0; // m/s2 - must match Srv_Init.dls Params
         // The homing limits must match the values in Srv_Init.dls, or a later AF.Home will not
         // behave like the standard homing.
         AF.SetTrajectoryHomeParams();
      }

      /// <summary>
      /// Sets the correct system ID parameters from Autofocus_SysID.Doc in DAB10
      /// </summary>
      public void SetOpenLoopSystemIDParams()
      {
         float Fstart = 0.5f;  //Units Hz
         float fStop = 50f;     // Nyquist frequency = 0.5*f(sampling)=0.5*12.5kHz=6.25kHz
         float SweepTime = 50;
         // The amplitude goes to the DSP in these units and is limited by the 50 mA coil current
         // noted here.
         float Amp = 3.0520374e-07f; // Amplitude of the sinusoid
         //Number of samples = 1024 to 1048576
         AF.SysIDParams.Amp = Amp;    //Coil Current *Converted to DSP counts inside the DSP, Amplitude of the sinusoid, Limited by the disk max Current 50 mA
         AF.SysIDParams.FStart = Fstart;   //Units Hz, Start Freq.
         AF.SysIDParams.FStop = fStop;     // Units Hz, Stop Freq.
         AF.SysIDParams.SweepTime = SweepTime; //In seconds, at least 50 secs

         AF.SysIDParams.SysIDZero = 0.0003;		// Disable closed loop settings
         AF.SysIDParams.SysIDType = 33757699;
         // None of the SysIDParams fields reach the controller until this call.
         AF.SetSysIDParams();
      }
      /// <summary>
      /// Sets the correct system ID parameters from Autofocus_SysID.Doc in DAB10
      /// </summary>
      public void SetClosedLoopSystemIDParams()
      {
         float Fstart = 1f;  //Units Hz
         float fStop = 1000f;     // Nyquist frequency = 0.5*f(sampling)=0.5*12.5kHz=6.25kHz
         float SweepTime = 50;
         float Amp = 1.5260185e-09f; // Amplitude of the sinusoid
         //Number of samples = 1024 to 1048576
         AF.SysIDParams.Amp = Amp;    //Coil Current *Converted to DSP counts inside the DSP, Amplitude of the sinusoid, Limited by the disk max Current 50 mA
         AF.SysIDParams.FStart = Fstart;   //Units Hz, Start Freq.
         AF.SysIDParams.FStop = fStop;     // Units Hz, Stop Freq.
         AF.SysIDParams.SweepTime = SweepTime; //In seconds, at least 50 secs

         AF.SysIDParams.SysIDZero = 0.0003;		// Disable closed loop settings
         AF.SysIDParams.SysIDType = 33757697;
         AF.SetSysIDParams();
      }
      /// <summary>
      /// Waits for the trace mode to go back to idle following a AfModeStart command
      /// </summary>
      public void WaitForTraceCompletion()
      {
         // There is no timeout. If the trace never returns to this mode, the script waits
         // indefinitely.
         while ((int)DSPTrace.Mode != 2114060804)
         {
            Env.Sleep(1000);
         }
      }

      #endregion Private methods
   }
}
