/*
 * Codes for DSP status and housekeeping: command sync, fan tachometers, the watchdog, error and
 * result codes, the init flag and the status stream period. Each enum's base is its PC number
 * shifted left 8 bits, so PCWatchdogTimer 0x7e0102 gives WatchdogBase 0x7e010200. Items are marked
 * Status, Cmd or both. StatusVal members form the value lists kept beside the EnumeratedStatusVal
 * items.
 */
using System;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Status
{
    public enum CommandSync
    {
        CommandSyncBase = 0x7e010000,
        /// <summary>
        /// LastCmdID is a plain status number with no enumerated value list, unlike LastCmdResult
        /// below it.
        /// </summary>
        [Lexicon(Status = true)]                LastCmdID = 0x7e010001,
        [Lexicon(Status = true, EnumeratedStatusVal = true)]                  LastCmdResult = 0x7e010002,
    }

    public enum ErrorCodes
    {
        /// <summary>
        /// Codes run without gaps from 0x7e010501 to 0x7e010519; NoError takes index 1, so 0 is not
        /// a member.
        /// </summary>
        ErrorCodesBase = 0x7e010500,
        [Lexicon(StatusVal = true)]    NoError = 0x7e010501,

        [Lexicon(StatusVal = true)]    ErrorTracingCreateMessage = 0x7e010502,
        [Lexicon(StatusVal = true)]    ErrorTracingMessageSize = 0x7e010503,
        [Lexicon(StatusVal = true)]    ErrorTraceMessageMalloc = 0x7e010504,
        [Lexicon(StatusVal = true)]	ErrorMissedServoTick = 0x7e010505,
        [Lexicon(StatusVal = true)]	ErrorServoLoopCounterSynchFailed = 0x7e010506,
        [Lexicon(StatusVal = true)]	ErrorDSPADCDCMPhaseAdjustFailed = 0x7e010507,
        [Lexicon(StatusVal = true)]	ErrorDSPADCDCMRunLengthTooShort = 0x7e010508,
        [Lexicon(StatusVal = true)]	ErrorDSPSDRAMDCMSyncFailed = 0x7e010509,
        [Lexicon(StatusVal = true)]	ErrorDSPSDRAMDCMRunLengthTooShort = 0x7e01050a,
        [Lexicon(StatusVal = true)]    ErrorEchoToData = 0x7e01050b,
        [Lexicon(StatusVal = true)]    ErrorTraceUnknownPayloadType = 0x7e01050c,
        [Lexicon(StatusVal = true)]    ErrorWriteDiagnosticDACBadChannel = 0x7e01050d,
        [Lexicon(StatusVal = true)]    ErrorDataUnknownPayloadType = 0x7e01050e,
        [Lexicon(StatusVal = true)]    ErrorTracingWriteNVBuffer = 0x7e01050f,
        [Lexicon(StatusVal = true)]    ErrorDataPointerOverflow = 0x7e010510,
        [Lexicon(StatusVal = true)]    ErrorLineDataCreateMessage = 0x7e010511,
        [Lexicon(StatusVal = true)]    ErrorDSPSDRAMDCMInvalidPageAllZero = 0x7e010512,
        [Lexicon(StatusVal = true)]    ErrorDSPSDRAMDCMInvalidPageAllOne = 0x7e010513,
        [Lexicon(StatusVal = true)]    ErrorDSPSDRAMDCMInvalidPageAllTwo = 0x7e010514,
        [Lexicon(StatusVal = true)]    ErrorDSPSDRAMDCMInvalidPageAllThree = 0x7e010515,
        [Lexicon(StatusVal = true)]    ErrorDSPSDRAMDCMInvalidPageAllFour = 0x7e010516,
        [Lexicon(StatusVal = true)]	ErrorDSPADCDCMRunLengthTooMany = 0x7e010517,
        [Lexicon(StatusVal = true)]	ErrorDSPWrongBoardsDetected = 0x7e010518,
        [Lexicon(StatusVal = true)] ErrorMissedWatchdogKick = 0x7e010519,
    }

    public enum Errors
    {
        ErrorsBase = 0x7e010300,
        /// <summary>
        /// CurrentState is the only enumerated status item in the Errors area at 0x7e0103.
        /// </summary>
        [Lexicon(Status = true, EnumeratedStatusVal = true)]    CurrentState = 0x7e010301,
    }

    public enum InitStatus
    {
        InitStatusBase = 0x7e010600,
        /// <summary>
        /// isDSPInitialized is a status item without EnumeratedStatusVal, so no value list goes
        /// with it.
        /// </summary>
        [Lexicon(Status = true)]        isDSPInitialized = 0x7e010601,
    }

    public enum PC
    {
        /// <summary>
        /// Only the first member has an explicit value and each later one adds 1, so PCErrorCodes
        /// is 0x7e0105, which shifted left 8 bits gives ErrorCodesBase 0x7e010500.
        /// </summary>
        PCCommandSync = 0x7e0100,
        PCTachometers,
        PCWatchdogTimer,
        PCErrors,
        PCResultErrorCodes,
        PCErrorCodes,
        PCInitStatus,
        PCStatusUpdate
    }

    /// <summary>
    /// This area is PCStatusUpdate (0x7e0107) shifted left by 8 bits: the host asks the DSP to
    /// start its status stream with this period.
    /// </summary>
    public enum StatusUpdate
    {
        StatusUpdateBase = 0x7e010700,
        /// <summary>
        /// StatusPeriod is marked only as a command; its DisplayFormat turns a period of 250 into
        /// "250 ms".
        /// </summary>
        [Lexicon(Cmd = true, DisplayFormat = "{0} ms")]    StatusPeriod = 0x7e010701,
    }

    public enum ResultErrorCodes
    {
        /// <summary>
        /// Result codes run from ResultOk at 0x7e010401 to ErrorIllegalPeekPokeCommand at
        /// 0x7e010424, one per index with no gaps.
        /// </summary>
        ResultCodesBase = 0x7e010400,
        [Lexicon(StatusVal = true)]	ResultOk = 0x7e010401,
        [Lexicon(StatusVal = true)]	ErrorAssignInt = 0x7e010402,
        [Lexicon(StatusVal = true)]	ErrorAssignFloat = 0x7e010403,
        [Lexicon(StatusVal = true)]	ErrorAssignBitField = 0x7e010404,
        [Lexicon(StatusVal = true)]	ErrorCommandAtomLength = 0x7e010405,
        [Lexicon(StatusVal = true)]	ErrorCommandPayloadSize = 0x7e010406,
        [Lexicon(StatusVal = true)]	ErrorCommandUnknownAtomType = 0x7e010407,
        [Lexicon(StatusVal = true)]	ErrorCommandUnknownSubsystem = 0x7e010408,
        [Lexicon(StatusVal = true)]	ErrorAuxEncoderUnknownPC = 0x7e010409,
        [Lexicon(StatusVal = true)]	ErrorAuxEncoderParseControlMode = 0x7e01040a,
        [Lexicon(StatusVal = true)]	ErrorAuxEncoderParseUnknownTraceChannel = 0x7e01040b,
        [Lexicon(StatusVal = true)]	ErrorAuxEncoderParseGeneral = 0x7e01040c,
        [Lexicon(StatusVal = true)]	ErrorAuxEncoderParseGeneralWrongMode = 0x7e01040d,
        [Lexicon(StatusVal = true)]	ErrorAuxEncoderParseGeneralLengthNotOne = 0x7e01040e,
        [Lexicon(StatusVal = true)]	ErrorAuxEncoderParseErrors = 0x7e01040f,
        [Lexicon(StatusVal = true)]	ErrorTracingUnknownPC = 0x7e010410,
        [Lexicon(StatusVal = true)]	ErrorTracingParseUnknownParameter = 0x7e010411,
        [Lexicon(StatusVal = true)]	ErrorTracingCantSetParameters = 0x7e010412,
        [Lexicon(StatusVal = true)]	ErrorTracingParseMode = 0x7e010413,
        [Lexicon(StatusVal = true)]	ErrorTracingParseUnknownMode = 0x7e010414,
        [Lexicon(StatusVal = true)]	ErrorTracingParseTraceMode = 0x7e010415,
        [Lexicon(StatusVal = true)]	ErrorTracingParseUnknownTraceChannel = 0x7e010416,
        [Lexicon(StatusVal = true)]	ErrorTracingParseUnknownDACChannel = 0x7e010417,
        [Lexicon(StatusVal = true)]	ErrorTracingParseUnknownDACScale = 0x7e010418,
        [Lexicon(StatusVal = true)]	ErrorTracingParseUnknownDACOffset = 0x7e010419,
        [Lexicon(StatusVal = true)]	ErrorDAQUnknownPC = 0x7e01041a,
        [Lexicon(StatusVal = true)]	ErrorDAQParseControlMode = 0x7e01041b,
        [Lexicon(StatusVal = true)]	ErrorLaserUnknownPC = 0x7e01041c,
        [Lexicon(StatusVal = true)]	ErrorLaserParseMode = 0x7e01041d,
        [Lexicon(StatusVal = true)]	ErrorLaserParsePower = 0x7e01041e,
        [Lexicon(StatusVal = true)]	ErrorLaserParseConversion = 0x7e01041f,
        [Lexicon(StatusVal = true)]	ErrorDSPInstrUnknownPC = 0x7e010420,
        [Lexicon(StatusVal = true)]	ErrorDSPInstrParseUnknownPeekPoke = 0x7e010421,
        [Lexicon(StatusVal = true)]	ErrorDSPInstrParseUnknownLEDState = 0x7e010422,
        [Lexicon(StatusVal = true)]	ErrorDSPInstrParseUnknownJTagRequest = 0x7e010423,
        [Lexicon(StatusVal = true)]	ErrorIllegalPeekPokeCommand = 0x7e010424,
    }

    public enum Tachometers
    {
        /// <summary>
        /// The tachometer area is 0x7e0101 shifted left 8 bits, or 0x7e010100. The packed fans
        /// start at offset 0x81 of that area, and the group after TachometerBaseInt starts at
        /// offset 0x01. Declaration order does not matter here because every value is explicit.
        /// </summary>
        TachometerBase = 0x7e010181,
        /// <summary>
        /// The four Bits ranges 31:24, 23:16, 15:8 and 7:0 are disjoint 8-bit slices that together
        /// cover all 32 bits of one word, one slice per fan.
        /// </summary>
        [Lexicon(Status = true, Packing = LexiconAttribute.PackingType.UInt16, Bits = "31:24", DisplayFormat = "{0} cts", DisplayScale = 1.0)]
                                            LaserFan = 0x7e010182,
        [Lexicon(Status = true, Packing = LexiconAttribute.PackingType.UInt16, Bits = "23:16", DisplayFormat = "{0} cts", DisplayScale = 1.0)]
                                            EmodFan0 = 0x7e010183,
        [Lexicon(Status = true, Packing = LexiconAttribute.PackingType.UInt16, Bits = "15:8", DisplayFormat = "{0} cts", DisplayScale = 1.0)]
                                            EmodFan1 = 0x7e010184,
        [Lexicon(Status = true, Packing = LexiconAttribute.PackingType.UInt16, Bits = "7:0", DisplayFormat = "{0} cts", DisplayScale = 1.0)]
                                            SystemFan = 0x7e010185,
        TachometerBaseInt = 0x7e010101,	// integer
		/// <summary>
		/// DriverFan is declared after the packed fans but has the lower value 0x7e010102, and it
		/// is given no Packing or Bits range.
		/// </summary>
		[Lexicon(Status = true, DisplayFormat = "{0} cts", DisplayScale = 1.0)]
											DriverFan = 0x7e010102,
    }

    public enum WatchdogTimer
    {
        WatchdogBase = 0x7e010200,
        [Lexicon(Cmd = true)]	            WatchdogKick = 0x7e010201,
        /// <summary>
        /// WatchdogKick is a command with no status; the interval and the count are status items
        /// shown with "ms" and "cts" units.
        /// </summary>
        [Lexicon(Status = true, DisplayFormat = "{0} ms")]	            WatchdogKickInterval = 0x7e010202,
        [Lexicon(Status = true, DisplayFormat = "{0} cts")]	            WatchdogKickCount = 0x7e010203,
    }
}
