/*
 * Generates electrical noise for an EMC test by moving every motorized axis back and forth and
 * stepping the PMT voltages, while logging to a report. Setup must run first: it keeps the
 * instrument's subsystems in fields and builds the report helper. Run opens the report and calls
 * SetTestParams, which homes and holds each axis and runs one pass of every test except the fast
 * stage test. Run then repeats all enabled tests ten times and closes the report. The Do* flags,
 * all set true in SetTestParams, gate each test inside that loop.
 */
using System;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.DataProcLib;

namespace Agilent.MicroArrayScanner.Script
{
	public class EMC_A1_MakeNoise
	{
		ScriptEnvironment	Env;
		ScannerMgrClass		ScannerMgr;
		Instrument			Instr;

		FastStageClass		FS;
		SlowStageClass		SS;
		AutoFocusClass		AF;
		CassetteClass 		Cass;
		LoaderClass 		Ldr;
		DoorClass 			Dr;
		DAQClass 			DAQ;
		GreenChannelClass	GC;
		RedChannelClass		RC;

        /// <summary>
        /// Static, so one helper is shared by all instances of this class, and each call to Setup
        /// replaces it.
        /// </summary>
        static HWTestLibSupport    HTLS;

        private bool        DoFS;
        private bool        DoSS;
        private bool        DoAF;
        private bool        DoCass;
        private bool        DoLdr;
        private bool        DoDr;
        private bool        DoPMT;
        private string      outputFolder = "";

        public void Setup(ScriptEnvironment env, ScannerMgrClass scannerMgr)
        {
            Env = env;
            ScannerMgr = scannerMgr;
            Instr = ScannerMgr.Instrument;

            FS = Instr.FastStage;
            SS = Instr.SlowStage;
            AF = Instr.AutoFocus;
            Cass = Instr.Cassette;
            Ldr = Instr.Loader;
            Dr = Instr.Door;
            DAQ = Instr.DAQ;
            GC = Instr.GreenChannel;
            RC = Instr.RedChannel;

            HTLS = new HWTestLibSupport(Instr.SerialNumber);
            HTLS.Make = Instr.Make;
            HTLS.Model = Instr.Model;
        }

        private void SetTestParams()
        {
            // Each flag gates one test in Run's loop; the values set here are also written to the
            // report at the end of this method.
            DoFS = true; DoSS = true; DoAF = true; DoCass = true; DoLdr = true; DoDr = true; DoPMT = true;

		    FS.Home();
		    FS.Hold();

		    // The fast stage takes its scan parameters from the named protocol, then the line
		    // count is overridden to 10, which limits each scan started by DoFSTest.
		    ScanProtocolClass sp = ScannerMgr.ScanProtocolMgr.GetProtocol("Agilent_MiniTest");
		    SlotClass scanSlot = new SlotClass();
		    scanSlot.ScanProtocol = sp;
		    FS.SetScanParams(scanSlot);
		    FS.FSScanParams.NumScanLines = 10;

		    // Each remaining axis is homed and held before one pass of its test; the fast stage
		    // gets no pass here.
		    SS.Home();
		    SS.Hold();
            DoSSTest();

		    AF.Home();
		    AF.Hold();
            DoAFTest();

		    Cass.Home();
		    Cass.Hold();
            DoCassTest();

		    Ldr.Home();
		    Ldr.Hold();
            DoLdrTest();

		    Dr.Home();
		    Dr.Hold();
            DoDrTest();

		    // The PMT switch is turned on before DoPMTTest first sets voltages, and it is not
		    // turned off again.
		    DAQ.SetPMTSwitchPos(UtilLib.Lexicon.DataAcquisition.DAQ.PMTSwitchPositions.PMTSwitchOn);
            DoPMTTest();

            HTLS.ReportSectionHeader("Test Params");
            HTLS.WriteReportResult(string.Format("DoFS: {0}", DoFS));
            HTLS.WriteReportResult(string.Format("DoSS: {0}", DoSS));
            HTLS.WriteReportResult(string.Format("DoAF: {0}", DoAF));
            HTLS.WriteReportResult(string.Format("DoCass: {0}", DoCass));
            HTLS.WriteReportResult(string.Format("DoLdr: {0}", DoLdr));
            HTLS.WriteReportResult(string.Format("DoDr: {0}", DoDr));
            HTLS.WriteReportResult(string.Format("DoPMT: {0}", DoPMT));
        }

		private void SetTestLimits()
		{
		}

        public void Run()
        {
            Env.Report.WriteLine("-");
            Env.Report.WriteLine("- EMC Test A1: Make Noise.");
            Env.Report.WriteLine("-");

            HTLS.SetupReport(ref outputFolder, "EMC", "MakeNoise", "EMC Make Noise");

            SetTestParams();
            SetTestLimits();

            // Ten passes, each running the enabled tests in the fixed order FS, SS, AF, Cass, Ldr,
            // Dr, PMT.
            for (int loopCount = 0; loopCount < 10; loopCount++)
            {
                if (DoFS)
                    DoFSTest();

                if (DoSS)
                    DoSSTest();

                if (DoAF)
                    DoAFTest();

                if (DoCass)
                    DoCassTest();

                if (DoLdr)
                    DoLdrTest();

                if (DoDr)
                    DoDrTest();

                if (DoPMT)
                    DoPMTTest();
            }

            HTLS.CloseReport();
        }

        private void DoFSTest()
        {
            // The loop polls once a second until the fast stage reports scan position control
            // mode; with no time limit, Run waits here until that mode is reported.
            FS.BeginScan();

            do
            {
                Env.Sleep(1000);
            } while (FS.Mode != UtilLib.Lexicon.Motor.FastStage.Modes.ModeScanPositionControl);
        }

        private void DoSSTest()
        {
            // Two moves between the fixed targets 0.03 and 0.07, so every call produces motion
            // once the stage is away from 0.03.
            SS.Move(0.03);
            SS.Move(0.07);
        }

        private void DoAFTest()
        {
            // Ten round trips, each stopping 0.00015 inside the motion limits; for example, limits
            // of 0 and 1 give targets of 0.00015 and 0.99985.
            for (int i = 0; i < 10; i++)
            {
                AF.Move(AF.LowMotionLimit + 0.00015);
                AF.Move(AF.HighMotionLimit - 0.00015);
            }
        }

        private void DoCassTest()
        {
            Cass.Move(0.03);
            Cass.Move(0.07);
        }

        private void DoLdrTest()
        {
            Ldr.Move(0.03);
            Ldr.Move(0.07);
        }

        private void DoDrTest()
        {
            // Closes and then opens the door, with targets looked up by position index, so every
            // call leaves the door open.
            Dr.Move(Dr.Position((int)UtilLib.Lexicon.AutoLoader.Door.Positions.Closed));
            Dr.Move(Dr.Position((int)UtilLib.Lexicon.AutoLoader.Door.Positions.Opened));
        }

        private void DoPMTTest()
        {
            // Both channels are set to 400 and then, after a one-second pause, to 100, so each
            // call ends at the lower voltage.
            uint  pmtV = 400;
            GC.SetPMTVoltage(pmtV);
            RC.SetPMTVoltage(pmtV);

            Env.Sleep(1000);  // Wait for stable readback
            
            pmtV = 100;
            GC.SetPMTVoltage(pmtV);
            RC.SetPMTVoltage(pmtV);
        }
    }
}
