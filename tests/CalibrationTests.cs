using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Agilent.MicroArrayScanner.SubSysLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using Xunit;
using FastStageLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage;
using AutoFocusLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus;
using ActivityResult = Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.ActivityResult;
using DAQLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using SS = Agilent.MicroArrayScanner.UtilLib.Lexicon.SS;

/// <summary>
/// The calibration wizards of DiagCalibTasksCtrl on the running program: each test calls the
/// Instrument and subsystem members in the order the wizard's page handlers call them, on an
/// instrument of its own (the wizards leave the stages and the autofocus where they put them).
/// </summary>
[Collection("Instrument")]
public class CalibrationTests : IClassFixture<ScannerFixture>
{
    private readonly ScannerFixture m_Fixture;
    private Instrument Instr { get { return m_Fixture.ScannerMgr.Instrument; } }

    public CalibrationTests(ScannerFixture fixture)
    {
        m_Fixture = fixture;
    }

    [Fact]
    public void AFGappingWizardHoldsTheAFInConstantModeThenFindsFocus()
    {
        // AFGappingCtrl, step 1: home and place the slow and fast stages (DoStageHoming,
        // DoStagePositioning), then AF positioning (LockSubsys, StartAFConstantMode)
        AutoFocusClass af = Instr.AutoFocus;
        List<SS> afList = new List<SS> { af.GetID() };
        foreach (MotionStage stage in new MotionStage[] { Instr.SlowStage, Instr.FastStage })
        {
            List<SS> list = new List<SS> { ((SubSystem)stage).GetID() };
            Assert.True(Instr.LockSubsys(list, "Homing", 0));
            stage.Uninitialize();
            stage.Home();
            stage.Hold();
            Instr.UnlockSubsys(list, "Homing");
        }
        Instr.SlowStage.Move(50.0e-3);
        Instr.FastStage.Move(25.0e-3);
        Assert.True(Instr.LockSubsys(afList, "Autofocus positioning", 0));
        Assert.True(af.SetLock());
        if (af.Mode != AutoFocusLex.Modes.ModeUninitialized)
            af.Uninitialize();
        double kiLimit = af.PIDParams.KILimit, ki = af.PIDParams.KI;
        af.PIDParams.KILimit = 100.0e-3;
        af.PIDParams.KI = -1.0e-6;
        af.SetPIDParams();
        af.Constant();
        af.ReleaseLock();
        Instr.UnlockSubsys(afList, "InitPSDAlignment");
        Assert.Equal(AutoFocusLex.Modes.ModeConstant, af.Mode);

        // leaving step 1 (StopAFConstantMode), step 2 Find Focus (DoFindFocus): the focus found
        // on the slide's back surface, where the AF is held, within the wizard's 0.2 - 0.3 mm
        Assert.True(af.SetLock());
        af.Uninitialize();
        af.PIDParams.KILimit = kiLimit;
        af.PIDParams.KI = ki;
        af.SetPIDParams();
        af.ReleaseLock();
        if (af.Mode != AutoFocusLex.Modes.ModeOpenLoop)
            af.Home();
        af.Hold();
        Instrument.FindFocusQuality quality = Instr.FindFocusAtCurrentLocation(10000);
        Assert.Equal(ActivityResult.ResultCodes.Success, quality.ActyResult);
        af.Hold();
        af.Move(quality.FirstXIntercept);
        af.Hold();
        Assert.InRange(quality.FirstXIntercept, 0.2e-3, 0.3e-3);
        Assert.Equal(quality.FirstXIntercept, af.CurrentPosition, 6);

        // to the report page (ExitFindFocusAction)
        Assert.True(Instr.LockSubsys(afList, "ExitFindFocusAction", 0));
        af.OpenLoop();
        Instr.UnlockSubsys(afList, "ExitFindFocusAction");
        Assert.Equal(kiLimit, af.PIDParams.KILimit);
    }

