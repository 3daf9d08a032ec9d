using System;
using System.Linq;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ
{
    //
    // The following are allocated and pushed into Lexicon.cs
    //

    /// <summary>
    /// Timing parameters for performing calibration scans.  Unit in lines.
    /// 
    /// Both of these must be set via flash configuration or guard rails will block calibration.
    /// </summary>
    public enum CalibrationModeParams
    {
        /// <summary>
        /// Without this base the members would be numbered from 0. With it, NumCalibSamples is
        /// 0x05010f01 and DecimationRate is 0x05010f02.
        /// </summary>
        CMPBase = 0x05010f00,   // required for Int32 to work correctly...
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel, Cmd = true)] NumCalibSamples,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel, Cmd = true)] DecimationRate, 
    }

    /// <summary>
    /// Contains conversion factors derived from order configuration files.  
    /// Shown here to main class hierarchy is complete.
    /// </summary>
    public enum ConversionFactors
    {
		/// <summary>
		/// The low byte 0x40 puts these float factors in the float range of area 0x050111.
		/// DACFullScaleVoltage is 0x05011141.
		/// </summary>
		ConversionFactorsFloatBase = 0x05011140,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Service)] DACFullScaleVoltage,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Service)] ADCFullScaleVoltage,
    }

    /// <summary>
    /// Enumeration of error codes intended to be displayed for immediate access to info concerning
    /// error conditions internal to the DSP.
    /// </summary>
    public enum ErrorCodes
    {
        /// <summary>
        /// Members take successive values from this base, so Dummy is 0x05010601 and NoError is
        /// 0x05010602. Inserting a member shifts every later code.
        /// </summary>
        ErrorCodesBase = 0x05010600,   // required to have int
        [Lexicon(StatusVal = true)] Dummy,
        [Lexicon(StatusVal = true)] NoError,
        [Lexicon(StatusVal = true)] InputSwitchError,
        [Lexicon(StatusVal = true)] AllocationFailure,
        [Lexicon(StatusVal = true)] LineDataBufferFailure,
        [Lexicon(StatusVal = true)] PixelsPerLineNotSet,
        [Lexicon(StatusVal = true)] NumCalibSamplesNotSet,
        [Lexicon(StatusVal = true)] EncoderError,
        [Lexicon(StatusVal = true)] PixelClockError,
        [Lexicon(StatusVal = true)] LineLengthError,
        [Lexicon(StatusVal = true)] MaxSignalExceeded,
        [Lexicon(StatusVal = true)] MaxMaxSignalExceeded,
        [Lexicon(StatusVal = true)] LineNotAvailableError,
        [Lexicon(StatusVal = true)] ScanAborted,
    }

    /// <summary>
    /// Current error code for data acquisition.
    /// </summary>
    public enum Errors  // enumerated DAQ error area
    {
        /// <summary>
        /// LastErrorCode is 0x05010501 and reports an ErrorCodes value.
        /// </summary>
        ErrorsBase = 0x05010500,
        [Lexicon(Status = true, Cmd = true, EnumeratedStatusVal = true)]    LastErrorCode,
    }

    /// <summary>
    /// The following are flash variable values affects PMT high voltage
    /// and we don't want correct step response when they change.  Guess some test
    /// really needs to change them.
    /// </summary>
    public enum Flash	// commands/params like PMT Gain and PMT_SAFETY which are set by the user for normal operations
    {
        /// <summary>
        /// PMTSafety is the only integer entry here, at 0x05011001. It is a command rather than a
        /// flash setting.
        /// </summary>
        CPMTFBase = 0x05011000,   // required to have int
        [Lexicon(Cmd = true)] PMTSafety,
        /// <summary>
        /// From here the float flash values are numbered: PMTMaxDelta is 0x05011041 and
        /// CalibratedSensitivity is 0x0501104a. Their order fixes these numbers.
        /// </summary>
        CPMTFBaseFloat = 0x05011040,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel)] PMTMaxDelta,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel)] PMTVoltageRelativeTolerance,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel)] PMTVoltageAbsTolerance,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel)] PMTVoltageTimeConstant,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel)] PMTGainExponent,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel)] PMTMaxSignal,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel)] PMTMaxSignalTimeConstant,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel)] PMTMaxMaxSignal,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel)] PMTMaxMaxSignalTimeConstant,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel)] CalibratedSensitivity,
    }

    /// <summary>
    /// Command and status enumerations for input switch.  Eventually we want to write the switch
    /// handling for future multi-pad arrays (now 2 pads, but design could go to 4).
    /// </summary>
    public enum InputSwitchControl
    {
        /// <summary>
        /// ISCControl is 0x05010701 and is written. ISCStatus is 0x05010702 and reports an
        /// InputSwitchPositions value.
        /// </summary>
        ISCBase = 0x05010700,
        [Lexicon(Cmd = true)]              ISCControl,    // set switch control
        [Lexicon(Status = true, EnumeratedStatusVal = true)]	ISCStatus,    // get switch status
    }

    public enum InputSwitchPositions
    {
        /// <summary>
        /// Positions run from ISPReference at 0x05010801 to ISPADCWordToggle at 0x0501080f. A new
        /// position should be added at the end.
        /// </summary>
        ISPBase = 0x05010800,   // required for Int32 to work correctly...
        [Lexicon(CmdVal = true, StatusVal = true)]	ISPReference,
        [Lexicon(CmdVal = true, StatusVal = true)]	ISPOffset,
        [Lexicon(CmdVal = true, StatusVal = true)]	ISPPMT,
        [Lexicon(CmdVal = true, StatusVal = true)]	ISPSwitched,
        [Lexicon(CmdVal = true, StatusVal = true)]	ISPMonitor,
        [Lexicon(CmdVal = true, StatusVal = true)]	ISPDMACounter,
        [Lexicon(CmdVal = true, StatusVal = true)]	ISPPRBS,
        [Lexicon(CmdVal = true, StatusVal = true)]	ISPSDPattern,
        [Lexicon(CmdVal = true, StatusVal = true)]	ISPGated,
        [Lexicon(CmdVal = true, StatusVal = true)]	ISPSwitchedGreen,
        [Lexicon(CmdVal = true, StatusVal = true)]	ISPSwitchedRed,
        [Lexicon(CmdVal = true, StatusVal = true)]	ISPADCFullScale,
        [Lexicon(CmdVal = true, StatusVal = true)]	ISPADCZeroScale,
        [Lexicon(CmdVal = true, StatusVal = true)]	ISPADCBitToggle,
        [Lexicon(CmdVal = true, StatusVal = true)]	ISPADCWordToggle,
    }
}
