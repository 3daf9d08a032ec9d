/*
 * Defines the autofocus motor's lexicon. The PC enum lists explicit constants, and each further
 * enum starts from a base value and names parameters, modes, monitors or DSP error codes. Lexicon
 * flags tell whether a member can be commanded (Cmd, CmdVal), is reported as status (Status,
 * StatusVal, EnumeratedStatusVal), is stored in flash at the Devel level, or is preserved. Members
 * without an explicit value follow their enum's base by one per position, and some enums restart
 * numbering from a second base partway through. Status members that show physical values carry a
 * display format and scale.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.AutoFocus
{
   //
   // Contains command, flash, short status values and short status enumerated string
   //
   public enum PC
   {
      /// <summary>
      /// Every constant here is written explicitly, running from 131840 to 131866 without gaps.
      /// Unlike the enums below, reordering these lines changes no value.
      /// </summary>
      PCFlash = 131840,
      PCPIDParams = 131841,
      PCSysIDParams = 131842,
      PCFFParams = 131843,
      PCMode = 131844,
      PCModes = 131845,
      PCSubState = 131846,
      PCSubStates = 131847,
      PCDSPExecErrors = 131848,
      PCDSPExecErrorCodes = 131849,
      PCHostErrorCodes = 131850,
      PCInfoCodes = 131851,
      PCTrajectoryParams = 131852,
      PCMoveParams = 131853,
      PCMonitors = 131854,
      PCGeneralParams = 131855,
      PCFocusParams = 131856,
      PCScanParams = 131857,
      PCPositions = 131858,
      PCTraceChannels = 131859,
      PCTraceResults = 131860,
      PCTraceTriggers = 131861,
      PCPIDHomeParams = 131862,
      PCTrajectoryHomeParams = 131863,
      PCFFDriveParams = 131864,
      PCDepthScanParams = 131865,
      PCSysIDType = 131866,
   }

   /// <summary>
   /// Enumerates error codes reported by the DSP.
   /// </summary>
   public enum DSPExecErrorCodes
   {
      /// <summary>
      /// NoError is base + 1 = 33753345, not 0, and ParseDepthScanParams is base + 37 = 33753381. A
      /// raw code of 0 cast to this enum matches no named member.
      /// </summary>
      DSPExecErrorCodesBase = 33753344,
      [Lexicon(StatusVal = true, DSPError = true)]
       NoError,
      [Lexicon(StatusVal = true, DSPError = true)]
       IllegalModeChange,
      [Lexicon(StatusVal = true, DSPError = true)]
       ImpossibleTrajectory,
      [Lexicon(StatusVal = true, DSPError = true)]
       FollowingErrorTooLarge,
      [Lexicon(StatusVal = true, DSPError = true)]
       AveragePowerLimitExceeded,
      /// <summary>
      /// AverageMonitorPowerLimitExceeded, MoveOutOfBounds and WrongPolarization are the only codes
      /// here without DSPError = true.
      /// </summary>
      [Lexicon(StatusVal = true)]
       AverageMonitorPowerLimitExceeded,
      [Lexicon(StatusVal = true, DSPError = true)]
       AFStageEncoderFailure,
      [Lexicon(StatusVal = true)]
       MoveOutOfBounds,
      [Lexicon(StatusVal = true)]
       WrongPolarization,
      [Lexicon(StatusVal = true, DSPError = true)]
       ServoLoopDivideByZero,
      [Lexicon(StatusVal = true, DSPError = true)]
       CantCreateTriggerMessage,
      [Lexicon(StatusVal = true, DSPError = true)]
       MoveBadSubState,
      [Lexicon(StatusVal = true, DSPError = true)]
       ScanPositionCtrlBadSubState,
      [Lexicon(StatusVal = true, DSPError = true)]
       HomeBadSubState,
      [Lexicon(StatusVal = true, DSPError = true)]
       BadMotorState,
      [Lexicon(StatusVal = true, DSPError = true)]
       UnknownPC,
      [Lexicon(StatusVal = true, DSPError = true)]
       ParseUnknownPID,
      [Lexicon(StatusVal = true, DSPError = true)]
       BadDACLimit,
      [Lexicon(StatusVal = true, DSPError = true)]
       ParseUnknownSysID,
      [Lexicon(StatusVal = true, DSPError = true)]
       ParseUnknownFF,
      [Lexicon(StatusVal = true, DSPError = true)]
       ParseUnknownPIDHome,
      [Lexicon(StatusVal = true, DSPError = true)]
       BadDACLimitHome,
      [Lexicon(StatusVal = true, DSPError = true)]
       ParseTrajectoryParams,
      [Lexicon(StatusVal = true, DSPError = true)]
       ParseTrajectoryParamsHome,
      [Lexicon(StatusVal = true, DSPError = true)]
       ParseMoveModeParams,
      [Lexicon(StatusVal = true, DSPError = true)]
       ParseFocusModeParams,
      [Lexicon(StatusVal = true, DSPError = true)]
       TimeConstantToSmall,
      [Lexicon(StatusVal = true, DSPError = true)]
       ParseScanModeParams,
      [Lexicon(StatusVal = true, DSPError = true)]
       ParseControlMode,
      [Lexicon(StatusVal = true, DSPError = true)]
       ParseUnknownTraceChannel,
      [Lexicon(StatusVal = true, DSPError = true)]
       ParseUnknownTraceTrigger,
      [Lexicon(StatusVal = true, DSPError = true)]
       ParseGeneral,
      [Lexicon(StatusVal = true, DSPError = true)]
       ParseGeneralWrongMode,
      [Lexicon(StatusVal = true, DSPError = true)]
       ParseGeneralLengthNotOne,
      [Lexicon(StatusVal = true, DSPError = true)]
       ParseErrors,
       [Lexicon(StatusVal = true, DSPError = true)]
       ParseUnknownFFDrive,
       [Lexicon(StatusVal = true, DSPError = true)]
       ParseDepthScanParams
   }

   /// <summary>
   /// classifications of Error codes from dsp and PHI. This one time
   /// is to allow a new Short status enumerator to be put inside the SPC code
   /// </summary>
   public enum Errors
   {
      /// <summary>
      /// LastErrorCode is ErrorsBase + 1 = 33753089. Like the member of the Mode enum, it sets Cmd,
      /// Status and EnumeratedStatusVal together.
      /// </summary>
      ErrorsBase = 33753088,
      [Lexicon(Cmd=true, Status=true, EnumeratedStatusVal=true)]
      LastErrorCode
   }

   public enum FocusParams
   {
      /// <summary>
      /// PSDCurrentPosition (base + 1 = 33755201) is status only. The twelve members from
      /// PSDTargetPosition to RampTime (33755202 to 33755213) are commandable and stored in flash
      /// at the Devel level. The last two are status values shown as percentages.
      /// </summary>
      FocusParamsBase = 33755200,
      [Lexicon(Status = true,
                 DisplayFormat = "{0:F2} um",
               DisplayScale = 1000000)]
         PSDCurrentPosition,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
         PSDTargetPosition,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
         LowPosition,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
         HighPosition,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
         PSDStandardSlope,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
         PSDStandardIntercept,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
         GlassThicknessSlope,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
         PSDSlope,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
         PSDIntercept,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
         PSDLowOffset,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
         PSDHighOffset,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
         PSDThreshold,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
         RampTime,
      /// <summary>
      /// The percent sign sits outside the format item, so the format itself does not multiply the
      /// number by 100. With "{0:F2} %", 87.456 shows as "87.46 %".
      /// </summary>
      [Lexicon(Status = true,
                 DisplayFormat = "{0:F2} %",
               DisplayScale = 100)]
         BestFocusPSDValue,
      [Lexicon(Status = true,
                 DisplayFormat = "{0:F2} %",
               DisplayScale = 100)]
         FocusPercentage
   }

   public enum FFParams
   {
      /// <summary>
      /// SurfaceSlope through TransitionCorrectionSpec take the values 33751873 to 33751879.
      /// </summary>
      FFBase = 33751872,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
      SurfaceSlope,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
      TargetAmp,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
      DriveAmp,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
      DrivePhase,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
      FocusErrorTolerance,//error held before any other is considered
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
      AllowedHoldPercentage,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
      TransitionCorrectionSpec,//specified for one rev of fft averaging
      /// <summary>
      /// FFIntBase restarts numbering at a lower value, 33751808, so SkippedLines is 33751809. The
      /// two ranges do not overlap, but this enum's values are not in ascending order.
      /// </summary>
      FFIntBase = 33751808,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
      SkippedLines,
   }

   public enum FFDriveParams
   {
      /// <summary>
      /// StartIndex is 33757249 and FFDrive is 33757250. Both are commandable and stored in flash.
      /// </summary>
      FFDriveBase = 33757248,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
      StartIndex,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
      FFDrive
   }

   public enum GeneralParams
   {
      /// <summary>
      /// MotorPowerLimit is base + 1 = 33754945, and the last member is base + 11 = 33754955.
      /// </summary>
      GeneralParamsFloatBase = 33754944,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        MotorPowerLimit,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        EncoderResolution,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        EncoderZeroPosition,
      /// <summary>
      /// HighMotionLimit and LowMotionLimit are commandable and reported as status but, unlike most
      /// of their neighbours, have no Flash level.
      /// </summary>
      [Lexicon(Cmd = true,
               Status = true,
                 DisplayFormat = "{0:F2} um",
               DisplayScale = 1000000)]
        HighMotionLimit,
      [Lexicon(Cmd = true,
               Status = true,
                 DisplayFormat = "{0:F2} um",
               DisplayScale = 1000000)]
        LowMotionLimit,
      /// <summary>
      /// TravelRange has a display format and scale but no Status flag.
      /// </summary>
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel,
                 DisplayFormat = "{0:F4} mm",
               DisplayScale = 1000)]
        TravelRange,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        FollowingErrorTolerance,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        FollowingErrorTimeConstant,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        MotorPowerTimeConstant,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel,
               Status = true,
               DisplayFormat = "{0:F2}")]
        ElmoGainRatio,
      // persistent bit will keep whistle ratio between Elmo gains.
      [Lexicon(Preserve = true, Flash = LexiconAttribute.FlashLevel.Devel)]
         Whistle_ElmoGain_Low
   }

   public enum Mode
   {
      /// <summary>
      /// The single member Mode is ModeBase + 1 = 33752065. It is commandable and is an enumerated
      /// status value.
      /// </summary>
      ModeBase = 33752064,
      [Lexicon(Status = true,
               Cmd = true,
               EnumeratedStatusVal = true)]
      Mode
   }

   public enum Modes
   {
      /// <summary>
      /// The values run from ModeUninitialized at ModesBase + 1 = 33752321 to ModeConstant at base
      /// + 10 = 33752330. Every mode carries both StatusVal and CmdVal.
      /// </summary>
      ModesBase = 33752320,
      [Lexicon(StatusVal = true, CmdVal = true)]
        ModeUninitialized,
      [Lexicon(StatusVal = true, CmdVal = true)]
        ModeHome,
      [Lexicon(StatusVal = true, CmdVal = true)]
        ModeMove,
      [Lexicon(StatusVal = true, CmdVal = true)]
        ModeFocus,
      [Lexicon(StatusVal = true, CmdVal = true)]
        ModeScanTrajectoryControl,
      [Lexicon(StatusVal = true, CmdVal = true)]
        ModeHold,
      [Lexicon(StatusVal = true, CmdVal = true)]
        ModeOpenLoop,
      [Lexicon(StatusVal = true, CmdVal = true)]
        ModeSysID,
      [Lexicon(StatusVal = true, CmdVal = true)]
        ModeFeedForward,
      [Lexicon(StatusVal = true, CmdVal = true)]
      ModeConstant
   }

   public enum Monitors
   {
      /// <summary>
      /// All four monitors are status only, and MaxFollowingError is base + 1 = 33754689. The two
      /// PSD readings have no DisplayScale, and their "{0:F3}" format turns 0.12345 into "0.123".
      /// </summary>
      MonitorFloatBase = 33754688,

      [Lexicon(Status = true,
                 DisplayFormat = "{0:F2} um",
               DisplayScale = 1000000)]
         MaxFollowingError,
      [Lexicon(Status = true,
                 DisplayFormat = "{0:F2} %",
               DisplayScale = 100)]
         AveragePower,
      [Lexicon(Status = true,
                 DisplayFormat = "{0:F3}")]
         PSD_APlusB,
      [Lexicon(Status = true,
                 DisplayFormat = "{0:F3}")]
         PSD_RawPosition
   }

   
   public enum MoveParams
   {
      /// <summary>
      /// CurrentPosition (33754433) is status only. TargetPosition (33754434) is commandable but
      /// has no Flash level, while the two completion settings are also stored in flash.
      /// </summary>
      MoveParamsBase = 33754432,
      [Lexicon(Status = true,
               DisplayFormat = "{0:F2} um",
               DisplayScale = 1000000)]
      CurrentPosition,
      [Lexicon(Cmd = true)]
      TargetPosition,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
      MoveCompletionTolerance,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
      MoveCompletionSettlingTime
   }

   public enum DepthScanParams
   {
      /// <summary>
      /// DepthScanLines follows the int base at 33757441. DepthScanModeParamsFloatBase then
      /// restarts numbering, so DepthScanInc, DepthScanStart and DepthScanStop are 33757505 to
      /// 33757507.
      /// </summary>
      DepthScanModeParamsIntBase = 33757440,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        DepthScanLines,
      DepthScanModeParamsFloatBase = 33757504,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        DepthScanInc,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        DepthScanStart,
      [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        DepthScanStop
   }
  }
