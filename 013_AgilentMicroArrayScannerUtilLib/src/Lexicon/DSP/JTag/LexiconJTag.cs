/*
 * Codes for JTag work on the DSP. JTagCtrl items are commands for a data block, its length, a
 * user-code read and a device select, and JTagDevice names the selectable targets. JTagMode and
 * JTagExecErrors are enumerated status items kept next to the JTagModes and JTagExecErrorCodes
 * value lists. JTagParams are status readouts of the transfer. Every base equals its PC number
 * shifted left 8 bits.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.JTag
{
    public enum JTagCtrl                        // motor area; becomes Commands.JTag.xxx in code
    {
        CtrlBase = 0x7e060100,
        [Lexicon(Cmd = true)]               JTagDataBlock = 0x7e060101,
        [Lexicon(Cmd = true)]               JTagDataBlockLength = 0x7e060102,
        [Lexicon(Cmd = true)]               JTagReadUsercode = 0x7e060103,
        [Lexicon(Cmd = true)]               JTagSelect = 0x7e060104,
    }

    public enum JTagDevice
    {
        /// <summary>
        /// Only the base is marked Browsable = false. Each device is computed from it, so DevLaser
        /// is 0x7e060200 + 5 = 0x7e060205, and moving the base moves every device code.
        /// </summary>
        [Lexicon(Browsable = false)]                 DevBase = 0x7e060200,
        [Lexicon(StatusVal = true, NameFull = "None", CmdVal = true)] DevNone = (int)DevBase + 1,
        [Lexicon(StatusVal = true, NameFull = "Autoloader", CmdVal = true)] DevAutoloader = (int)DevBase + 2,
        [Lexicon(StatusVal = true, NameFull = "Driver", CmdVal = true)] DevDriver = (int)DevBase + 3,
        [Lexicon(StatusVal = true, NameFull = "PSD", CmdVal = true)] DevPSD = (int)DevBase + 4,
        [Lexicon(StatusVal = true, NameFull = "Laser", CmdVal = true)] DevLaser = (int)DevBase + 5,
    }

    public enum JTagExecErrorCodes
    {
        /// <summary>
        /// Error codes sit at 0x7e060600, which is PCJTagExecErrorCodes (0x7e0606) shifted left 8
        /// bits; NoError is index 1, not zero, so a value of 0 matches no member.
        /// </summary>
        JTagExecErrorCodesBase = 0x7e060600,
        [Lexicon(StatusVal = true)]                     NoError = 0x7e060601,
        [Lexicon(StatusVal = true)]                     ErrorJTagDeviceUnsupported = 0x7e060602,
        [Lexicon(StatusVal = true)]                     ErrorJTagXsvfTDOMismatch = 0x7e060603,
        [Lexicon(StatusVal = true)]                     ErrorJTagXsvfIllegalCmd = 0x7e060604,
        [Lexicon(StatusVal = true)]                     ErrorJTagXsvfIllegalState = 0x7e060605,
        [Lexicon(StatusVal = true)]                     ErrorJTagXsvfDataOverflow = 0x7e060606,
        [Lexicon(StatusVal = true)]                     ErrorJTagXsvfUnknown = 0x7e060607,
        [Lexicon(StatusVal = true)]                     ErrorJTagModeIllegalCmd = 0x7e060608,
        [Lexicon(StatusVal = true)]                     ErrorJTagUnknown = 0x7e060609,
    }

    public enum JTagExecErrors
    {
        JTagExecErrorsBase = 0x7e060500,
        /// <summary>
        /// Like DspJTagMode, this item is marked as both a command and an enumerated status.
        /// </summary>
        [Lexicon(Cmd = true, Status = true, EnumeratedStatusVal = true)]    XsvfErrorCode = 0x7e060501,
    }

    public enum JTagMode
    {
        ModeBase = 0x7e060300,
        [Lexicon(Status = true, Cmd = true, EnumeratedStatusVal = true)]    DspJTagMode = 0x7e060301,
    }

    public enum JTagModes
    {
        ModesBase = 0x7e060400,
        [Lexicon(StatusVal = true)]         ModeIdle = 0x7e060401,
        [Lexicon(StatusVal = true)]         ModeReadUsercode = 0x7e060402,
        [Lexicon(StatusVal = true)]         ModeSelectDevice = 0x7e060403,
        [Lexicon(StatusVal = true)]         ModeXferBlock = 0x7e060404,
        [Lexicon(StatusVal = true)]         ModeProgBlock = 0x7e060405,
        [Lexicon(StatusVal = true)]         ModeRdyForBlock = 0x7e060406,
        [Lexicon(StatusVal = true)]         ModeError = 0x7e060407,
    }

    public enum JTagParams
    {
        JTagParamsBase = 0x7e060000,
        /// <summary>
        /// The two device items also carry EnumeratedStatusVal, next to the JTagDevice values,
        /// while the later items are plain status numbers.
        /// </summary>
        [Lexicon(Status = true, StatusVal = true, EnumeratedStatusVal = true)]      JTagCurSelDevice = 0x7e060001,
        [Lexicon(Status = true, StatusVal = true, EnumeratedStatusVal = true)]      JTagTargetDevice = 0x7e060002,
        [Lexicon(Status = true, StatusVal = true)]      JTagTargetCPLDUserCode = 0x7e060003,
        /// <summary>
        /// DisplayFormat holds a composite format with one placeholder, so filling in 512 gives
        /// "512 bytes"; JTagXsvfTDORead uses "bits" instead.
        /// </summary>
        [Lexicon(Status = true, StatusVal = true, DisplayFormat = "{0} bytes")]      JTagHostXferd = 0x7e060004,
        [Lexicon(Status = true, StatusVal = true, DisplayFormat = "{0} bytes")]      JTagDspReceived = 0x7e060005,
        [Lexicon(Status = true, StatusVal = true, DisplayFormat = "{0} bytes")]      JTagXsvfProgSent = 0x7e060006,
        [Lexicon(Status = true, StatusVal = true, DisplayFormat = "{0} bits")]      JTagXsvfTDORead = 0x7e060007,
        [Lexicon(Status = true, StatusVal = true)]      JTagXsvfExecDiagInfo = 0x7e060008,
    }

    public enum PC
    {
        /// <summary>
        /// Each later member is one above the one before, so PCJTagCtrl is 0x7e0601 and
        /// PCJTagExecErrorCodes is 0x7e0606; shifted left 8 bits these give CtrlBase 0x7e060100 and
        /// JTagExecErrorCodesBase 0x7e060600.
        /// </summary>
        PCJTagParams = 0x7e0600,
        PCJTagCtrl,
        PCJTagDevice,
        PCJTagMode,
        PCJTagModes,
        PCJTagExecErrors,
        PCJTagExecErrorCodes,
        PCHostErrorCodes,
        PCInfoCodes,
    }
}
