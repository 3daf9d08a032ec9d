/*
 * Lists the door subsystem's host error codes and info codes as two int enums whose members count
 * up by one from an explicit base, so member order fixes each code.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Door
{
	//*******************************************************
	// Door Subsystem Errors
    public enum Errs : int
	{
		/// <summary>
		/// Codes run from 50530049 for TargetPositionOutsideLimits to 50530058 for UnknownPosition.
		/// The Info base is 1536 higher, at 50531584, which leaves a wide gap between the ranges.
		/// </summary>
		ErrsBase = 50530048,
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
        IllegalModeChange,
        [LexiconAttribute(HostError = true)]
        ModeChangeWhenNotConfigured,
        [LexiconAttribute(HostError = true)]
        GeneralParamsSetWhenInitialized,
        [LexiconAttribute(HostError = true)]
        FollowingError,
        [LexiconAttribute(HostError = true)]
        UnknownPosition
	}
	public enum Info : int
	{
		InfoCodesBase = 50531584,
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
