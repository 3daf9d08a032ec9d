using System;
using System.IO;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using SystemStates = Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.System.States;
using Xunit;

/// <summary>
/// The program's start modes other than Normal, as MainWindow passes ScannerApp's start mode on:
/// the scanner manager is made with diagnostics allowed (mode != Normal).
/// </summary>
[Collection("Instrument")]
public class ProgramStartModeTests
{
    [Fact]
    public void DiagnosticModeStartsWithoutConnecting()
    {
        UtilLibSetup.Init();
        ConfigMgrClass.Instance.LoadAppConfig(Globals.ApplicationConfigPath);
        ScannerStandIn.StandIn standIn = ScannerStandIn.Program.Create(new[] { ConfigMgrClass.Instance.AppConfig.GetInt(202245058).ToString(), "--address=" + ConfigMgrClass.Instance.AppConfig.GetString(202245057), "--slots=1" });
        standIn.Start();
        ScannerMgrClass mgr = null;
        try
        {
            // MainWindow in Diagnostic mode: configuration, scan configuration and the instrument's
            // read-only defaults, then the state machines; no connectivity test, firmware check or
            // instrument read-write configuration (the System tab connects when asked)
            LogMsgs.Msgs.Clear();
            ScannerMgrClass.BuildAllLogMsgs();
            mgr = new ScannerMgrClass(true);
            Logger.Instance.Configure(true);
            mgr.Configure(Globals.ApplicationConfigPath);
            mgr.LoadScanConfig(false);
            mgr.LoadReadOnlyDeafultConfig();
            mgr.ConfigureInstrument();
            mgr.StartSMProc(SystemStates.StartUp);
            ScannerFixture.WaitFor(() => mgr.MainState != SystemStates.StartUp, 30);
            Assert.Equal(SystemStates.Diagnostic, mgr.MainState);
            Assert.False(mgr.Connected);
            Assert.Equal(0, standIn.Connections);
        }
        finally
        {
            if (mgr != null)
                mgr.OnExit();
            standIn.Stop();
        }
    }

    [Fact]
    public void AllowDiagModeScansTheQueuedSlots()
    {
        // AllowDiag: the operation screen with the diagnostic screen a menu away; the program
        // connects and initializes as in normal mode
        ScannerFixture fixture = new ScannerFixture(true);
        string output = Path.Combine(Path.GetTempPath(), "AllowDiagScan-" + Guid.NewGuid().ToString("N"));
        try
        {
            ScannerMgrClass mgr = fixture.ScannerMgr;
            Assert.Equal(SystemStates.Diagnostic, mgr.MainState);
            // Mode > Switch to Diagnostic Mode is enabled after the start-up
            ScannerFixture.WaitFor(() => mgr.CanSwitchToDiagMode, 30);
            SlotClass slot = mgr.SlotMgr.Slots[1];
            Assert.Equal(SlotStateType.SLOT_READY, slot.CurState);
            slot.OutputPath = output;
            mgr.SlotMgr.UpdateScanQueue(slot, ScanQueueAction.EnQueue, 0);
            ScannerFixture.WaitFor(() => mgr.SlotMgr.ScanQueue.Count == 0 && mgr.SlotMgr.ScanningSlot == null
                && mgr.MainState == SystemStates.Diagnostic, 600);
            Assert.Equal(SlotStateType.SLOT_COMPLETE, slot.CurState);
            // with diagnostics allowed the slide's barcode is read again as it is loaded
            Assert.Equal(ScannerFixture.Slot2Barcode, slot.Barcode);
            // and again once the scan is done
            ScannerFixture.WaitFor(() => mgr.CanSwitchToDiagMode, 30);
        }
        finally
        {
            fixture.Dispose();
            if (Directory.Exists(output))
                Directory.Delete(output, true);
        }
    }
}