    [Fact]
    public void RefractionIndexWizardMeasuresTheSlideAndCalibratesTheIndex()
    {
        // RefractionIndexCtrl, step 1 (OnStartFindFocusClicked, DoFindFocus): slot 1's slide on
        // the first protocol is loaded, focused (find focus on for it) and ejected
        SlotClass slot = new SlotClass(1);
        slot.SetSlotNumber(1);
        slot.CurState = SlotStateType.SLOT_SCANNING;
        slot.UpdateBarcode("", true);
        slot.UpdateBarcode("", false);
        slot.ScanProtocol = m_Fixture.ScannerMgr.ScanProtocolMgr.GetProtocol(new List<string>(m_Fixture.ScannerMgr.ScanProtocolMgr.ProtocolNames)[0]);
        List<int> messages = new List<int>();
        Assert.Equal(ActivityResult.ResultCodes.Success, Instr.LoadSlide(messages, slot, false, 10000));
        Assert.Equal(ActivityResult.ResultCodes.Success, Instr.FindFocus(messages, slot));
        Assert.Equal(ActivityResult.ResultCodes.Success, Instr.EjectSlide(messages, slot, 10000));

        // OnDoFindFocusFinished: the new index from the slide's real thickness (1000 um) and the
        // measured one; the test slide's glass is of the configured index 1.5
        double measured = slot.GlassThickness;
        Assert.InRange(measured, 990.0, 1010.0);
        Assert.Equal(1.5, Instr.SAP.GlassReflectionIndex * (1000.0 / measured), 2);
    }

    [Fact]
    public void PMTRefLightWizardPassesTheDarkCheckAndFindsTheReferenceLightSetPoint()
    {
        // PMTRefLightCalibCtrl, step 2: the ADC calibration, reference light on (at the stored
        // intensity), input on the reference; steps 3 and 5, Set Voltage (DoPMTSetVolt): input on
        // the PMTs, PMTs on (their calibrate loop needs the user's light source on the optical axis)
        DAQClass daq = Instr.DAQ;
        Instr.CalibrateADC(new List<int>());
        daq.SetReferenceLight(DAQLex.RefLightStates.RLSLightOn);
        daq.SetInputSwitch(DAQLex.InputSwitchPositions.ISPReference);
        daq.SetInputSwitch(DAQLex.InputSwitchPositions.ISPPMT);
        daq.SetPMTSwitchPos(DAQLex.PMTSwitchPositions.PMTSwitchOn);

        // step 6, OnCalibRefLEDClick: the dark check (DoAcquireDACData, refused above 100 counts)
        daq.CalibBufferParams.BufferSize = 131072;
        daq.CalibBufferParams.DecimationRate = 0;
        daq.CalibBufferParams.BinningFactor = 256;
        DAQADCData dark = new DAQADCData();
        daq.AcquireCalibration(dark);
        ScanCalibParamsClass offsets = Instr.CurScanCalibParams;
        Assert.True((int)dark.RedHigh.Mean - offsets.RedHighOffset <= 100 && (int)dark.GreenHigh.Mean - offsets.GreenHighOffset <= 100);

        // DoCalibRefLED: the sweep to the set point, the measure at it, the light back on
        PMTRefLightCalibParamsClass calib = new PMTRefLightCalibParamsClass(2, 20, "");
        Assert.Equal(ActivityResult.ResultCodes.Success,
            Instr.CalibPMTRefLightIntensitySetPt(new List<int>(), calib, new System.Threading.ManualResetEvent(false)));
        Assert.InRange(calib.SelectedIntensitySetPt, 0.0, 1.0);
        daq.SetPMTSwitchPos(DAQLex.PMTSwitchPositions.PMTSwitchOn);
        daq.SetReferenceLight(DAQLex.RefLightStates.RLSLightOn, (int)(calib.SelectedIntensitySetPt * 65535));
        DAQADCData lit = new DAQADCData();
        daq.AcquireCalibration(lit);
        daq.SetReferenceLight(DAQLex.RefLightStates.RLSLightOn);
        Assert.True(lit.RedHigh.Mean - offsets.RedHighOffset >= 2000 && lit.GreenHigh.Mean - offsets.GreenHighOffset >= 2000);
    }
}

