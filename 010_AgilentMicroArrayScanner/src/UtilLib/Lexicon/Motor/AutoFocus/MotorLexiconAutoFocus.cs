/*
 * Lists the autofocus stage's host error and info codes. Errs declares no underlying type, so it
 * defaults to int like the others, and each member is one more than the one before.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus
{
    //*************************************************
    // Autofocus Stage Error Codes
    public enum Errs
	{
        /// <summary>
        /// MoveTargetPositionOutsideMotionLimits is 33753601 and UnknownPosition is 33753611. The
        /// Info base is 256 higher, where BeginMove is 33753857 and EndHome is 33753861.
        /// </summary>
        HostErrorCodesBase = 33753600,
        [LexiconAttribute(HostError = true)]
        MoveTargetPositionOutsideMotionLimits,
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
        UnknownPosition
	}

    // subsystem host info codes
    public enum Info : int
	{
        InfoCodesBase = 33753856,
        [LexiconAttribute(Info = true)]
        BeginMove,
        [LexiconAttribute(Info = true)]
        EndMove,
        [LexiconAttribute(Info = true)]
        ChangeMode,
        [LexiconAttribute(Info = true)]
        BeginHome,
        [LexiconAttribute(Info = true)]
        EndHome
    }
}
