/*
 * Declares the loader subsystem's error and info codes. Each enum starts at an explicit base, and
 * every later member takes the previous value plus one, with LexiconAttribute marking it as a host
 * error or an info item.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Loader
{
	//*******************************************************
	// Loader Subsystem Errors
    public enum Errs : int
	{
        /// <summary>
        /// HomeUnexpectedModeChange is 50464518 and UnknownPosition is 50464522; the Info base
        /// starts 1536 above this base.
        /// </summary>
        ErrsBase = 50464512,
		[LexiconAttribute(HostError = true)]
		TargetPositionOutsideLimits,
        [LexiconAttribute(HostError = true)]
        MoveMethodTimedOut,
        [LexiconAttribute(HostError = true)]
        MoveMethodFailure,
        [LexiconAttribute(HostError = true)]
        HomeMethodTimedOut,
        [LexiconAttribute(HostError = true)]
        HomeMethodFailure,
        [LexiconAttribute(HostError = true)]
        HomeUnexpectedModeChange,
        [LexiconAttribute(HostError = true)]
        IllegalModeChange,
        [LexiconAttribute(HostError = true)]
        ModeChangeWhenNotConfigured,
        [LexiconAttribute(HostError = true)]
        GeneralParamsSetWhenInitialized,
        [LexiconAttribute(HostError = true)]
        UnknownPosition,
        /// <summary>
        /// Marked as Info inside the error enum, with value 50464523. The cassette enum has a
        /// member of the same name, but it takes its value from its own, separate base.
        /// </summary>
        [LexiconAttribute(Info = true)]
        DoorNotClosedDuringMotion
    }

	public enum Info : int
	{
		InfoCodesBase = 50466048,
        [LexiconAttribute(Info = true)]
		BeginMove,
        [LexiconAttribute(Info = true)]
		EndMove,
        [LexiconAttribute(Info = true)]
		ChangeMode,
        [LexiconAttribute(Info = true)]
		BeginHome,
        [LexiconAttribute(Info = true)]
		EndHome,
        [LexiconAttribute(Info = true)]
        DoorOpenDetectedWhenMove,
        [LexiconAttribute(Info = true)]
        DoorOpenDetectedWhenHome
    }
}
