/*
 * Lists the state-machine condition codes: 26 entries at offsets 0x01 to 0x1A from ErrorsBase.
 * Entries whose names say warning or cleared sit in this same enum alongside the failures, and no
 * attribute marks any member.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.StateInfo
{
    public enum Errs
    {
        /// <summary>
        /// ErrorsBase is 0x10010100, 0x100 below the state info block at 0x10010200. Offsets must
        /// therefore stay at or below 0xFF, and the next free one is 0x1B.
        /// </summary>
        ErrorsBase = 0x10010100,

        MotorFailure = ErrorsBase + 0x01,
        StateMachineFailure = ErrorsBase + 0x02,
        StatusFailure = ErrorsBase + 0x03,
        CommunicationFailure = ErrorsBase + 0x04,
        StateMachineUnknownException = ErrorsBase + 0x05,
        SubSystemError = ErrorsBase + 0x06,
        TempWarning = ErrorsBase + 0x07,
        TempAlarmWarning = ErrorsBase + 0x08,
        ScanningSuspendedWarning = ErrorsBase + 0x09,
        ScanningStoppedWarning = ErrorsBase + 0x0A,
        FanWarning = ErrorsBase + 0x0B,
        FanAlarmWarning = ErrorsBase + 0x0C,
        FanSpeedWarning = ErrorsBase + 0x0D,
        FanSpeedError = ErrorsBase + 0x0E,
        HighTempWarning = ErrorsBase + 0x0F,
        HighTempError = ErrorsBase + 0x10,
        HardwareError = ErrorsBase + 0x11,
        HardwareWarning = ErrorsBase + 0x12,
        /// <summary>
        /// The cleared codes for fan speed and high temperature come after the codes they clear
        /// rather than beside them, so pair them by name, not by adjacent value.
        /// </summary>
        FanSpeedWarningCleared = ErrorsBase + 0x13,
        HighTempWarningCleared = ErrorsBase + 0x14,
        MissedWatchDogKicks = ErrorsBase + 0x15,
        DarkNoiseErrAfterScanForUser = ErrorsBase + 0x16,
        DarkNoiseErrDuringInitForUser = ErrorsBase + 0x17,
        DarkNoiseWarningForUser = ErrorsBase + 0x18,
        LaserExtPowerInstableWarning = ErrorsBase + 0x19,
        LaserTempTooManyBadReadings = ErrorsBase + 0x1A,
    }
}
