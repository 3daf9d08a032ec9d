/*
 * Gives numeric codes to hardware status items, each marked by the Lexicon attribute as info.
 * Every code sits just above one base value, so a received code can be matched back to its item.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.HWStatus {
public enum Info {
	/// <summary>
	/// Members after the base take consecutive values: NumStatusPacketsReceived is 0x0C070101, and
	/// the twenty-sixth member, UnknownByteCode, is 0x0C07011A. Inserting or reordering a member
	/// shifts every later code.
	/// </summary>
	InfoCodesBase = 0x0C070100, // 201785600

  [Lexicon( Info = true )]          NumStatusPacketsReceived,
  [Lexicon( Info = true )]          StatusTimeStamp,
  [Lexicon( Info = true )]          UpTime,
  [Lexicon( Info = true )]          NoLockOnStatus,
  [Lexicon( Info = true )]          FastStageErrorStatus,
  [Lexicon( Info = true )]          SlowStageErrorStatus,
  [Lexicon( Info = true )]          AutoFocusErrorStatus,
  [Lexicon( Info = true )]          LoaderErrorStatus,
  [Lexicon( Info = true )]          CassetteErrorStatus,
  [Lexicon( Info = true )]          DoorErrorStatus,
  [Lexicon( Info = true )]          RedLaserErrorStatus,
  [Lexicon( Info = true )]          GreenLaserErrorStatus,
  [Lexicon( Info = true )]          DAQErrorStatus,
  [Lexicon( Info = true )]          TraceErrorStatus,
  [Lexicon( Info = true )]          EMODFan1SpeedStatus,
  [Lexicon( Info = true )]          EMODFan2SpeedStatus,
  [Lexicon( Info = true )]          LaserFanSpeedStatus,
  [Lexicon( Info = true )]          DriverFanSpeedStatus,
  [Lexicon( Info = true )]          SystemFanSpeedStatus,
  [Lexicon( Info = true )]          ALCassetteDriverTempStatus,
  [Lexicon( Info = true )]          ALArmDriverTempStatus,
  [Lexicon( Info = true )]          ALDoorDriverTempStatus,
  [Lexicon( Info = true )]          LaserTempStatus,
  [Lexicon( Info = true )]          DriverTempStatus,
  [Lexicon( Info = true )]          PMTTempStatus,
  [Lexicon( Info = true )]          UnknownByteCode
}
/// <summary>
/// Each value equals a base shifted right by eight bits: 0x0C070100 gives PCInfo 0x0C0701, and
/// 0x0C070000 gives PCErrors 0x0C0700.
/// </summary>
public enum PC{
  PCErrors                        = 0x00C0700
, PCInfo                          = 0x00C0701
}
}