/// <summary>
/// The check-out scan wizards (DepthScanCtrl, DatumFindingCtrl, UniformityTestCtrl,
/// LinearityJitterTestCtrl) in diagnostic mode: step 2 is DiagScanTestCtrl of the wizard's scan
/// type on the check-out protocol, step 3 the wizard's analysis script on the collated image.
/// </summary>
[Collection("Instrument")]
public class CheckOutWizardTests
{
    [Fact]
    public void UniformityWizardScansOnTheCheckOutProtocolAndAnalysesToAVerdict()
    {
        ScannerFixture fixture = new ScannerFixture(true);
        string output = Path.Combine(Path.GetTempPath(), "CheckOut-" + Guid.NewGuid().ToString("N"));
        try
        {
            ScannerMgrClass mgr = fixture.ScannerMgr;
            Instrument instr = mgr.Instrument;
            COUniformityParamsClass co = instr.COP.COUniformityParams;
            string image = ScanAsTheWizard(mgr, ScanType.SCANTYPE_UNIFORMITY, co.Protocol, output);

            // StartRunAnalysis: the session, the summary, the image, the default script
            HWTestLibSupport.UpdateSessionInfo(Globals.TestOutputDir, "CheckOut", "Uniformity");
            HWTestLibSupport support = new HWTestLibSupport(instr.SerialNumber) { Make = instr.Make, Model = instr.Model };
            ScriptEngine engine = new ScriptEngine { ScannerMgr = mgr };
            support.SetupSummary("CO3-Uniformity", "Uniformity scan Analysis Summary", engine.Env.TestLevel);
            co.TiffFile = image;
            RunDefaultScript(engine, Globals.ScriptDir + @"\CheckOut\CO3-Uniformity\A2-Uniformity_Analysis.cs");
            HWTestLibSupport.CloseSummary();

            // the verdict of each spec is in the summary (the even/odd plot after it needs gnuplot)
            string summary = File.ReadAllText(Path.Combine(HWTestLibSupport.HWSessionTestDir.Replace('\\', '/'), "CO3-Uniformity", "Summary.html"));
            foreach (string spec in new[] { "Red_Global", "Red_Local", "Green_Global", "Green_Local" })
                Assert.Matches(spec + @"_Uniformity_Ratio: [0-9.]+% \[(<|&lt;)=[25]\.0\]\[(Pass|Fail)\]", summary);
        }
        finally
        {
            fixture.Dispose();
            if (Directory.Exists(output))
                Directory.Delete(output, true);
        }
    }

    [Fact]
    public void DepthScanWizardScansThroughTheFocusRangeAndAnalysesToAVerdict()
    {
        ScannerFixture fixture = new ScannerFixture(true);
        string output = Path.Combine(Path.GetTempPath(), "CheckOut-" + Guid.NewGuid().ToString("N"));
        try
        {
            ScannerMgrClass mgr = fixture.ScannerMgr;
            Instrument instr = mgr.Instrument;
            CODepthScanParamsClass co = instr.COP.CODepthScanParams;
            string image = ScanAsTheWizard(mgr, ScanType.SCANTYPE_DEPTHSCAN, co.Protocol, output);

            // DepthScanCtrl.StartRunAnalysis
            HWTestLibSupport.UpdateSessionInfo(Globals.TestOutputDir, "CheckOut", "DepthScan");
            HWTestLibSupport support = new HWTestLibSupport(instr.SerialNumber) { Make = instr.Make, Model = instr.Model };
            ScriptEngine engine = new ScriptEngine { ScannerMgr = mgr };
            support.SetupSummary("CO1-DepthScan", "DepthScan Analysis Summary", engine.Env.TestLevel);
            co.TiffFile = image;
            RunDefaultScript(engine, Globals.ScriptDir + @"\CheckOut\CO1-DepthScan\A2-DepthScan_Analysis.cs");
            HWTestLibSupport.CloseSummary();

            string dir = Path.Combine(HWTestLibSupport.HWSessionTestDir.Replace('\\', '/'), "CO1-DepthScan");
            string summary = File.ReadAllText(Path.Combine(dir, "Summary.html"));
            // the stand-in's chip: a plateau of focus offsets within the spec, centred on the focus
            foreach (string spec in new[] { "Red_Plateau_Size", "Green_Plateau_Size", "Plateau_Size" })
                Assert.Matches(spec + @": [0-9]+\.0 um \[(>|&gt;)=20\.0\] \[Pass\]", summary);
            // find focus in the scan wrote the slide's glass thickness (1 mm) into the image: the
            // thickness correction and the best focus it corrects are within their specs
            Assert.Matches(@"Thickness_correction: -?[0-9]\.[0-9] um \[(<|&lt;)= 6\.7\] \[Pass\]", summary);
            Assert.Matches(@"Best_Focus_Position: -?[0-9]\.[0-9] um \[0 (\+/-|&plusmn;?) 10\.0\] \[Pass\]", summary);
            // then the plot (gnuplot writes its EMF file) and the result
            Assert.True(File.Exists(Path.Combine(dir, "DepthScanAnalysis", "CheckOut_Performance_Plot.txt.emf")));
            Assert.Equal("Pass", engine.Env.ScriptResult);

            // OnAnalysisFinished: the session summary; Save enabled on a pass; OnSaveResults_Click
            // (UpdateFlashFile) saves the best focus PSD value
            Assert.EndsWith("TestSessionSummary.html", support.GenerateSessionSummary());
            Assert.True(instr.COP.CODepthScanResult.Passed);
            string config = SavedConfigFile(mgr, (int)AutoFocusLex.FocusParams.BestFocusPSDValue);
            byte[] shipped = File.ReadAllBytes(config);
            try
            {
                instr.AutoFocus.AFFocusParams.BestFocusPSDValue = instr.COP.CODepthScanResult.BestFocusValue;
                instr.AutoFocus.UpdateServiceConfigParams(mgr.ConfigMgr.InstrumentConfig);
                mgr.ConfigMgr.SaveInstrumentConfig();
                Assert.Equal(instr.COP.CODepthScanResult.BestFocusValue, SavedValue(config, "AutoFocus", "BestFocusPSDValue"), 4);
            }
            finally
            {
                File.WriteAllBytes(config, shipped);
            }
        }
        finally
        {
            fixture.Dispose();
            if (Directory.Exists(output))
                Directory.Delete(output, true);
        }
    }

