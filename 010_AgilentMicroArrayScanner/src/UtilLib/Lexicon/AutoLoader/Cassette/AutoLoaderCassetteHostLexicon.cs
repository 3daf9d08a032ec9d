/*
 * Defines the numeric codes for the cassette subsystem: Errs holds failure codes and Info holds
 * informational event codes. C# gives each member without an explicit value the previous value
 * plus one, so both enums count up from their base member. LexiconAttribute on each member tags it
 * as a host error or an info entry. Because a code comes from its position, inserting, removing or
 * reordering a member shifts every code after it, while appending at the end keeps existing
 * values.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Cassette
{
	//*******************************************************
	// Cassette Subsystem Errors
	public enum Errs : int
	{
		/// <summary>
		/// TargetPositionOutsideLimits is 50403073 and the last member, DoorNotClosedDuringMotion,
		/// is 50403094. The Info base sits 256 higher, so up to 255 error codes fit before the two
		/// ranges would meet.
		/// </summary>
		ErrsBase = 50403072,
        [LexiconAttribute(HostError = true)]
        TargetPositionOutsideLimits,
        [LexiconAttribute(HostError = true)]
        InitializeBarcodeFailed,
        [LexiconAttribute(HostError = true)]
        StartingSlotCalibrationFailed,
        [LexiconAttribute(HostError = true)]
        CalibrateSlotFailed,
        [LexiconAttribute(HostError = true)]
        GetSlotCalibrationDataFailed,
        [LexiconAttribute(HostError = true)]
        MoveMethodTimedOut,
        [LexiconAttribute(HostError = true)]
        MoveMethodFailure,
        [LexiconAttribute(HostError = true)]
        HomeMethodTimedOut,
        [LexiconAttribute(HostError = true)]
        HomeMethodFailure,
        [LexiconAttribute(HostError = true)]
        BarcodeScanTimedOut,
        [LexiconAttribute(HostError = true)]
        IllegalModeChange,
        [LexiconAttribute(HostError = true)]
        IllegalLEDModeChange,
        [LexiconAttribute(HostError = true)]
        ModeChangeWhenNotConfigured,
        [LexiconAttribute(HostError = true)]
        BarcodeReadFailure,
        [LexiconAttribute(HostError = true)]
        GeneralParamsSetWhenInitialized,
        [LexiconAttribute(HostError = true)]
        InvalidSlotNumber,
        [LexiconAttribute(HostError = true)]
        UninitializedSlotArray,
        [LexiconAttribute(HostError = true)]
        SlotSensorsError,
        [LexiconAttribute(HostError = true)]
        FailToFindLoadPosition,
        [LexiconAttribute(HostError = true)]
        UnsafeLoaderPosition,
        [LexiconAttribute(HostError = true)]
        UnknownPosition,
        /// <summary>
        /// Tagged as Info rather than HostError even though it sits in Errs; its value is still the
        /// next error number, 50403094.
        /// </summary>
        [LexiconAttribute(Info = true)]
        DoorNotClosedDuringMotion
    }

	public enum Info : int
	{
		InfoCodesBase = 50403328,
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
		ReadBarcodes,
        [LexiconAttribute(Info = true)]
		SlotPositions,
        [LexiconAttribute(Info = true)]
        DoorOpenDetectedWhenMove,
        [LexiconAttribute(Info = true)]
        DoorOpenDetectedWhenHome
	}
}
