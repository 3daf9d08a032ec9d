/*
 * Defines numeric code sets for the fast and slow motor stages: informational codes for both, and
 * host error codes for the slow stage. Each member is tagged with LexiconAttribute to mark its
 * kind, while the untagged base member anchors the numbering.
 */
#pragma warning disable 1591

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage
  {
  public enum Info
    {
    InfoCodesBase = 0x02010700,

    [LexiconAttribute(Info = true)]
    BeginMove = 0x02010701,
    [LexiconAttribute(Info = true)]
    EndMove,
    [LexiconAttribute(Info = true)]
    ChangeMode,
    [LexiconAttribute(Info = true)]
    BeginHome,
    [LexiconAttribute(Info = true)]
    EndHome,
    }
  } // end FastStage



namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.SlowStage
  {
  public enum Errs
    {
    HostErrorCodesBase = 0x02020900,

    [LexiconAttribute(HostError = true)]
    TargetPositionOutsideLimits = 0x02020901,
    /// <summary>
    /// Only the first code is pinned, so this becomes 0x02020902 and UnknownPosition 0x0202090A;
    /// inserting a member shifts every later value.
    /// </summary>
    [LexiconAttribute(HostError = true)]
    MoveMethodTimedOut,
    [LexiconAttribute(HostError = true)]
    MoveUnexpectedModeChange,
    [LexiconAttribute(HostError = true)]
    IllegalScanParams,
    [LexiconAttribute(HostError = true)]
    HomeMethodTimedOut,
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
    }

  public enum Info
    {
    InfoCodesBase = 0x02020A00,

    [LexiconAttribute(Info = true)]
    BeginMove = 0x02020A01,
    [LexiconAttribute(Info = true)]
    EndMove,
    [LexiconAttribute(Info = true)]
    ChangeMode,
    [LexiconAttribute(Info = true)]
    BeginHome,
    [LexiconAttribute(Info = true)]
    EndHome,
    }
  } // end SlowStage