    [Fact]
    public void LinearityJitterWizardScansOnTheCheckOutProtocolAndAnalysesToAVerdict()
    {
        ScannerFixture fixture = new ScannerFixture(true);
        string output = Path.Combine(Path.GetTempPath(), "CheckOut-" + Guid.NewGuid().ToString("N"));
        try
        {
            ScannerMgrClass mgr = fixture.ScannerMgr;
            Instrument instr = mgr.Instrument;
            COLinearityJitterParamsClass co = instr.COP.COLinearityJitterParams;
            string image = ScanAsTheWizard(mgr, ScanType.SCANTYPE_LINEARITYJITTER, co.Protocol, output);

            // LinearityJitterTestCtrl.StartRunAnalysis
            HWTestLibSupport.UpdateSessionInfo(Globals.TestOutputDir, "CheckOut", "LinearityJitter");
            HWTestLibSupport support = new HWTestLibSupport(instr.SerialNumber) { Make = instr.Make, Model = instr.Model };
            ScriptEngine engine = new ScriptEngine { ScannerMgr = mgr };
            support.SetupSummary("CO4-LinearityJitter", "LinearityJitter scan Analysis Summary", engine.Env.TestLevel);
            co.TiffFile = image;
            RunDefaultScript(engine, Globals.ScriptDir + @"\CheckOut\CO4-LinearityJitter\A2-LinearityJitter_Analysis.cs");
            HWTestLibSupport.CloseSummary();

            // each step's verdict on the stand-in's bar target, each linearity step with its plot
            string dir = Path.Combine(HWTestLibSupport.HWSessionTestDir.Replace('\\', '/'), "CO4-LinearityJitter");
            string summary = File.ReadAllText(Path.Combine(dir, "Summary.html"));
            foreach (string step in new[] { "Vertical", "Horizontal" })
            {
                Assert.Matches(step + @"_Linearity: [0-9.]+ um \[(<|&lt;)=5\.0\] \[Pass\]", summary);
                Assert.True(File.Exists(Path.Combine(dir, "LinearityJitterAnalysis", step + "Linearity_Plot.txt.emf")));
                Assert.Matches(step + @"_Jitter: [0-9.]+ Pixel \[(<|&lt;)=1\.0\] \[Pass\]", summary);
            }
            Assert.True(instr.COP.COLinearityJitterResult.Passed);
        }
        finally
        {
            fixture.Dispose();
            if (Directory.Exists(output))
                Directory.Delete(output, true);
        }
    }

