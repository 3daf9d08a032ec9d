/*
 * Assigns the numeric identifiers for scanner subsystems (SS), their categories (SSC) and
 * simulated subsystems (SSSim), and the Lexicon attributes give some of them a full and a brief
 * display name. In all three enums a member's value shifted right by 8 bits equals its SSC number:
 * for example, 0x301 (SSCassette) falls in 3, SSCAutoLoader, and 0x7F81 falls in 127, SSCMonitor.
 * The same SS number appears inside the cassette lexicon ids. PC.PCMode is 0x00030101, which is
 * 0x301 shifted left 8 plus page 1, and shifting that left 8 again gives Mode.ModeBase,
 * 0x03010100. Those cassette ids are written as literals, so they do not follow a change made
 * here.
 */
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon
{
    /// <summary>
    /// The scan system subsystem Ids
    /// </summary>
    public enum SS : int
    {
        #region System
        /// <summary>
        /// The low byte numbers each subsystem within its category, starting at 1, and the leading
        /// 0x1 puts Instrument and Subsystem in SSCInstrument.
        /// </summary>
        [Lexicon(NameFull = "Instrument", NameBrief = "Instr")]
        SSInstrument = 0x101,       // instrument subsystem Id
        [Lexicon(NameFull = "Subsystem", NameBrief = "SubSys")]
        SSSubSystem = 0x102,            // subsystem Id (optional)
        #endregion
        #region Motor
        /// <summary>
        /// These are the motor stages, category 2. SSSim repeats these three names at 0xE01 to
        /// 0xE03, in category 14.
        /// </summary>
        [Lexicon(NameFull = "FastStage", NameBrief = "FS")]
        SSFastStage             = 0x201,
        [Lexicon(NameFull = "SlowStage", NameBrief = "SS")]
        SSSlowStage             = 0x202,
        [Lexicon(NameFull = "Autofocus", NameBrief = "AF")]
        SSAutoFocus             = 0x203,
        #endregion
        #region AutoLoader
        /// <summary>
        /// Cassette, Loader and Door make up category 3. 0x301 leads every cassette id in the
        /// document, such as PC.PCFlash 0x00030100 and the MoveParams base 0x03010F40.
        /// </summary>
        [Lexicon(NameFull = "Cassette", NameBrief = "Cas")]
        SSCassette              = 0x301,
        [Lexicon(NameFull = "Loader", NameBrief = "Ldr")]
        SSLoader                = 0x302,
        [Lexicon(NameFull = "Door", NameBrief = "Dr")]
        SSDoor                  = 0x303,
        #endregion
        #region Laser
        /// <summary>
        /// These lasers are category 4. The simulated green and red lasers use the separate SSSim
        /// values 0x1101 and 0x1102, in category 17.
        /// </summary>
        [Lexicon(NameFull = "Laser", NameBrief = "Laser")]
        SSGeneralLaser          = 0x401,
        [Lexicon(NameFull = "GreenLaser", NameBrief = "GLaser")]
        SSGreenLaser            = 0x402,
        [Lexicon(NameFull = "RedLaser", NameBrief = "RLaser")]
        SSRedLaser              = 0x403,
        #endregion
        #region DataAcquistion
        /// <summary>
        /// These are the acquisition subsystems, category 5, and each has both a NameFull and a
        /// NameBrief.
        /// </summary>
        [Lexicon(NameFull = "DAQ", NameBrief = "DAQ")]
        SSDAQ                   = 0x501, 
        [Lexicon(NameFull = "GreenChannel", NameBrief = "GChan")]
        SSGreenChannel          = 0x502,
        [Lexicon(NameFull = "RedChannel", NameBrief = "RChan")]
        SSRedChannel            = 0x503,
        [Lexicon(NameFull = "AdcDCM", NameBrief = "DCM")]
        SSAdcDCM                = 0x504,
        [Lexicon(NameFull = "SDRamDCM", NameBrief = "SDRamDCM")]
        SSSDRamDCM              = 0x505,
        /// <summary>
        /// These three have no Lexicon attribute here, and their 0x6 prefix puts them in
        /// SSCDataCollection, 6.
        /// </summary>
        SSLineDataProcessor     = 0x601,
        SSScanCollator          = 0x602,
        SSUSBDataAcquisition    = 0x603,
        #endregion
        #region Debug
        /// <summary>
        /// 0x7E01 to 0x7E06 fall in category 0x7E, which is 126, SSCDSP, well above the ordinary
        /// categories.
        /// </summary>
        SSHostInterop           = 0x7E01,
        SSDSPTrace              = 0x7E02,
        SSDSPInstr              = 0x7E03,
        SSDSPDisplay            = 0x7E04,
        SSDSPExecutionThread    = 0x7E05,
        SSDSPJTag               = 0x7E06,
        #endregion
        #region SmartCard
        /// <summary>
        /// 0x701 belongs to category 7, SSCSmartCard, even though it comes after the Debug block in
        /// source order.
        /// </summary>
        SSSmartCardHostInterop  = 0x701,
        #endregion
        #region state machines
        /// <summary>
        /// State-machine ids have a two-digit prefix: 0x1001 shifted right 8 is 0x10, which is 16,
        /// SSCStateMachines. These members set NameFull only.
        /// </summary>
        [Lexicon(NameFull = "GeneralStates")]
        SSGeneralStates         = 0x1001,
        [Lexicon(NameFull = "SystemStates")]
        SSSystemStates          = 0x1002,
        [Lexicon(NameFull = "ErrorStates")]
        SSErrorStates           = 0x1003,
        [Lexicon(NameFull = "CassetteStates")]
        SSCassetteStates        = 0x1004,
        [Lexicon(NameFull = "ScanState")]
        SSScanStates            = 0x1005,
        [Lexicon(NameFull = "CollateStates")]
        SSCollateStates         = 0x1006,
        #endregion
        #region workflow
        /// <summary>
        /// Workflows are category 8. The result id at 0x801 has no attribute, while each workflow
        /// after it has a NameFull.
        /// </summary>
        SSWorkflowResult        = 0x801,
        [Lexicon(NameFull = "GeneralWorkflow")]
        SSGeneralWf             = 0x802,
        [Lexicon(NameFull = "ScanSlot")]
        SSScanSlotWf            = 0x803,
        [Lexicon(NameFull = "Calibrate")]
        SSCalibScanWf           = 0x804,
        [Lexicon(NameFull = "ScanCassette")]
        SSScanCassetteWf        = 0x805,
        [Lexicon(NameFull = "ConnectToInstr")]
        SSConnectWf             = 0x806,
        [Lexicon(NameFull = "InitInstr")]
        SSInitInstrWf           = 0x807,
        [Lexicon(NameFull = "Warmup")]
        SSWarmupWf              = 0x808,
        /// <summary>
        /// NameFull is not unique within SS. OpenDoor, CloseDoor, Shutdown, CollateSlot and
        /// ResyncDSPSlotLEDs each appear on both a workflow and an activity, and CalibPMTRefLight
        /// appears on both an activity and a wizard, so only the value tells such pairs apart.
        /// </summary>
        [Lexicon(NameFull = "OpenDoor")]
        SSOpenDoorWf            = 0x809,
        [Lexicon(NameFull = "CloseDoor")]
        SSCloseDoorWf           = 0x80A,
        [Lexicon(NameFull = "CollateSlot")]
        SSCollateSlotWf         = 0x80B,
        [Lexicon(NameFull = "CollateQueue")]
        SSCollateQueueEntryWf   = 0x80C,
        [Lexicon(NameFull = "Shutdown")]
        SSShutdownWf            = 0x80D,
        [Lexicon(NameFull = "SubmitSlot")]
        SSSubmitSlotWf          = 0x80E,
        [Lexicon(NameFull = "ShutDownLasers")]
        SSShutDownLasersWf      = 0x80F,
        [Lexicon(NameFull = "ResyncDSPSlotLEDs")]
        ResyncDSPSlotLEDsWf     = 0x810,
        #endregion
        #region Activity
        /// <summary>
        /// Activities are category 9 and run without gaps from 0x901 to 0x927, so the next free
        /// value in this block is 0x928.
        /// </summary>
        SSActivityResult        = 0x901,
        [Lexicon(NameFull = "GeneralActivity")]
        SSGeneralActivity       = 0x902,
        [Lexicon(NameFull = "ConfigureInstr")]
        SSConfigure             = 0x903,
        [Lexicon(NameFull = "ConnectInstr")]
        SSConnect               = 0x904,
        [Lexicon(NameFull = "StartLasers")]
        SSStartLasers           = 0x905,
        [Lexicon(NameFull = "InitCassetteLEDS")]
        SSInitCassetteLeds      = 0x906,
        [Lexicon(NameFull = "InitDoor")]
        SSInitDoor              = 0x907,
        [Lexicon(NameFull = "InitCassette")]
        SSInitCassette          = 0x908,
        [Lexicon(NameFull = "InitLoader")]
        SSInitLoader            = 0x909,
        [Lexicon(NameFull = "HomeStages")]
        SSHomeStages            = 0x90A,
        [Lexicon(NameFull = "ClearLoader")]
        SSClearLoader           = 0x90B,
        [Lexicon(NameFull = "WarmupLasers")]
        SSWarmupLasers          = 0x90C,
        [Lexicon(NameFull = "Shutdown")]
        SSShutdown              = 0x90D,
        [Lexicon(NameFull = "OpenDoor")]
        SSOpenDoor              = 0x90E,
        [Lexicon(NameFull = "CloseDoor")]
        SSCloseDoor             = 0x90F,
        [Lexicon(NameFull = "CalibPMT")]
        SSCalibPMT              = 0x910,
        [Lexicon(NameFull = "CalibADC")]
        SSCalibADC              = 0x911,
        [Lexicon(NameFull = "LoadSlide")]
        SSLoadSlide             = 0x912,
        [Lexicon(NameFull = "EjectSlide")]
        SSEjectSlide            = 0x913,
        [Lexicon(NameFull = "FindFocus")]
        SSFindFocus             = 0x914,
        [Lexicon(NameFull = "FeedForward")]
        SSFeedForward           = 0x915,
        [Lexicon(NameFull = "ReadBarcodes")]
        SSReadBarcodes          = 0x916,
        [Lexicon(NameFull = "CalibrateCassettePositions")]
        SSCalibrateCassettePositions = 0x917,
        [Lexicon(NameFull = "ValidateCassettePositions")]
        SSValidateCassettePositions = 0x918,
        [Lexicon(NameFull = "CassetteFindHighLimit")]
        SSCassetteFindHighLimit = 0x919,
        [Lexicon(NameFull = "SlowStageLowerLimit")]
        SSSlowStageLowerLimit   = 0x91A,
        [Lexicon(NameFull = "SetLoaderArmZeroPosition")]
        SSLoaderArmZeroPosition = 0x91B,
        [Lexicon(NameFull = "MoveCassette")]
        SSMoveCassette          = 0x91C,
        [Lexicon(NameFull = "ScanSlide")]
        SSScanSlide             = 0x91D,
        [Lexicon(NameFull = "CollateSlot")]
        SSCollateSlot           = 0x91E,
        [Lexicon(NameFull = "SaveScanData")]
        SSSaveScanData          = 0x91F,
        [Lexicon(NameFull = "SaveRemoteData")]
        SSSaveRemoteData        = 0x920,
        [Lexicon(NameFull = "SubmitScan")]
        SSSubmitScan            = 0x921,
        [Lexicon(NameFull = "ShutDownLaser")]
        SSShutDownLasers        = 0x922,
        [Lexicon(NameFull = "UpdateDSPSlotLED")]
        SSUpdateDSPSlotLED      = 0x923,
        [Lexicon(NameFull = "ResyncDSPSlotLEDs")]
        SSResyncDSPSlotLEDs     = 0x924,
        [Lexicon(NameFull = "UpdateDSPStatusLed")]
        SSUpdateDSPStatusLed    = 0x925,
        [Lexicon(NameFull = "CalibPMTRefLight")]
        SSCalibPMTRefLight      = 0x926,
        [Lexicon(NameFull = "CheckDarkNoise")]
        SSCheckDarkNoise        = 0x927,
        #endregion
        #region Calib Wizard
        /// <summary>
        /// Calibration wizards are category 10, because 0xA is 10.
        /// </summary>
        [Lexicon(NameFull = "GeneralCalibWizard")]
        SSGeneralCalibWiz       = 0xA01,
        [Lexicon(NameFull = "CalibLaserPD")]
        SSCalibLaserPDWiz       = 0xA02,
        [Lexicon(NameFull = "ManuallyCalibLaserPD")]
        SSManuallyCalibLaserPDWiz = 0xA03,
        [Lexicon(NameFull = "CalibPMTRefLight")]
        SSCalibPMTRefLightWiz   = 0xA04,
        #endregion
        #region ScriptedTesting
        /// <summary>
        /// Scripted testing is category 11, because 0xB is 11.
        /// </summary>
        [Lexicon(NameFull = "GeneralScriptedTesting")]
        SSGeneralScriptedTesting   = 0xB01,
        #endregion
        #region Others
        /// <summary>
        /// These host-side services have no Lexicon attribute, and their 0xC prefix is 12, SSCHost.
        /// </summary>
        SSScanSm                = 0xC01,
        SSScannerTimeOuts       = 0xC02,
        SSScannerMgr            = 0xC03,
        SSScanConfig            = 0xC04,
        SSScript                = 0xC05,
        SSAtomHandler           = 0xC06,
        SSHWStatus              = 0xC07,
        SSStatus                = 0xC08,
        SSCmdMgr                = 0xC09,
        SSCommLayer             = 0xC0A,
        SSLogger                = 0xC0B,
        SSExtData               = 0xC0C,
        SSConfig                = 0xC0D,
        SSAppConfig             = 0xC0E,
        SSFFT                   = 0xC0F,
        SSStatusMonitor         = 0xC10,
        SSStats                 = 0xC11,
        SSCrypt                 = 0xC12,
        SSCheckOutParams        = 0xC13,
        SSSafetyLimits          = 0xC14,
        SSUsageTracking         = 0xC15,
        #endregion
        #region Monitors
        /// <summary>
        /// Board monitors are category 127, 0x7F. Each status monitor below equals its board
        /// monitor plus 0x80; for example, main board 0x7F01 pairs with 0x7F81, so the six pairs
        /// share their low digit.
        /// </summary>
        SSMainBoardMonitor      = 0x7F01,
        SSPMTBoardMonitor       = 0x7F02,
        SSPSDBoardMonitor       = 0x7F03,
        SSALBoardsMonitor       = 0x7F04,       // 4.5 name was sampling bd
        SSLaserBoardMonitor     = 0x7F05,
        SSDriverBoardMonitor    = 0x7F06,
        SSMainBoardStatusMonitor = 0x7F81,
        SSPMTBoardStatusMonitor = 0x7F82,
        SSPSDBoardStatusMonitor = 0x7F83,
        SSALBoardsStatusMonitor = 0x7F84,       // 4.5 name was sampling bd
        SSLaserBoardStatusMonitor = 0x7F85,
        SSDriverBoardStatusMonitor = 0x7F86,
        /// <summary>
        /// SSBoardInfo follows the status monitors at 0x7F87 and has no board-monitor partner at
        /// 0x7F07.
        /// </summary>
        SSBoardInfo             = 0x7F87,
        #endregion
        #region Microarray Sim Subsystems (Formerly Dispatcher/Simulator Control)
        // ss_id values for simulated subsystems
        SSSimHostInterop        = 0xD01,        // 4.5 was 0xBB01
        #endregion
    }

    /// <summary>
    /// The scan system subsystem Categories
    /// </summary>
    public enum SSC : int
    {
        /// <summary>
        /// Each category number equals the value shifted right 8 of the SS or SSSim members in it.
        /// Categories 1 to 13 and 16 hold SS members, and 14, 15 and 17 to 20 hold SSSim members.
        /// </summary>
        SSCInstrument	    = 1,
        SSCMotor            = 2,
        SSCAutoLoader       = 3,
        SSCLaser 	        = 4,
        SSCDataAcquisition	= 5,
        SSCDataCollection   = 6,
        SSCSmartCard        = 7,
        SSCWorkflow         = 8,
        SSCActivity 	    = 9,
        SSCCalibWizard      = 10,
        SSCScriptedTesting  = 11,

        /// <summary>
        /// 12 holds the SS members in the 0xC block, and 13 holds SSSimHostInterop at 0xD01.
        /// </summary>
        SSCHost             = 12,
        SSCSimulatorHost    = 13,
        SSCMotorSim         = 14,
        SSCAutoLoaderSim    = 15,
        SSCStateMachines    = 16,
        SSCLaserSim         = 17,
        SSCDAQSim           = 18,
        SSCMicroArraySim    = 19,
        SSCDSPSim           = 20,
        /// <summary>
        /// 126 and 127 are 0x7E and 0x7F, the prefixes of the Debug and Monitors blocks in SS,
        /// which leaves 21 to 125 unused.
        /// </summary>
        SSCDSP              = 126,
        SSCMonitor          = 127,
    }

    /// <summary>
    /// This is a separate enum, so its names may repeat SS names with different values:
    /// SSSim.SSFastStage is 0xE01 while SS.SSFastStage is 0x201.
    /// </summary>
    public enum SSSim : int
    {
        // laser
        SSGreenLaser        = 0x1101,
        /// <summary>
        /// Both simulated lasers fall in category 0x11, which is 17, SSCLaserSim.
        /// </summary>
        SSRedLaser          = 0x1102,

        // control
        SSIntegrator        = 0x1201,
        /// <summary>
        /// The analog channels share category 18, SSCDAQSim, with the integrator at 0x1201.
        /// </summary>
        SSGreenAnalogChannel= 0x1202,
        SSRedAnalogChannel  = 0x1203,

        /// <summary>
        /// The stages at 0xE0x fall in category 14, SSCMotorSim, even though they are listed
        /// between the DAQ and microarray blocks.
        /// </summary>
        SSFastStage         = 0xE01,
        SSSlowStage         = 0xE02,
        SSAutoFocus         = 0xE03,

        /// <summary>
        /// Both microarray entries fall in 0x13, which is 19, SSCMicroArraySim.
        /// </summary>
        SSMicroArray        = 0x1301,
        SSMAImage           = 0x1302,

        // Cassettes
        SSCassetteSettings  = 0xF01,
        /// <summary>
        /// Both cassette entries share category 15, SSCAutoLoaderSim.
        /// </summary>
        SSReadBarcodeFile   = 0xF02,

        /// <summary>
        /// 0x14 is 20, SSCDSPSim, the highest simulator category.
        /// </summary>
        SSSimControl        = 0x1401,
    }
}
