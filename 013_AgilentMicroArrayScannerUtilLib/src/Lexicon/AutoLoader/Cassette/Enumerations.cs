namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoader.Cassette
{
	/// <summary>
	/// The Cassette Mode.
	/// </summary>
	public enum Mode : int
	{
		/// <summary>
		/// Cassette codes are laid out as 0x0301 (SS.SSCassette) in the upper 16 bits, then the low
		/// byte of the matching PC category, then an index. Here 0x0301_01_00 pairs with PC.PCMode
		/// = 0x00030101.
		/// </summary>
		ModeBase = 0x03010100,
		// status
		[Lexicon(Status=true,Cmd=true,EnumeratedStatusVal=true)]
		Mode = ModeBase + 1, // Current Cassette Mode
	}

	/// <summary>
	/// The Cassette Modes.
	/// </summary>
	public enum Modes : int
	{
		/// <summary>
		/// Pairs with PC.PCModes (0x...0102). Each member is both a status value and a command
		/// value, so the same number requests a mode and reports it.
		/// </summary>
		ModesBase = 0x03010200,
		// mode enumeration status variables
		[Lexicon(StatusVal=true,CmdVal=true)]
		ModeUninitialized = ModesBase + 1, // Uninitialized
		[Lexicon(StatusVal=true,CmdVal=true)]
		ModeHome = ModesBase + 2,
		[Lexicon(StatusVal=true,CmdVal=true)]
		ModeMove = ModesBase + 3,
		[Lexicon(StatusVal=true,CmdVal=true)]
		ModeHold = ModesBase + 4,
		[Lexicon(StatusVal=true,CmdVal=true)]
		ModeOpenLoop = ModesBase + 5,
		[Lexicon(StatusVal=true,CmdVal=true)]
		ModeMoveToSensor = ModesBase + 6,
	}


    /// <summary>
	/// The Cassette Move Params common to legacy and 600
	/// </summary>
	public enum MoveParams : int
	{
        /// <summary>
        /// The unsigned parameters start at offset 0x40 inside the 0x0F page, and the signed ones
        /// below start at 0x00. Each half can hold at most 63 entries before it runs into the
        /// other, e.g. 0x03010F00 + 0x40 = 0x03010F40.
        /// </summary>
        MoveModeParamsBase = 0x03010F40,
		// general params unsigned
        [Lexicon(Status=true,DisplayFormat="{0:F4} mm",DisplayScale=1e3)]
		CurrentPosition = MoveModeParamsBase + 1, // Current Cassette Position
        [Lexicon(Status=true,DisplayFormat="{0:F4} mm",DisplayScale=1e3)]
        EncoderPosition = MoveModeParamsBase + 2,
		[Lexicon(Cmd=true)]
		TargetPosition = MoveModeParamsBase + 3, // signed mm*stepsize
		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel,Cmd=true)]
		MoveCompletionTolerance = MoveModeParamsBase + 4, // signed stepsize
		// general params signed
		MoveModeParamsIntBase = 0x03010F00,
		// Used in: HomeMove, EndOfMove, MoveToSensor
		[Lexicon(Cmd=true)]
		SensorByteCode = 		MoveModeParamsIntBase + 1, // Bitmap for the signal we are searching for
																				// one for each sensor
		[Lexicon(Cmd=true)]
		SensorDirection =		MoveModeParamsIntBase + 2, // Sensor moving direction: 0 - to cassette row -1, 1 - to cassette row 235
																				// if this is home move, direction is VERY important
		[Lexicon(Cmd=true)]
		SensorState = 			MoveModeParamsIntBase + 3, // Sensor Target State: 1 - HIGH (DETECTED), 0 - LOW (RELEASED)
	}

	/// <summary>
	/// The Cassette General Params....common to Legacy and 600.
	/// </summary>
    public enum GeneralParams : int
	{
		/// <summary>
		/// The int half (offset 0x00) has no members yet, and the float members begin at offset
		/// 0x40, e.g. StepResolution = 0x03011D41.
		/// </summary>
		GeneralParamsIntBase = 0x03011D00,
		GeneralParamsFloatBase = 0x03011D40,

		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel,Cmd=true)]
		StepResolution = GeneralParamsFloatBase + 1, // steps per mm
		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel,Cmd=true)]
		EncoderResolution = GeneralParamsFloatBase + 2, // steps per mm, not including quadrature
		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel,Cmd=true,DisplayFormat="{0:F4} mm",DisplayScale=1e3)]
		HighMotionLimit = GeneralParamsFloatBase + 3,
		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel,Cmd=true,DisplayFormat="{0:F4} mm",DisplayScale=1e3)]
		LowMotionLimit = GeneralParamsFloatBase + 4,
		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel,Cmd=true,DisplayFormat="{0:F4} mm",DisplayScale=1e3)]
		TravelRange = GeneralParamsFloatBase + 5,
		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel,Cmd=true)]
		HomeFlagPosition = GeneralParamsFloatBase + 6,
		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel,Cmd=true)]
		FollowingErrorTolerance = GeneralParamsFloatBase + 7,
		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel,Cmd=true)]
		FollowingErrorTimeConstant = GeneralParamsFloatBase + 8,

	}

	/// <summary>
	/// The Cassette Misc Params.
	/// </summary>
	public enum MiscParams : int
	{
		/// <summary>
		/// Pairs with PC.PCMiscParams (0x...011C).
		/// </summary>
		MiscParamsBase = 0x03011C00,
		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel,Cmd=true)]
		MaxBarcodeString = MiscParamsBase + 1,
	}

	/// <summary>
	/// The Cassette Positions....common to Legacy and 600.
	/// </summary>
    public enum Positions : int
	{
		/// <summary>
		/// Offset 0x40 within the PC.PCPositions page (0x...0116).
		/// </summary>
		PositionsBase = 0x03011640,
		// all are signed
		// positions are in steps
		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel)]
		Park = PositionsBase + 1,
		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel)]
		Slot1Load = PositionsBase + 2,
		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel)]
		ClearRelative = PositionsBase + 3,
		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel)]
		BarcodeReadRelative = PositionsBase + 4,
		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel)]
		BarcodePositionTolerance = PositionsBase + 5,
		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel)]
		SlideToSlide = PositionsBase + 6,
		[Lexicon(Flash=LexiconAttribute.FlashLevel.Devel)]
		OpenDoorPos = PositionsBase + 7,
	}

	/// <summary>
	/// The Cassette Diagnostics.
	/// </summary>
	public enum Diagnostics : int
	{
		/// <summary>
		/// Pairs with PC.PCDiagnostics. FlashLevel.NoFlash marks these two commands as diagnostic
		/// actions, not stored settings.
		/// </summary>
		DiagnosticsIntBase = 0x03011500,
		[Lexicon(Flash=LexiconAttribute.FlashLevel.NoFlash,Cmd=true)]
		SetTrigger = DiagnosticsIntBase + 1,
		[Lexicon(Flash=LexiconAttribute.FlashLevel.NoFlash,Cmd=true)]
		SetSensorsOnOrOff = DiagnosticsIntBase + 2,
	}

	/// <summary>
	/// The Cassette Executor Error Codes.
	/// </summary>
	public enum DSPExecErrorCodes : int
	{
		/// <summary>
		/// These values are what DSPExecErrors.LastErrorCode reports, so the numbers must match the
		/// firmware's own numbering. Inserting a member in the middle would shift every later code.
		/// </summary>
		DSPExecErrorCodesBase = 0x03010A00,

		// if the last error code is NoError, no error will have been flagged to the system
		// and no error message will popup in the GUI
		[Lexicon(StatusVal=true,DSPError=true)] 
		NoError = DSPExecErrorCodesBase+1,
		[Lexicon(StatusVal=true,DSPError=true)]
		IllegalModeChange = DSPExecErrorCodesBase+2,
		[Lexicon(StatusVal=true,DSPError=true)]
		FollowingErrorTooLarge = DSPExecErrorCodesBase+3,
		[Lexicon(StatusVal=true,DSPError=true)]
		MoveOutOfBounds = DSPExecErrorCodesBase+4,
		[Lexicon(StatusVal=true,DSPError=true)]
		CantCreateTriggerMessage = DSPExecErrorCodesBase+5,
		[Lexicon(StatusVal=true,DSPError=true)]
		MoveBadSubState = DSPExecErrorCodesBase+6,
		[Lexicon(StatusVal=true,DSPError=true)]
		HomeBadSubState = DSPExecErrorCodesBase+7,
		[Lexicon(StatusVal=true,DSPError=true)]
		BadMotorState = DSPExecErrorCodesBase+8,
		[Lexicon(StatusVal=true,DSPError=true)]
		MotorEncoderError = DSPExecErrorCodesBase+9,
		[Lexicon(StatusVal=true,DSPError=true)]
		MotorFault = DSPExecErrorCodesBase+10,
		[Lexicon(StatusVal=true,DSPError=true)]
		WrongPolarization = DSPExecErrorCodesBase+11,
		[Lexicon(StatusVal=true,DSPError=true)]
		BarcodeErrorResponse = DSPExecErrorCodesBase+12,
		[Lexicon(StatusVal=true,DSPError=true)]
		BarcodeResponseTimeout = DSPExecErrorCodesBase+13,
		[Lexicon(StatusVal=true,DSPError=true)]
		FailedToCalibrateCassetteSlots = DSPExecErrorCodesBase+14,
		/// <summary>
		/// This code is raised for a parameter category the executor does not recognise; see the PC
		/// enum for the categories this side knows.
		/// </summary>
		[Lexicon(StatusVal=true,DSPError=true)]
		UnknownPC = DSPExecErrorCodesBase+15,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseTrajectoryParams = DSPExecErrorCodesBase+16,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseTrajectoryParamsHome = DSPExecErrorCodesBase+17,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseTrajectoryParamsCalibrate = DSPExecErrorCodesBase+18,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseTrajectoryParamsScanBarcode = DSPExecErrorCodesBase+19,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseMoveModeParams = DSPExecErrorCodesBase+20,
		[Lexicon(StatusVal=true,DSPError=true)]
		TimeConstantTooSmall = DSPExecErrorCodesBase+21,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseControlMode = DSPExecErrorCodesBase+22,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseUnknownTraceChannel = DSPExecErrorCodesBase+23,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseUnknownTraceTrigger = DSPExecErrorCodesBase+24,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseGeneral = DSPExecErrorCodesBase+25,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseGeneralWrongMode = DSPExecErrorCodesBase+26,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseGeneralLengthNotOne = DSPExecErrorCodesBase+27,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseCassetteIO = DSPExecErrorCodesBase+28,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseAuxiliaryCmds = DSPExecErrorCodesBase+29,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseBarcodeCmds = DSPExecErrorCodesBase+30,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseLEDCmds = DSPExecErrorCodesBase+31,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseLEDModes = DSPExecErrorCodesBase+32,
		[Lexicon(StatusVal=true,DSPError=true)]
		ParseErrors = DSPExecErrorCodesBase+33,
	}

	/// <summary>
	/// The Cassette Executor Error variables.
	/// </summary>
	public enum DSPExecErrors : int
	{
		/// <summary>
		/// Pairs with PC.PCDSPExecErrors (0x...0109). The matching code list lives one page up, at
		/// 0x...0A.
		/// </summary>
		DSPExecErrorsBase = 0x03010900,
		// general DSP Exec queries
		[Lexicon(Cmd=true,Status=true,EnumeratedStatusVal=true)]
		LastErrorCode = DSPExecErrorsBase+1,
	}
	/// <summary>
	/// The Cassette Monitors
	/// </summary>
	public enum Monitors : int
	{
		/// <summary>
		/// Float offset 0x40 within the PC.PCMonitors page (0x...0110).
		/// </summary>
		MonitorFloatBase = 0x03011040,
		[Lexicon(Status=true,DisplayFormat="{0:F4} mm",DisplayScale=1e3)]
		MaxFollowingError = MonitorFloatBase + 1,
	}

	/// <summary>
	/// The Cassette parameter categories.
	/// </summary>
	public enum PC : int
	{
		PCFlash = 0x00030100,
		PCMode = 0x00030101,
		PCModes = 0x00030102,
		PCSubState = 0x00030103,
		PCSubStates = 0x00030104,
		PCAuxiliaryMode = 0x00030105,
		PCAuxiliaryModes = 0x00030106,
		PCLEDMode = 0x00030107,
		PCLEDModes = 0x00030108,
		PCDSPExecErrors = 0x00030109,
		PCDSPExecErrorCodes = 0x0003010A,
		PCTrajectoryParams = 0x0003010B,
		PCTrajectoryHomeParams = 0x0003010C,
		PCTrajectoryCalParams = 0x0003010D,
		PCTrajectoryBCScanParams = 0x0003010E,
		PCMoveParams = 0x0003010F,
		PCMonitors = 0x00030110,
		PCBarcodeCmds = 0x00030111,
		PCBarcodeParams = 0x00030112,
		PCBarcodeStrings = 0x00030113,
		PCLEDParams = 0x00030114,
		PCDiagnostics = 0x00030115,
		PCPositions = 0x00030116,
		PCErrs = 0x00030117,
		PCInfoCodes = 0x00030118,
		PCTraceChannels = 0x00030119,
		PCTraceResults = 0x0003011A,
		PCTraceTriggers = 0x0003011B,
		PCMiscParams = 0x0003011C,
		PCGeneralParams = 0x0003011D,
        PCCassetteIO = 0x0003011E,
        PCCassetteSensors = 0x0003011F,
	}


    /// <summary>
	/// The Cassette Auxiliary Mode.
	/// </summary>
	public enum AuxiliaryMode : int
	{
		/// <summary>
		/// Pairs with PC.PCAuxiliaryMode (0x...0105).
		/// </summary>
		AuxiliaryModeBase = 0x03010500,
		// status
		[Lexicon(Status = true, Cmd = true, EnumeratedStatusVal = true)]
		AuxiliaryMode = AuxiliaryModeBase + 1, // Current Cassette Auxiliary Mode
		/// <summary>
		/// This member is derived from the member above, not from the base, so it equals
		/// 0x03010502. Moving or renumbering AuxiliaryMode moves it too.
		/// </summary>
		[Lexicon(Status = true)]
		ScannedBarcodes = AuxiliaryMode + 1, // barcode data
	}

	/// <summary>
	/// The Cassette Auxiliary Modes.
	/// </summary>
	public enum AuxiliaryModes : int
	{
		/// <summary>
		/// Pairs with PC.PCAuxiliaryModes. The "Done" and "Error" values let a status poll tell
		/// that a started auxiliary operation has finished, apart from the idle state.
		/// </summary>
		AuxiliaryModesBase = 0x03010600,
		// Aux mode enumeration status variables
		[Lexicon(StatusVal = true, CmdVal = true)]
		AuxiliaryModeIdle = AuxiliaryModesBase + 1, // Idle -- Not in any of the below aux modes
		[Lexicon(StatusVal = true, CmdVal = true)]
		AuxiliaryModeInit = AuxiliaryModesBase + 2, // Init barcode mode -- Reset barcode and laser
		[Lexicon(StatusVal = true, CmdVal = true)]
		AuxiliaryModeCalibration = AuxiliaryModesBase + 3, // Cassette Calibration
		[Lexicon(StatusVal = true, CmdVal = true)]
		AuxiliaryBarcodeTestMode = AuxiliaryModesBase + 4, // Barcode Test Mode
		[Lexicon(StatusVal = true, CmdVal = true)]
		AuxiliaryModeReadOneBarcode = AuxiliaryModesBase + 5, // Speculative mode of reading one barcode
		[Lexicon(StatusVal = true, CmdVal = true)]
		AuxiliaryModeScanBarcodes = AuxiliaryModesBase + 6, // Scan barcodes mode
		[Lexicon(StatusVal = true, CmdVal = true)]
		AuxiliaryModeAwaitingResponse = AuxiliaryModesBase + 7,
        [Lexicon(StatusVal = true, CmdVal = true)]
        AuxiliaryModeScanBarcodesDone = AuxiliaryModesBase + 8,
        [Lexicon(StatusVal = true, CmdVal = true)]
        AuxiliaryModeReadOneBarcodeDone = AuxiliaryModesBase + 9,
        [Lexicon(StatusVal = true, CmdVal = true)]
        AuxiliaryModeCalibrationDone = AuxiliaryModesBase + 10,
        [Lexicon(StatusVal = true, CmdVal = true)]
        AuxiliaryModeError = AuxiliaryModesBase + 11,
	}

	#region BarcodeReader

	/// <summary>
	/// The Cassette Barcode Cmds.
	/// </summary>
	public enum BarcodeCmds : int
	{
		/// <summary>
		/// Pairs with PC.PCBarcodeCmds (0x...0111). Each member is a command with no status flag,
		/// so it triggers an action rather than reporting one.
		/// </summary>
		BarCodeCmdsBase = 0x03011100,
        [Lexicon(Cmd = true)]
		SetBarcodeReset = BarCodeCmdsBase + 1, // Reset barcode
        [Lexicon(Cmd = true)]
		SetBarcodeReadModeContinous = BarCodeCmdsBase + 2, // Set barcode into conitnuous read mode
        [Lexicon(Cmd = true)]
		SetBarcodeReadModeOnce = BarCodeCmdsBase + 3, // Set barcode into read once mode
        [Lexicon(Cmd = true)]
		SetBarcodeReaderOn = BarCodeCmdsBase + 4, // Turn barcode laser on
        [Lexicon(Cmd = true)]
		SetBarcodeReaderOff = BarCodeCmdsBase + 5, // Turn barcode laser off
        [Lexicon(Cmd = true)]
		GetScannedBarcode = BarCodeCmdsBase + 6,
        [Lexicon(Cmd = true)]
        SetBarcodeTestModeOn = BarCodeCmdsBase + 7,
        [Lexicon(Cmd = true)]
        SetBarcodeTestModeOff = BarCodeCmdsBase + 8,
	}

    /// <summary>
    /// The Cassette Barcode Params.
    /// </summary>
    public enum BarcodeParams : int
    {
        /// <summary>
        /// Pairs with PC.PCBarcodeParams (0x...0112), despite the Cmds in the base name.
        /// </summary>
        BarcodeCmdsBase = 0x03011200,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel)]
        BarcodeInitParams = BarcodeCmdsBase + 0x0001,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel)]
        BarcodeLaserOnContinuous = BarcodeCmdsBase + 0x0002,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel)]
        BarcodeLaserOnAuto = BarcodeCmdsBase + 0x0003,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel)]
        BarcodeLaserOff = BarcodeCmdsBase + 0x0004,
    }

    /// <summary>
    /// The Cassette Barcode Strings.
    /// </summary>
    public enum BarcodeStrings : int
    {
        /// <summary>
        /// Strings start at offset 0xC0 within the PC.PCBarcodeStrings page (0x...0113), e.g.
        /// BarcodeResetStr = 0x030113C1.
        /// </summary>
        BarcodeStringssBase = 0x030113C0,
        [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        BarcodeResetStr = BarcodeStringssBase + 0x0001,
        [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        BarcodeLaserOnStr = BarcodeStringssBase + 0x0002,
        [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        BarcodeLaserOffStr = BarcodeStringssBase + 0x0003,
        [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        BarcodeLaserInitStr = BarcodeStringssBase + 0x0004,
        [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        BarcodeLaserContinuousStr = BarcodeStringssBase + 0x0005,
        [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        BarcodeLaserOnceStr = BarcodeStringssBase + 0x0006,
        [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        BarcodeTestModeStr = BarcodeStringssBase + 7,
        [Lexicon(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        BarcodeQuitTestModeStr = BarcodeStringssBase + 8,
    }
	#endregion

	#region Barcode LED controls
	/// <summary>
	/// The Cassette LED Mode.
	/// </summary>
	public enum LEDMode : int
	{
		/// <summary>
		/// Pairs with PC.PCLEDMode. The current value is one of LEDModes.
		/// </summary>
		LEDModeBase = 0x03010700,
		// status
		[Lexicon(Status=true,Cmd=true,EnumeratedStatusVal=true)]
		LEDMode = LEDModeBase + 1, // Current Cassette LED Mode
	}

	/// <summary>
	/// The LED Modes.
	/// </summary>
	public enum LEDModes : int
	{
		LEDModesBase = 0x03010800,
		// LED mode enumeration status variables, Warning!: 
		// These enum values are bit-packed as part of a greater lexicon section and cannot be changed arbitrarily
		[Lexicon(StatusVal=true,CmdVal=true)]
		LEDModeIdle = LEDModesBase + 1,
		[Lexicon(StatusVal=true,CmdVal=true)]
		LEDModeInit = LEDModesBase + 2,
		[Lexicon(StatusVal=true,CmdVal=true)]
		LEDModeActive = LEDModesBase + 3,
		[Lexicon(StatusVal=true,CmdVal=true)]
		LEDModePending = LEDModesBase + 4,
		[Lexicon(StatusVal=true,CmdVal=true)]
		DefaultOn = LEDModesBase + 5,
		[Lexicon(StatusVal=true,CmdVal=true)]
		BlinkRed = LEDModesBase + 6,
		[Lexicon(StatusVal=true,CmdVal=true)]
		BlinkGreen = LEDModesBase + 7,
		[Lexicon(StatusVal=true,CmdVal=true)]
		BlinkBlue = LEDModesBase + 8,
	}

    /// <summary>
    /// The RDL LED general params (mostly for debugging)
    /// </summary>
    public enum LEDParams : int
    {
        /// <summary>
        /// Int members use offsets from 0x00 and float members from 0x40, the same split as
        /// GeneralParams, all within the PC.PCLEDParams page (0x...0114).
        /// </summary>
        LEDParamsIntBase = 0x03011400,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel, Cmd = true)]
        InitWord = LEDParamsIntBase + 0x0001,

        [Lexicon(Cmd = true)]
        LEDIntensity = LEDParamsIntBase + 0x0002,

        /// <summary>
        /// One slot's LED word: slot index from bit 27, blink flag bit 24, blue/green/red bytes.
        /// </summary>
        [Lexicon(Cmd = true)]
        LEDCmd = LEDParamsIntBase + 0x0003,

        LEDParamsFloatBase = 0x03011440,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.Devel, Cmd = true)]
        BlinkRate = LEDParamsFloatBase + 0x0001,
    }


	#endregion

	#region Cassette Sensors
	/// <summary>
	/// The Cassette Sensors.
	/// </summary>
	public enum CassetteSensors : int
	{
		/// <summary>
		/// Sensor codes start at offset 0x80 within the PC.PCCassetteSensors page (0x...011F). The
		/// Bits strings place each reading in one 32-bit status word: single bits 31 to 29 for back
		/// tab, front tab and home sensor.
		/// </summary>
		CassetteSensorsBase = 0x03011F80,
		// returns a big bitmap of all of the cassette sensors (i.e. tabs, slot sensors). --Bits 31-24 
		// status
		[Lexicon(Status=true,Packing=LexiconAttribute.PackingType.Bit,Bits="31")]
		BackTabSensor = CassetteSensorsBase+1, // Current Tab Sensor Reading
		[Lexicon(Status=true,Packing=LexiconAttribute.PackingType.Bit,Bits="30")]
		FrontTabSensor = CassetteSensorsBase+2,
		[Lexicon(Status=true,Packing=LexiconAttribute.PackingType.Bit,Bits="29")]
		HomeSensor = CassetteSensorsBase+3,
		/// <summary>
		/// Null entries carry no data. The Packing value Null marks the named bit range as unused
		/// filler in the packed word.
		/// </summary>
		[Lexicon(Packing=LexiconAttribute.PackingType.Null,Bits="28:0")]
		TabSensorNull = CassetteSensorsBase+4,
		/// <summary>
		/// 24 slot readings are packed as a bit field over bits 23..0, with StartingBit giving the
		/// top bit, 23. This width must stay in step with the firmware's sensor word layout.
		/// </summary>
		[Lexicon(Status=true,Packing=LexiconAttribute.PackingType.BitField,Bits="23:0",StartingBit=23)]
		SlotSensors = CassetteSensorsBase+5,
		[Lexicon(Packing=LexiconAttribute.PackingType.Null,Bits="7:0")]
		SlotSensorsNull = CassetteSensorsBase+6,
	}
#endregion

	/// <summary>
	/// The Cassette Sub State.
	/// </summary>
	public enum SubState : int
	{
		/// <summary>
		/// Pairs with PC.PCSubState. The current value is one of SubStates. It is status only, with
		/// no Cmd flag, so it cannot be set from the host.
		/// </summary>
		SubStateBase = 0x03010300,
		// status
		[Lexicon(Status=true,EnumeratedStatusVal=true)]
		SubState = SubStateBase+1, // Current Cassette Sub State
	}

	/// <summary>
	/// The Cassette Sub States.
	/// </summary>
	public enum SubStates : int
	{
		/// <summary>
		/// These values are status only, with no CmdVal, unlike Modes. The firmware reports them
		/// but they are not sent as commands.
		/// </summary>
		SubStatesBase = 0x03010400,
		// enumeration values
		[Lexicon(StatusVal=true)]
		Setup = SubStatesBase+1,
		[Lexicon(StatusVal=true)]
		Settle = SubStatesBase+2,
		[Lexicon(StatusVal=true)]
		PAPJ = SubStatesBase+3,
		[Lexicon(StatusVal=true)]
		PANJ = SubStatesBase+4,
		[Lexicon(StatusVal=true)]
		Coast = SubStatesBase+5,
		[Lexicon(StatusVal=true)]
		NANJ = SubStatesBase+6,
		[Lexicon(StatusVal=true)]
		NAPJ = SubStatesBase+7,
		[Lexicon(StatusVal=true)]
		ClearFlag = SubStatesBase+8,
		[Lexicon(StatusVal=true)]
		FindFlag = SubStatesBase+9,
		[Lexicon(StatusVal=true)]
		ClearFlagAndStop = SubStatesBase+10,
		[Lexicon(StatusVal=true)]
		FindFlagAndStop = SubStatesBase+11,
	}

	#region Trace
	/// <summary>
	/// The Cassette Trace.
	/// </summary>
	public enum TraceChannels : int
	{
		// start of trace channel
		TCBase = 0x03011900,
		[Lexicon(Cmd=true, TraceChannel=true)]
		TCMode = TCBase+1,
		[Lexicon(Cmd=true, TraceChannel=true)]
		TCSubState = TCBase+2,
		[Lexicon(Cmd=true, TraceChannel=true)]
		TCCurrent = TCBase+3,
		[Lexicon(Cmd=true, TraceChannel=true)]
		TCCommandedPosition = TCBase+4,
		[Lexicon(Cmd=true, TraceChannel=true)]
		TCActualPosition = TCBase+5,
		[Lexicon(Cmd=true, TraceChannel=true)]
		TCCurrentPosition = TCBase+6,
		[Lexicon(Cmd=true, TraceChannel=true)]
		TCPositionError = TCBase+7,
		[Lexicon(Cmd=true, TraceChannel=true)]
		TCActualVelocity = TCBase+8,
		[Lexicon(Cmd=true, TraceChannel=true)]
		TCVelocityError = TCBase+9,
		[Lexicon(Cmd=true, TraceChannel=true)]
		TCIntegralTerm = TCBase+10,
		[Lexicon(Cmd=true, TraceChannel=true)]
		TCLastGoodBarcode = TCBase+11,
		[Lexicon(Cmd=true, TraceChannel=true)]
		TCAuxiliaryMode = TCBase+12,
		[Lexicon(Cmd=true, TraceChannel=true)]
		TCTabSensorFront= TCBase+13,
		[Lexicon(Cmd=true, TraceChannel=true)]
		TCTabSensorBack= TCBase+14, 
	}

	/// <summary>
	/// The Cassette Trace Results: the result TR&lt;x&gt; carries the samples of channel TC&lt;x&gt;.
	/// </summary>
	public enum TraceResults : int
	{
		TRIntBase = 0x03011A00,
		[Lexicon(TraceResult=true)]
		TRMode = TRIntBase+1,
		[Lexicon(TraceResult=true)]
		TRSubState = TRIntBase+2,
		[Lexicon(TraceResult=true)]
		TRLastGoodBarcode = TRIntBase+3,
		[Lexicon(TraceResult=true)]
		TRAuxiliaryMode = TRIntBase+4,
		[Lexicon(TraceResult=true)]
		TRTabSensorFront = TRIntBase+5,
		[Lexicon(TraceResult=true)]
		TRTabSensorBack = TRIntBase+6,
		TRFloatBase = 0x03011A40,
		[Lexicon(TraceResult=true)]
		TRCurrent = TRFloatBase+1,
		[Lexicon(TraceResult=true)]
		TRCommandedPosition = TRFloatBase+2,
		[Lexicon(TraceResult=true)]
		TRActualPosition = TRFloatBase+3,
		[Lexicon(TraceResult=true)]
		TRCurrentPosition = TRFloatBase+4,
		[Lexicon(TraceResult=true)]
		TRPositionError = TRFloatBase+5,
		[Lexicon(TraceResult=true)]
		TRActualVelocity = TRFloatBase+6,
		[Lexicon(TraceResult=true)]
		TRVelocityError = TRFloatBase+7,
		[Lexicon(TraceResult=true)]
		TRIntegralTerm = TRFloatBase+8,
	}

	/// <summary>
	/// The Cassette Trace Triggers.
	/// </summary>
	public enum TraceTriggers : int
	{
		TTBase = 0x03011B00,
		[Lexicon(Cmd=true, TraceTrigger=true, TraceTriggerError=true)]
		TTError = TTBase+1,
		[Lexicon(Cmd=true, TraceTrigger=true)]
		TTHold = TTBase+2,
	}
	#endregion

	#region Trajectory
	/// <summary>
	/// The Cassette trajectories (PC.PCTrajectoryParams .. PC.PCTrajectoryBCScanParams, float pages).
	/// </summary>
	public enum TrajectoryParams : int
	{
		TrajectoryBase = 0x03010B40,
		[Lexicon(Cmd=true, Flash=LexiconAttribute.FlashLevel.Devel)]
		V = TrajectoryBase+1,
		[Lexicon(Cmd=true, Flash=LexiconAttribute.FlashLevel.Devel)]
		A = TrajectoryBase+2,
	}

	public enum TrajectoryHomeParams : int
	{
		TrajectoryHomeBase = 0x03010C40,
		[Lexicon(Cmd=true, Flash=LexiconAttribute.FlashLevel.Devel)]
		VHome = TrajectoryHomeBase+1,
		[Lexicon(Cmd=true, Flash=LexiconAttribute.FlashLevel.Devel)]
		AHome = TrajectoryHomeBase+2,
	}

	public enum TrajectoryCalParams : int
	{
		TrajectoryCalibrateBase = 0x03010D40,
		[Lexicon(Cmd=true, Flash=LexiconAttribute.FlashLevel.Devel)]
		VCal = TrajectoryCalibrateBase+1,
		[Lexicon(Cmd=true, Flash=LexiconAttribute.FlashLevel.Devel)]
		ACal = TrajectoryCalibrateBase+2,
	}

	public enum TrajectoryBCScanParams : int
	{
		TrajectoryBCScanParamsBase = 0x03010E40,
		[Lexicon(Cmd=true, Flash=LexiconAttribute.FlashLevel.Devel)]
		VBarCode = TrajectoryBCScanParamsBase+1,
		[Lexicon(Cmd=true, Flash=LexiconAttribute.FlashLevel.Devel)]
		ABarCode = TrajectoryBCScanParamsBase+2,
	}
	#endregion

	/// <summary>
	/// The Cassette IO word (PC.PCCassetteIO): bit 30 is set while the door is closed (as in the
	/// Door's own sensor word).
	/// </summary>
	public enum CassetteIO : int
	{
		CassetteIOBase = 0x03011E80,
		[Lexicon(Packing=LexiconAttribute.PackingType.Null,Bits="31")]
		SensorRegister = CassetteIOBase+1,
		[Lexicon(Status=true,Packing=LexiconAttribute.PackingType.Bit,Bits="30",StartingBit=30)]
		DoorClosedSensor = CassetteIOBase+2,
		[Lexicon(Packing=LexiconAttribute.PackingType.Null,Bits="29:0")]
		CassetteIONull = CassetteIOBase+3,
	}
}
