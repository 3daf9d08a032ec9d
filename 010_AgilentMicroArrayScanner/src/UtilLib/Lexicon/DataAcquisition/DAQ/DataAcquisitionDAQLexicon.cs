/*
 * Holds the data acquisition subsystem's host error codes, its info codes and a small SafetyEnable
 * enum. The error and info enums give each member its predecessor's value plus one, starting from
 * their base values, while SafetyEnable uses the explicit values 0 and 1.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ
{
    public enum Errs : int
	{
        /// <summary>
        /// Errors run from 83952641 for VoltageStableTimedOut to 83952650 for PixelsPerLineNotSet.
        /// This base is 256 above the Info base, so in this file the info codes sit below the
        /// errors.
        /// </summary>
        HostErrorCodesBase = 83952640,
        [LexiconAttribute(HostError = true)]
        VoltageStableTimedOut,
        [LexiconAttribute(HostError = true)]
        CalibrationDataTimedOut,
        [LexiconAttribute(HostError = true)]
        ModeChangeWhenNotConfigured,
        [LexiconAttribute(HostError = true)]
        IllegalModeChange,
        [LexiconAttribute(HostError = true)]
        IllegalADCModeChange,
        [LexiconAttribute(HostError = true)]
        PRBSDataTimedOut,
        [LexiconAttribute(HostError = true)]
        RequestedVoltageOutsideLimits,
        [LexiconAttribute(HostError = true)]
        PMTMultiplierFactorOutsideLimits,
        [LexiconAttribute(HostError = true)]
        PMTSwitchNotOn,
        [LexiconAttribute(HostError = true)]
        PixelsPerLineNotSet
    }

    /// <summary>
    /// Values of Flash.PMTSafety (PMT live safety monitoring); below 0x10000, so not lexicon codes.
    /// </summary>
    public enum SafetyEnable
    {
        Disable = 0,
        Enable = 1
    }
    // data acquisition subsystem info codes
    public enum Info : int
	{
        /// <summary>
        /// This base member is itself tagged Info, unlike the other base members in these files.
        /// SetPMTVoltage is 83952385 and PRBSStatus is 83952396.
        /// </summary>
        [LexiconAttribute(Info = true)]
        InfoBase = 83952384,
        [LexiconAttribute(Info = true)]
        SetPMTVoltage,
        [LexiconAttribute(Info = true)]
        SetCalibrationBufferParams,
        [LexiconAttribute(Info = true)]
        SetSafetyParams,
        [LexiconAttribute(Info = true)]
        SetSafety,
        [LexiconAttribute(Info = true)]
        SetScanModeParams,
        [LexiconAttribute(Info = true)]
        SetReferenceLightState,
        [LexiconAttribute(Info = true)]
        SetReferenceLightIntensity,
        [LexiconAttribute(Info = true)]
        SetInputSwitch,
        [LexiconAttribute(Info = true)]
        ChangeMode,
        [LexiconAttribute(Info = true)]
        SetADCMode,
        [LexiconAttribute(Info = true)]
        EnablePMT,
        [LexiconAttribute(Info = true)]
		PRBSStatus
    }
}
