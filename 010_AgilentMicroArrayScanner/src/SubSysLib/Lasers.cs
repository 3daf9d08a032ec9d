using System;

using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.LogLib;
using RedLaser = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser;
using GreenLaser = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser;
using GeneralLaser = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GeneralLaser;

namespace Agilent.MicroArrayScanner.SubSysLib
{
	/// <summary>
	/// Class to hold the various laser parameters
	/// </summary>
	public class LaserParamsClass
	{
		/// <summary>
		/// Gets or sets Calibrated Power 
		/// </summary>
		public double CalibratedPower { get; set; }

		/// <summary>
		/// Gets or sets Power Reduction Factor
		/// </summary>
		public double PowerReductionFactor { get; set; }

		/// <summary>
		/// Gets or sets External Power ADC FullScale
		/// </summary>
		public double ExternalPowerADCFullScale { get; set; }

		/// <summary>
		/// Gets or sets External Power ADC Offset
		/// </summary>
		public double ExternalPowerADCOffset { get; set; }

		/// <summary>
		/// Gets or sets Internal Power ADC FullScale
		/// </summary>
		public double InternalPowerADCFullScale { get; set; }

		/// <summary>
		/// Gets or sets Internal Power ADC Offset
		/// </summary>
		public double InternalPowerADCOffset { get; set; }

		/// <summary>
		/// Gets or sets Power ADC FullScale Max
		/// </summary>
		public double PowerADCFullScaleMax { get; set; }

		/// <summary>
		/// Gets or sets Power ADC FullScale Min
		/// </summary>
		public double PowerADCFullScaleMin { get; set; }

		/// <summary>
		/// Gets or sets Power DAC FullScale
		/// </summary>
		public double PowerDACFullScale { get; set; }

		/// <summary>
		/// Gets or sets Power DAC Offset 
		/// </summary>
		public double PowerDACOffset { get; set; }

		/// <summary>
		/// Gets the Stability Test Period factor in seconds
		/// </summary>
		public double StabilityTestPeriod { get; set; }

		/// <summary>
		/// Gets or sets Stability COV Limit
		/// </summary>
		public double StabilityCOVLimit { get; set; }

		/// <summary>
		/// Gets or sets Stability Power Tolerance
		/// </summary>
		public double StabilityPowerTolerance { get; set; }

		/// <summary>
		/// Gets or sets External Power Time Constant
		/// </summary>
		public double ExternalPowerTimeConstant { get; set; }

		/// <summary>
		/// Gets or sets Internal Power Time Constant
		/// </summary>
		public double InternalPowerTimeConstant { get; set; }

		/// <summary>
		/// Gets or sets Measured Power High value
		/// </summary>
		public double MeasuredPowerHi { get; set; }

		/// <summary>
		/// Gets or sets Measured Power Low value
		/// </summary>
		public double MeasuredPowerLo { get; set; }

		/// <summary>
		/// Gets or sets Initial Current Draw
		/// </summary>
		public double InitialCurrentDraw { get; set; }