    [Fact]
    public void DatumWizardScansLeftAndRightAndAnalysesToAVerdict()
    {
        ScannerFixture fixture = new ScannerFixture(true);
        string output = Path.Combine(Path.GetTempPath(), "CheckOut-" + Guid.NewGuid().ToString("N"));
        try
        {
            ScannerMgrClass mgr = fixture.ScannerMgr;
            Instrument instr = mgr.Instrument;
            CODatumParamsClass co = instr.COP.CODatumParams;
            // the two scans of one slide: the first keeps it in, the second skips the move-in
            string left = ScanAsTheWizard(mgr, ScanType.SCANTYPE_DATUMFINDING, co.LeftProtocol, output, false, true);
            string right = ScanAsTheWizard(mgr, ScanType.SCANTYPE_DATUMFINDING, co.RightProtocol, output, true, false);

            // DatumFindingCtrl.StartRunAnalysis
            HWTestLibSupport.UpdateSessionInfo(Globals.TestOutputDir, "CheckOut", "Datum");
            HWTestLibSupport support = new HWTestLibSupport(instr.SerialNumber) { Make = instr.Make, Model = instr.Model };
            ScriptEngine engine = new ScriptEngine { ScannerMgr = mgr };
            support.SetupSummary("CO2-Datum", "Datum Analysis Summary", engine.Env.TestLevel);
            co.LeftTiffFile = left;
            co.RightTiffFile = right;
            RunDefaultScript(engine, Globals.ScriptDir + @"\CheckOut\CO2-Datum\A2-Datum_Analysis.cs");
            HWTestLibSupport.CloseSummary();

            // the stand-in's slide carries its marks where the shipped datum puts them
            string dir = Path.Combine(HWTestLibSupport.HWSessionTestDir.Replace('\\', '/'), "CO2-Datum");
            string summary = File.ReadAllText(Path.Combine(dir, "Summary.html"));
            Assert.Matches(@"Rotation_X: -?0\.000 mrad \[0 (\+/-|&plusmn;?) 1\] \[Pass\]", summary);
            Assert.Matches(@"Datum_X: 20\.00 mm \[20[0-9.]* (\+/-|&plusmn;?) 1\.25[0-9]*\] \[Pass\]", summary);
            Assert.Matches(@"Datum_Y: 7\.00 mm \[7[0-9.]* (\+/-|&plusmn;?) 1\.25[0-9]*\] \[Pass\]", summary);
            Assert.Matches(@"Even_Odd_Shift: -?[0-9]+ \[0 (\+/-|&plusmn;?) 2\] \[Pass\]", summary);
            // after the even/odd plot, the red/green laser offsets, each with its plot
            foreach (string axis in new[] { "X", "Y" })
            {
                Assert.Matches(@"Laser_Offset_" + axis + @": -?[0-9]+ um \[0 (\+/-|&plusmn;?) 80[0-9.]*\] \[Pass\]", summary);
                Assert.True(File.Exists(Path.Combine(dir, "DatumAnalysis", "CheckOut_LaserOffset" + axis + "_Plot.txt.emf")));
            }
            Assert.True(File.Exists(Path.Combine(dir, "DatumAnalysis", "CheckOut_EvenOddShift_Plot.txt.emf")));

            // OnAnalysisFinished: the session summary, Save enabled on a pass; OnSaveResults_Click
            // (UpdateFlashFile) saves the datum, the green laser offsets and the even/odd offsets
            support.GenerateSessionSummary();
            CODatumResultClass result = instr.COP.CODatumResult;
            Assert.True(result.Passed);
            string config = SavedConfigFile(mgr, (int)FastStageLex.Positions.RedEvenOddOffset);
            byte[] shipped = File.ReadAllBytes(config);
            try
            {
                Transform trans = new Transform();
                trans.SetDatum(result.DatumX, result.DatumY);
                trans.UpdateConfigParams(mgr.ConfigMgr.InstrumentConfig);
                ScanProtocolClass.GreenLaserOffsetX = result.GreenLaserOffsetX;
                ScanProtocolClass.GreenLaserOffsetY = result.GreenLaserOffsetY;
                ScanProtocolClass.RedEvenOddOffset = result.EvenOddOffset;
                ScanProtocolClass.GreenEvenOddOffset = result.EvenOddOffset;
                new ScanProtocolClass().UpdateConfigParams(mgr.ConfigMgr.InstrumentConfig);
                mgr.ConfigMgr.SaveInstrumentConfig();
                Assert.Equal(result.DatumX, SavedValue(config, "SlowStage", "Datum"), 6);
                Assert.Equal(result.DatumY, SavedValue(config, "FastStage", "Datum"), 6);
                Assert.Equal(result.GreenLaserOffsetX, SavedValue(config, "SlowStage", "GreenLaserOffset"), 9);
                Assert.Equal(result.GreenLaserOffsetY, SavedValue(config, "FastStage", "GreenLaserOffset"), 9);
                Assert.Equal(result.EvenOddOffset, SavedValue(config, "FastStage", "RedEvenOddOffset"), 9);
                Assert.Equal(result.EvenOddOffset, SavedValue(config, "FastStage", "GreenEvenOddOffset"), 9);
            }
            finally
            {
                File.WriteAllBytes(config, shipped);
            }
            // the next start (MainWindow's order) takes the offsets from the configuration, here
            // the shipped one again
            mgr.LoadReadOnlyDeafultConfig();
            mgr.LoadReadWriteConfig();
            mgr.ConfigureInstrument();
            Assert.Equal(0.0, ScanProtocolClass.GreenLaserOffsetX);
            Assert.Equal(0.0, ScanProtocolClass.GreenLaserOffsetY);
        }
        finally
        {
            fixture.Dispose();
            if (Directory.Exists(output))
                Directory.Delete(output, true);
        }
    }

