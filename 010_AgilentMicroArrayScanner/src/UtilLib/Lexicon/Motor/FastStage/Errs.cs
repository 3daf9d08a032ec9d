/*
 * Holds only the fast stage's host error codes, numbered upward from HostErrorCodesBase, with each
 * member tagged HostError.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage
{
    //*************************************************
    // Master Motion Error Codes
    public enum Errs
	{
        /// <summary>
        /// TargetPositionOutsideLimits is 33622017, and the last two members, FFTimedOut and
        /// Scan2HoldTimedOut, are 33622028 and 33622029. Appending a member keeps these values, but
        /// inserting one shifts every code after it.
        /// </summary>
        HostErrorCodesBase = 33622016,
        [LexiconAttribute(HostError = true)]
        TargetPositionOutsideLimits,
        [LexiconAttribute(HostError = true)]
        IllegalScanParams,
        [LexiconAttribute(HostError = true)]
        MoveMethodTimedOut,
        [LexiconAttribute(HostError = true)]
        MoveUnexpectedModeChange,
        [LexiconAttribute(HostError = true)]
        HomeMethodTimedOut,
        [LexiconAttribute(HostError = true)]
        HomeUnexpectedModeChange,
        [LexiconAttribute(HostError = true)]
        HomeInsufficientTravel,
        [LexiconAttribute(HostError = true)]
        IllegalModeChange,
        [LexiconAttribute(HostError = true)]
        ModeChangeWhenNotConfigured,
        [LexiconAttribute(HostError = true)]
        GeneralParamsSetWhenNotInitialized,
        [LexiconAttribute(HostError = true)]
        UnknownPosition,
        [LexiconAttribute(HostError = true)]
        FFTimedOut,
        [LexiconAttribute(HostError = true)]
        Scan2HoldTimedOut
    }
}