		/// <summary>
		/// Converts the instance to a string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// This property-based dump is only as complete as the public properties of this class.
			return Utils.ParameterObjectToString(this);
		}
	}	//	End LaserParamsClass class

	/// <summary>
	/// Red Laser class
	/// </summary>
	public class RedLaserClass : Lasers
	{
		#region Red Laser Attributes
		#region Laser Enums

		/// <summary>
		/// DSP Execution Error Codes
		/// </summary>
		Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser.DSPExecErrorCodes m_DSPExecError = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser.DSPExecErrorCodes.NoError;

		/// <summary>
		/// Gets the Mode of the laser
		/// </summary>
		public Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser.Modes Mode
		{
			// Mode is written by status updates and read by ChangeMode's wait loop. The shared
			// status lock keeps those reads and writes consistent across threads.
			get { lock (m_StatusLock) { return m_Mode; } }
			private set { lock (m_StatusLock) { m_Mode = value; } }
		}
		Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser.Modes m_Mode;

		/// <summary>
		/// Gets the DSP Execution Error
		/// </summary>
		public Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser.DSPExecErrorCodes DSPExecError
		{
			get { lock (m_StatusLock) { return m_DSPExecError; } }
			private set { lock (m_StatusLock) { m_DSPExecError = value; } }
		}
		#endregion Laser Enums
		#endregion Red Laser Attributes

		/// <summary>
		/// Default constructor for RedLaserClass
		/// </summary>
		public RedLaserClass()
		{
			LaserName = "Red";
		}

		#region MASContext/Config Management

		/// <summary>
		/// Loads the specified configuration parameters.
		/// </summary>
		/// <param name="cfg">Shim Configuration member where the data is being loaded</param>
		public override void Configure(Agilent.MicroArrayScanner.UtilLib.Config cfg)
		{
			LaserParams.CalibratedPower			= cfg.GetDouble((int)RedLaser.FlashValues.CalibratedPower);
			LaserParams.PowerReductionFactor	= cfg.GetDouble((int)RedLaser.FlashValues.PowerReductionFactor);

			LaserParams.ExternalPowerADCFullScale	= cfg.GetDouble((int)RedLaser.FlashValues.ExternalPowerADCFullScale);
			LaserParams.ExternalPowerADCOffset		= cfg.GetDouble((int)RedLaser.FlashValues.ExternalPowerADCOffset);

			LaserParams.InternalPowerADCFullScale	= cfg.GetDouble((int)RedLaser.FlashValues.InternalPowerADCFullScale);
			LaserParams.InternalPowerADCOffset		= cfg.GetDouble((int)RedLaser.FlashValues.InternalPowerADCOffset);

			LaserParams.PowerADCFullScaleMax		= cfg.GetDouble((int)RedLaser.FlashValues.PowerADCFullScaleMax);
			LaserParams.PowerADCFullScaleMin		= cfg.GetDouble((int)RedLaser.FlashValues.PowerADCFullScaleMin);

			LaserParams.PowerDACFullScale		= cfg.GetDouble((int)RedLaser.FlashValues.PowerDACFullScale);
			LaserParams.PowerDACOffset			= cfg.GetDouble((int)RedLaser.FlashValues.PowerDACOffset);

			LaserParams.StabilityTestPeriod		= cfg.GetDouble((int)RedLaser.FlashValues.StabilityTestPeriod);

			LaserParams.StabilityCOVLimit		= cfg.GetDouble((int)RedLaser.FlashValues.StabilityCOVLimit);
			LaserParams.StabilityPowerTolerance	= cfg.GetDouble((int)RedLaser.FlashValues.StabilityPowerTolerance);

			LaserParams.ExternalPowerTimeConstant	= cfg.GetDouble((int)RedLaser.FlashValues.ExternalPowerTimeConstant);
			LaserParams.InternalPowerTimeConstant	= cfg.GetDouble((int)RedLaser.FlashValues.InternalPowerTimeConstant);

			LaserParams.InitialCurrentDraw = cfg.GetDouble((int)RedLaser.FlashValues.InitialCurrentDraw);

			MFGDeltaCurrent = cfg.GetDouble((int)RedLaser.Power.MfgDeltaCurrent);

			// The list holds one entry per 0.1 of the stability test period, truncated to a whole
			// number. A period of 2.0 gives 20 entries, and a period of 0.25 gives 2.
			m_ListSize = (int)(LaserParams.StabilityTestPeriod / 0.1);

			// This flag is set only after every value above has been read, so an exception from
			// GetDouble leaves the laser marked as not configured.
			m_IsConfigured = true;
		}

		#endregion MASContext/Config Management

		#region General Lasers Methods
		#region Init/Exit Commands

		/// <summary>
		/// Inits this instance of Lasers
		/// </summary>
		public override void Init()
		{
			// The base initialisation runs first; after it, the calibration factors go to the
			// hardware before the laser counts as initialised.
			base.Init();

			// If sending the calibration throws, m_IsInitialized stays false.
			SetCalibrationFactors();

			m_IsInitialized = true;
		}

		/// <summary>
		/// Sets the calibration factors for Red Laser Class
		/// </summary>
		public override void SetCalibrationFactors()
		{
			CheckLock();

			// Calibration is sent as single-precision floats, so values held as doubles in
			// LaserParams may lose precision on the way to the hardware. Only the ADC, DAC and
			// time-constant factors are sent here; the power and stability limits stay on the host
			// side.
			Command setCalibrationFactors = new Command((int)RedLaser.PC.PCFlashValues);
			setCalibrationFactors.AddParameter((int)RedLaser.FlashValues.ExternalPowerADCFullScale, (float)LaserParams.ExternalPowerADCFullScale);
			setCalibrationFactors.AddParameter((int)RedLaser.FlashValues.ExternalPowerADCOffset, (float)LaserParams.ExternalPowerADCOffset);
			setCalibrationFactors.AddParameter((int)RedLaser.FlashValues.InternalPowerADCFullScale, (float)LaserParams.InternalPowerADCFullScale);
			setCalibrationFactors.AddParameter((int)RedLaser.FlashValues.InternalPowerADCOffset, (float)LaserParams.InternalPowerADCOffset);
			setCalibrationFactors.AddParameter((int)RedLaser.FlashValues.PowerDACFullScale, (float)LaserParams.PowerDACFullScale);
			setCalibrationFactors.AddParameter((int)RedLaser.FlashValues.PowerDACOffset, (float)LaserParams.PowerDACOffset);
			setCalibrationFactors.AddParameter((int)RedLaser.FlashValues.ExternalPowerTimeConstant, (float)LaserParams.ExternalPowerTimeConstant);
			setCalibrationFactors.AddParameter((int)RedLaser.FlashValues.InternalPowerTimeConstant, (float)LaserParams.InternalPowerTimeConstant);

			m_CmdManager.Send(setCalibrationFactors);
		}

		/// <summary>
		/// Saves the calibrated data information of this instance of the laser
		/// to the config member passed in. The call does not actually store the
		/// information to disk. That is left up to the calling classes. If this
		/// method does not perform any operations then there is no need to override.
		/// </summary>
		/// <param name="cfg"></param>
		public override void UpdateConfigParams(Agilent.MicroArrayScanner.UtilLib.Config cfg)
		{
			// Only the ADC and DAC calibration values are written back. The power, stability and
			// time-constant settings are left as loaded.
			cfg.SetDouble((int)RedLaser.FlashValues.ExternalPowerADCFullScale, LaserParams.ExternalPowerADCFullScale);
			cfg.SetDouble((int)RedLaser.FlashValues.ExternalPowerADCOffset, LaserParams.ExternalPowerADCOffset);

			cfg.SetDouble((int)RedLaser.FlashValues.InternalPowerADCFullScale, LaserParams.InternalPowerADCFullScale);
			cfg.SetDouble((int)RedLaser.FlashValues.InternalPowerADCOffset, LaserParams.InternalPowerADCOffset);

			cfg.SetDouble((int)RedLaser.FlashValues.PowerDACFullScale, LaserParams.PowerDACFullScale);
			cfg.SetDouble((int)RedLaser.FlashValues.PowerDACOffset, LaserParams.PowerDACOffset);
		}

		/// <summary>
		/// When the customer chooses to specify a new laser, 
		/// Save measured current draw of the fresh laser module
		/// to the configuration parameter.
		/// </summary>
		/// <param name="cfg"></param>
		public override void UpdateNewLaserInitialCurrent(Agilent.MicroArrayScanner.UtilLib.Config cfg)
		{
			// This stores the last on-state reading, which may be stale if the laser has not been
			// on since it was read. The value is written into cfg but not saved to disk here.
			LaserParams.InitialCurrentDraw = CurrentDraw;
			cfg.SetDouble((int)RedLaser.FlashValues.InitialCurrentDraw, LaserParams.InitialCurrentDraw);
		}

		#endregion Init/Exit Commands

		#region State/Tx Methods

		/// <summary>
		/// Enables the Red Laser
		/// </summary>
		public override void Enable()
		{
			// The base enable runs before the mode change, and Enable returns only once the
			// hardware reports LASER_ON.
			base.Enable();

			ChangeMode(RedLaser.Modes.ModeEnabled);
		}

		/// <summary>
		/// Places the laser into standby mode
		/// </summary>
		public override void Standby()
		{
			ChangeMode(RedLaser.Modes.ModeStandby);
		}

		/// <summary>
		/// Shuts Down the Red Laser
		/// </summary>
		public override void ShutDown()
		{
			base.ShutDown();

			// Standby waits for the mode change, so m_IsInitialized is cleared only after the
			// laser has reported STANDBY.
			Standby();

			m_IsInitialized = false;
		}

		#endregion State/Tx Methods

		#region Power Methods

		/// <summary>
		/// Sets the power.
		/// </summary>
		/// <param name="targetPower">laser power.</param>
		public override void SetPower(double targetPower)
		{
			// Power can only be changed while the laser reports LASER_ON; in any other mode this
			// throws before anything is sent.
			if (Mode != RedLaser.Modes.ModeEnabled)
				throw new ScannerException((int)GeneralLaser.Errs.ModeNotEnabled, LaserName, Mode);

			// Both sides are truncated to whole multiples of 1e-9 before comparing. A target that
			// exceeds the maximum by less than that step is accepted, for example 0.0200000000001
			// against a maximum of 0.02. Zero is allowed; negative values are not.
			if (targetPower < 0 || Math.Truncate(targetPower * 1e9) > Math.Truncate(AllowedPowerRangeMax * 1e9))
			{
				// The limits in the error are the logged values times 1000, the same scaling used
				// for the log entry below.
				throw new ScannerException((int)GeneralLaser.Errs.LaserPowerInvalid, LaserName, targetPower * 1e3, 0.0, AllowedPowerRangeMax * 1e3);
			}

			Logger.Instance.Log((int)GeneralLaser.Info.SetPower, LaserName, targetPower * 1e3);

			Command setLaserPower = new Command((int)RedLaser.PC.PCPower);
			setLaserPower.AddParameter((int)RedLaser.Power.TargetPower, (float)targetPower);

			m_CmdManager.Send(setLaserPower);

			// The base class is updated only after the command has been sent, so a send failure
			// leaves its stored power unchanged.
			base.SetPower(targetPower);
		}

		#endregion Power Methods

		#region Misc.

		/// <summary>
		/// Returns the ID of this subsystem
		/// </summary>
		/// <returns></returns>
		public override SS GetID()
		{
			return SS.SSRedLaser;
		}

		/// <summary>
		/// Converts the red laser subsystem to a string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.AppendLine(base.ToString());
			sb.AppendLine("Status,Mode," + Mode.ToString());

			// Passing null to TrimEnd trims whitespace, which drops the final newline added by
			// AppendLine.
			return sb.ToString().TrimEnd(null);
		}

		/// <summary>
		/// Check Laser current draw
		/// </summary>
		public override void DoCheckLaserCurrentDraw(bool bResetOldLaserWarning)
		{
			// The warning reset happens whatever the mode, while the draw check itself runs only
			// with the laser on.
			if (bResetOldLaserWarning)
				ResetOldLaserWarning();

			if (Mode == RedLaser.Modes.ModeEnabled)
				CheckLaserCurrentDraw(CurrentDraw);
		}

		/// <summary>
		/// Converts the current draw to miliwatts drawn from the laser
		/// </summary>
		/// <param name="draw"></param>
		/// <returns></returns>
		public override double CurrentDrawToMWatt(uint draw)
		{
			// For a 12-bit full-scale reading of 4096, this gives 4096 * 500 / 4096 / 5 = 100. The
			// green laser uses 1000 instead of 500, giving 200 for the same reading.
			return ((double)draw * 500 / 4096.0 / 5.0);
		}
		#endregion Misc.
		#endregion General Lasers Methods

		#region Red Laser subsystem specific methods
		#region Status Handling

		/// <summary>
		/// Gets the status update from the Laser subsystem.
		/// </summary>
		protected override void GetStatusUpdate()
		{
			base.GetStatusUpdate();

			Mode = (RedLaser.Modes)m_MyStatus.GetIntValue((int)RedLaser.Mode.Mode);

			ExternalPower = m_MyStatus.GetFloatValue((int)RedLaser.Power.ExternalPower);
			InternalPower = m_MyStatus.GetFloatValue((int)RedLaser.Power.InternalPower);

			// The TEC flag is a single bit of the status word, at the high-bit position defined
			// for this lexicon entry.
			int pos = m_Lex[(int)RedLaser.Power.TECTemperatureOK].Attr.HighBitPos;
			uint hwValue = m_MyStatus.GetUInt32Value((int)RedLaser.Power.TECTemperatureOK);
			TECTemperatureOK = CommLib.Status.GetBit(hwValue, pos);

			// CurrentDraw is only refreshed while the laser is on. In any other mode it keeps the
			// last value read with the laser on.
			if (Mode == RedLaser.Modes.ModeEnabled)
			{
				// Current draw is a 16-bit unsigned number
				CurrentDraw = m_MyStatus.GetUInt32Value(2139423362) & 0xFFFF; // 0000MMMM,0ELLCTEM
			}

			DSPExecError = (RedLaser.DSPExecErrorCodes)m_MyStatus.GetIntValue((int)RedLaser.DSPExecErrors.LastErrorCode);
		}
		#endregion Status Handling
		#region State Transition Functions

		/// <summary>
		/// This function changes the mode of the laser.
		/// </summary>
		/// <param name="newMode">mode to transition to.</param>
		private void ChangeMode(Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser.Modes newMode)
		{
			// The mode value doubles as an index into m_Lex to get a readable name for the log
			// entry.
			Logger.Instance.Log((int)GeneralLaser.Info.ChangeMode, LaserName, m_Lex[(int)newMode].ParamName);

			Command cmd = new Command((int)RedLaser.PC.PCMode);
			cmd.AddParameter((int)RedLaser.Mode.Mode, (int)newMode);

			m_CmdManager.Send(cmd);

			HWTimeOut hwTimeOut = new HWTimeOut(1.0, (int)GeneralLaser.Errs.ModeChangeTimeout, LaserName, newMode.ToString());

			// Mode changes only when a status update writes it, so this loop relies on status
			// updates arriving from elsewhere while it waits. It ends either when the reported
			// mode matches or when CheckTimeOut leaves by throwing once the 1.0 limit set above
			// has passed.
			while (newMode != Mode)
			{
				hwTimeOut.CheckTimeOut();
			}
		}

		/// <summary>
		/// This function checks if the laser can transition to next state
		/// </summary>
		/// <param name="newMode"></param>
		private void CheckStateTransition(Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser.Modes newMode)
		{
			// dummy initialization
			bool isTransitionErrorFree = true;

			// This throws before any mode is checked if Configure has not run.
			if (!m_IsConfigured)
			{
				throw new ScannerException((int)GeneralLaser.Errs.ModeChangeWhenNotConfigured, LaserName);
			}

			switch (newMode)
			{
				case RedLaser.Modes.ModeStandby:						
					break;
				
				case RedLaser.Modes.ModeEnabled:
					// Turning the red laser on requires the TEC temperature to be reported as OK.
					if (!TECTemperatureOK) 
					{						
						throw new ScannerException((int)GeneralLaser.Errs.IllegalModeChange, LaserName, Mode, newMode);
					}
					break;
				
				default:
					break;
			}

			if (!isTransitionErrorFree)
			{
				throw new ScannerException((int)GeneralLaser.Errs.IllegalModeChange,
					LaserName, Mode, newMode);
			}
		}
		#endregion State Transition Functions
		#endregion Laser subsystem specific methods
	}	//	End RedLaserClass class

	/// <summary>
	/// Green Laser class
	/// </summary>
	public class GreenLaserClass : Lasers
	{
		#region Green Laser Attributes
		#region Laser Enums

		/// <summary>
		/// DSP Execution Error Codes
		/// </summary>
		Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser.DSPExecErrorCodes m_DSPExecError = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser.DSPExecErrorCodes.NoError;

		/// <summary>
		/// Gets the Mode of the laser
		/// </summary>
		public Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser.Modes Mode
		{
			// Reads and writes go through the status lock because status updates set this while
			// ChangeMode polls it.
			get { lock (m_StatusLock) { return m_Mode; } }
			private set { lock (m_StatusLock) { m_Mode = value; } }
		}
		Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser.Modes m_Mode;

		/// <summary>
		/// Gets the DSP Execution Error
		/// </summary>
		public Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser.DSPExecErrorCodes DSPExecError
		{
			get { lock (m_StatusLock) { return m_DSPExecError; } }
			private set { lock (m_StatusLock) { m_DSPExecError = value; } }
		}
		#endregion Laser Enums
		#endregion Green Laser Attributes

		/// <summary>
		/// Default constructor for GreenLaserClass
		/// </summary>
		public GreenLaserClass()
		{
			LaserName = "Green";
		}
		#region MASContext/Config Management

		/// <summary>
		/// Loads the specified configuration parameters.
		/// </summary>
		/// <param name="cfg">Shim Configuration member where the data is being loaded</param>
		public override void Configure(Agilent.MicroArrayScanner.UtilLib.Config cfg)
		{
			LaserParams.CalibratedPower			= cfg.GetDouble((int)GreenLaser.FlashValues.CalibratedPower);
			LaserParams.PowerReductionFactor	= cfg.GetDouble((int)GreenLaser.FlashValues.PowerReductionFactor);

			LaserParams.ExternalPowerADCFullScale	= cfg.GetDouble((int)GreenLaser.FlashValues.ExternalPowerADCFullScale);
			LaserParams.ExternalPowerADCOffset		= cfg.GetDouble((int)GreenLaser.FlashValues.ExternalPowerADCOffset);

			LaserParams.InternalPowerADCFullScale	= cfg.GetDouble((int)GreenLaser.FlashValues.InternalPowerADCFullScale);
			LaserParams.InternalPowerADCOffset		= cfg.GetDouble((int)GreenLaser.FlashValues.InternalPowerADCOffset);

			LaserParams.PowerADCFullScaleMax		= cfg.GetDouble((int)GreenLaser.FlashValues.PowerADCFullScaleMax);
			LaserParams.PowerADCFullScaleMin		= cfg.GetDouble((int)GreenLaser.FlashValues.PowerADCFullScaleMin);

			LaserParams.PowerDACFullScale		= cfg.GetDouble((int)GreenLaser.FlashValues.PowerDACFullScale);
			LaserParams.PowerDACOffset			= cfg.GetDouble((int)GreenLaser.FlashValues.PowerDACOffset);

			LaserParams.StabilityTestPeriod		= cfg.GetDouble((int)GreenLaser.FlashValues.StabilityTestPeriod);

			LaserParams.StabilityCOVLimit		= cfg.GetDouble((int)GreenLaser.FlashValues.StabilityCOVLimit);
			LaserParams.StabilityPowerTolerance	= cfg.GetDouble((int)GreenLaser.FlashValues.StabilityPowerTolerance);

			LaserParams.ExternalPowerTimeConstant	= cfg.GetDouble((int)GreenLaser.FlashValues.ExternalPowerTimeConstant);
			LaserParams.InternalPowerTimeConstant	= cfg.GetDouble((int)GreenLaser.FlashValues.InternalPowerTimeConstant);

			LaserParams.InitialCurrentDraw = cfg.GetDouble((int)GreenLaser.FlashValues.InitialCurrentDraw);

			MFGDeltaCurrent = cfg.GetDouble((int)GreenLaser.Power.MfgDeltaCurrent);

			// The period is divided into 0.1 steps and truncated, so 2.0 gives 20 entries and 0.05
			// gives 0.
			m_ListSize = (int)(LaserParams.StabilityTestPeriod / 0.1);

			// This is set last, so a failed read leaves the laser marked as not configured.
			m_IsConfigured = true;
		}

		#endregion MASContext/Config Management

		#region General Lasers Methods
		#region Init/Exit Commands

		/// <summary>
		/// Inits this instance of Lasers
		/// </summary>
		public override void Init()
		{
			base.Init();

			// Calibration is sent after the base setup, and the laser is flagged as initialised
			// only if that send succeeds.
			SetCalibrationFactors();

			m_IsInitialized = true;
		}

		/// <summary>
		/// Sets the calibration factors for Green Laser Class
		/// </summary>
		public override void SetCalibrationFactors()
		{
			CheckLock();

			Command setCalibrationFactors = new Command((int)GreenLaser.PC.PCFlashValues);
			setCalibrationFactors.AddParameter((int)GreenLaser.FlashValues.ExternalPowerADCFullScale, (float)LaserParams.ExternalPowerADCFullScale);
			setCalibrationFactors.AddParameter((int)GreenLaser.FlashValues.ExternalPowerADCOffset, (float)LaserParams.ExternalPowerADCOffset);
			setCalibrationFactors.AddParameter((int)GreenLaser.FlashValues.InternalPowerADCFullScale, (float)LaserParams.InternalPowerADCFullScale);
			setCalibrationFactors.AddParameter((int)GreenLaser.FlashValues.InternalPowerADCOffset, (float)LaserParams.InternalPowerADCOffset);
			setCalibrationFactors.AddParameter((int)GreenLaser.FlashValues.PowerDACFullScale, (float)LaserParams.PowerDACFullScale);
			setCalibrationFactors.AddParameter((int)GreenLaser.FlashValues.PowerDACOffset, (float)LaserParams.PowerDACOffset);
			setCalibrationFactors.AddParameter((int)GreenLaser.FlashValues.ExternalPowerTimeConstant, (float)LaserParams.ExternalPowerTimeConstant);
			setCalibrationFactors.AddParameter((int)GreenLaser.FlashValues.InternalPowerTimeConstant, (float)LaserParams.InternalPowerTimeConstant);

			m_CmdManager.Send(setCalibrationFactors);
		}

		/// <summary>
		/// Saves the calibrated data information of this instance of the laser
		/// to the config member passed in. The call does not actually store the
		/// information to disk. That is left up to the calling classes. If this 
		/// method does not perform any operations then there is no need to override.
		/// </summary> 
		/// <param name="cfg"></param>
		public override void UpdateConfigParams(Agilent.MicroArrayScanner.UtilLib.Config cfg)
		{
			// Only the six ADC/DAC values are written back; the other loaded settings are not.
			cfg.SetDouble((int)GreenLaser.FlashValues.ExternalPowerADCFullScale, LaserParams.ExternalPowerADCFullScale);
			cfg.SetDouble((int)GreenLaser.FlashValues.ExternalPowerADCOffset, LaserParams.ExternalPowerADCOffset);
			cfg.SetDouble((int)GreenLaser.FlashValues.InternalPowerADCFullScale, LaserParams.InternalPowerADCFullScale);
			cfg.SetDouble((int)GreenLaser.FlashValues.InternalPowerADCOffset, LaserParams.InternalPowerADCOffset);
			cfg.SetDouble((int)GreenLaser.FlashValues.PowerDACFullScale, LaserParams.PowerDACFullScale);
			cfg.SetDouble((int)GreenLaser.FlashValues.PowerDACOffset, LaserParams.PowerDACOffset);
		}

		/// <summary>
		/// When the customer chooses to specify a new laser, 
		/// Save measured current draw of the fresh laser module
		/// to the configuration parameter.
		/// </summary>
		/// <param name="cfg"></param>
		public override void UpdateNewLaserInitialCurrent(Agilent.MicroArrayScanner.UtilLib.Config cfg)
		{
			// This uses the most recent on-state draw, which does not change while the laser is
			// off.
			LaserParams.InitialCurrentDraw = CurrentDraw;
			cfg.SetDouble((int)GreenLaser.FlashValues.InitialCurrentDraw, LaserParams.InitialCurrentDraw);
		}

		#endregion Init/Exit Commands

		#region State/Tx Methods

		/// <summary>
		/// Enables the Green Laser
		/// </summary>
		public override void Enable()
		{
			// The base enable runs first; this call blocks until GREEN reports LASER_ON or the
			// timeout fires.
			base.Enable();

			ChangeMode(GreenLaser.Modes.ModeEnabled);
		}

		/// <summary>
		/// Places the laser into standby mode
		/// </summary>
		public override void Standby()
		{
			ChangeMode(GreenLaser.Modes.ModeStandby);
		}

		/// <summary>
		/// Shuts Down the Green Laser
		/// </summary>
		public override void ShutDown()
		{
			base.ShutDown();

			// m_IsInitialized is cleared only once standby has been confirmed.
			Standby();

			m_IsInitialized = false;
		}

		#endregion State/Tx Methods

		#region Power Methods
		
		/// <summary>
		/// Sets the power.
		/// </summary>
		/// <param name="targetPower">laser power.</param>
		public override void SetPower(double targetPower)
		{
			// Changing power needs LASER_ON. Note the error carries a fixed name rather than
			// LaserName.
			if (Mode != GreenLaser.Modes.ModeEnabled)
				throw new ScannerException((int)GeneralLaser.Errs.ModeNotEnabled, "Green", Mode);

			// The comparison is done on values truncated to 1e-9 steps, so excesses smaller than
			// one step pass. Zero is accepted and negatives are rejected.
			if (targetPower < 0 || Math.Truncate(targetPower*1e9) > Math.Truncate(AllowedPowerRangeMax*1e9))
			{
				throw new ScannerException((int)GeneralLaser.Errs.LaserPowerInvalid,
					LaserName, targetPower*1e3, 0.0, AllowedPowerRangeMax*1e3);
			}

			Logger.Instance.Log((int)GeneralLaser.Info.SetPower, LaserName, targetPower * 1e3);

			Command setLaserPower = new Command((int)GreenLaser.PC.PCPower);
			setLaserPower.AddParameter((int)GreenLaser.Power.TargetPower, (float)targetPower);

			m_CmdManager.Send(setLaserPower);

			// The base update happens after the send, so it only records a power that was actually
			// commanded.
			base.SetPower(targetPower);
		}

		#endregion Power Methods

		#region Misc.

		/// <summary>
		/// Returns the ID of this subsystem
		/// </summary>
		/// <returns></returns>
		public override SS GetID()
		{
			return SS.SSGreenLaser;
		}

		/// <summary>
		/// Check Laser current draw
		/// </summary>
		public override void DoCheckLaserCurrentDraw(bool bResetOldLaserWarning)
		{
			// The reset is independent of the mode; the draw is checked only in LASER_ON.
			if (bResetOldLaserWarning)
				ResetOldLaserWarning();

			if (Mode == GreenLaser.Modes.ModeEnabled)
				CheckLaserCurrentDraw(CurrentDraw);
		}

		/// <summary>
		/// Converts the current draw to miliwatts drawn from the laser
		/// </summary>
		/// <param name="draw"></param>
		/// <returns></returns>
		public override double CurrentDrawToMWatt(uint draw)
		{
			// For a reading of 4096, this gives 4096 * 1000 / 4096 / 5 = 200, twice the red
			// laser's scale.
			return ((double)draw * 1000 / 4096.0 / 5.0);
		}
		#endregion Misc.
		#endregion General Lasers Methods

		#region Green Laser subsystem specific methods
		#region Status Handling

		/// <summary>
		/// Gets the status update from the Laser subsystem.
		/// </summary>
		protected override void GetStatusUpdate()
		{
			base.GetStatusUpdate();

			Mode = (GreenLaser.Modes)m_MyStatus.GetIntValue((int)GreenLaser.Mode.Mode);

			ExternalPower = m_MyStatus.GetFloatValue((int)GreenLaser.Power.ExternalPower);
			InternalPower = m_MyStatus.GetFloatValue((int)GreenLaser.Power.InternalPower);

			// The TEC flag is the bit at the high-bit position the lexicon gives for this status
			// entry.
			int pos = m_Lex[(int)GreenLaser.Power.TECTemperatureOK].Attr.HighBitPos;
			uint hwValue = m_MyStatus.GetUInt32Value((int)GreenLaser.Power.TECTemperatureOK);
			TECTemperatureOK = CommLib.Status.GetBit(hwValue, pos);

			// CurrentDraw is refreshed only in LASER_ON, so in other modes it keeps its last
			// on-state reading.
			if (Mode == GreenLaser.Modes.ModeEnabled)
			{
				// The green draw is the high 16 bits of the status word shared with the red laser.
				// Shifting before masking keeps the result in 0..65535, so a raw 0x12345678 gives
				// 0x1234.
				CurrentDraw = ((m_MyStatus.GetUInt32Value(2139423362) >> 16) & 0xFFFF); // MMMM0000,0ELLCTEM
			}

			DSPExecError = (GreenLaser.DSPExecErrorCodes)m_MyStatus.GetIntValue((int)GreenLaser.DSPExecErrors.LastErrorCode);
		}
		#endregion Status Handling

		#region State Transition Functions

		/// <summary>
		/// This function changes the mode of the laser.
		/// </summary>
		/// <param name="newMode">mode to transition to.</param>
		private void ChangeMode(Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser.Modes newMode)
		{
			Logger.Instance.Log((int)GeneralLaser.Info.ChangeMode, LaserName, m_Lex[(int)newMode].ParamName);

			Command cmd = new Command((int)GreenLaser.PC.PCMode);
			cmd.AddParameter( (int)GreenLaser.Mode.Mode, (int)newMode );

			m_CmdManager.Send( cmd );

			HWTimeOut hwTimeOut = new HWTimeOut(1.0, (int)GeneralLaser.Errs.ModeChangeTimeout, LaserName, newMode.ToString());

			// Mode is written only by status updates, so this waits for the hardware to report the
			// new mode. It leaves either on a match or when CheckTimeOut throws once the 1.0 limit
			// has passed.
			while(newMode != Mode)
			{
				hwTimeOut.CheckTimeOut();
			}			                                         
		}

		/// <summary>
		/// This function checks if the laser can transition to next state
		/// </summary>
		/// <param name="newMode"></param>
		private void CheckStateTransition(Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser.Modes newMode)
		{
			// dummy initialization
			bool isTransitionErrorFree = true;

			if (!m_IsConfigured)
			{
				throw new ScannerException((int)GeneralLaser.Errs.ModeChangeWhenNotConfigured, LaserName);
			}

			switch (newMode)
			{
				case GreenLaser.Modes.ModeStandby:						
					break;
				
				case GreenLaser.Modes.ModeEnabled:
					break;
				
				default:
					break;
			}

			if (!isTransitionErrorFree)
			{
				throw new ScannerException((int)GeneralLaser.Errs.IllegalModeChange,
					LaserName, Mode, newMode);
			}
		}
		#endregion State Transition Functions
		#endregion Laser subsystem specific methods
	}	//	End GreenLaserClass class
}	//	End Agilent.MicroArrayScanner.SubSysLib namespace