    /// <summary>DiagScanTestCtrl's OnStartScanClicked, DoScan and DoCollate for the slide in slot 1 (a datum run's scans bypass the move in or out).</summary>
    private static string ScanAsTheWizard(ScannerMgrClass mgr, ScanType type, string protocol, string output, bool bypassIn = false, bool bypassOut = false)
    {
        Directory.CreateDirectory(output);
        SlotClass slot = new SlotClass(1);
        slot.CurScanType = type;
        slot.SetSlotNumber(1);
        slot.OutputPath = output;
        slot.CurState = SlotStateType.SLOT_SCANNING;
        slot.UpdateBarcode("", true);
        slot.UpdateBarcode("", false);
        slot.ScanProtocol = mgr.ScanProtocolMgr.GetProtocol(protocol);
        Assert.NotNull(slot.ScanProtocol);
        Assert.Equal(WorkflowResult.ResultCodes.Success, mgr.DoScanSlotWorkflows(slot, bypassIn, bypassOut, null, null));
        ScanClass scan = slot.GetCurrentScanForCollating();
        ((InstrumentBase)mgr.Instrument).CollateScan(scan, 10000);
        ((InstrumentBase)mgr.Instrument).SubmitResults(mgr, scan, 10000);
        return scan.ImageFileName;
    }

    /// <summary>The instrument configuration file that holds the item (the wizards' saves rewrite it).</summary>
    private static string SavedConfigFile(ScannerMgrClass mgr, int item)
    {
        return mgr.ConfigMgr.InstrumentConfig.ContainsItem(item).Replace('\\', '/');
    }

    /// <summary>The value of an item as the configuration file holds it.</summary>
    private static double SavedValue(string file, string subSys, string name)
    {
        return double.Parse((string)XDocument.Load(file).Root.Elements()
            .First(e => (string)e.Attribute("SubSys") == subSys && (string)e.Attribute("ParamName") == name)
            .Attribute("ParamValue"), System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>ExtendedUICtrlBase.StartRunScript with the default script, to its end.</summary>
    private static void RunDefaultScript(ScriptEngine engine, string scriptFile)
    {
        AutoResetEvent ended = engine.SetupEndOfRunCallback(null);
        engine.Compile(HWTestLibTests.DefaultScript(scriptFile));
        Assert.False(engine.CompileResults.Errors.HasErrors, HWTestLibTests.Errors(engine));
        engine.Run();
        Assert.True(ended.WaitOne(600000));
    }
}
