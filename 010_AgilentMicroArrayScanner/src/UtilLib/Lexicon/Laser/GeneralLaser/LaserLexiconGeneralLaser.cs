/*
 * Defines the general laser subsystem's package ids and its error, warning, info and flash value
 * codes. Each code enum counts up by one from its base, and the bases sit in one block. Info
 * starts at 67174400, warnings 256 higher, errors 512 higher and flash values 832 higher. Adding
 * more than 255 members to Info or Warnings would carry them into the next range.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GeneralLaser
{
    //*******************************************************
    // laser subsystem host debug packages
    public enum PC : int
    {
        PCInfo = 262400,
        PCHostWarningCodes = 262401,
        PCHostErrorCodes = 262402,
        PCFlashValues = 262403
    }
    // subsystem host error codes
    public enum Errs : int
    {
        /// <summary>
        /// PowerNotWithinTolerance is 67174913, and ExtPowerVariationErrForUser, the twelfth
        /// member, is 67174924.
        /// </summary>
        HostErrorCodesBase = 67174912,
        [LexiconAttribute(HostError = true)]
        PowerNotWithinTolerance,
        [LexiconAttribute(HostError = true)]
        VarianceNotWithinTolerance,
        [LexiconAttribute(HostError = true)]
        IllegalModeChange,
        [LexiconAttribute(HostError = true)]
        ModeChangeWhenNotConfigured,
        [LexiconAttribute(HostError = true)]
        EnableWhenTECNotReady,
        [LexiconAttribute(HostError = true)]
        ModeNotEnabled,
        [LexiconAttribute(HostError = true)]
        ModeChangeTimeout,
        [LexiconAttribute(HostError = true)]
        TECFailure,
        [LexiconAttribute(HostError = true)]
        LaserPowerInvalid,
        [LexiconAttribute(HostError = true)]
        ExtPowerToleranceError,
        [LexiconAttribute(HostError = true)]
        ExtPowerVariationToleranceError,
        [LexiconAttribute(HostError = true)]
        ExtPowerVariationErrForUser
    }
    // subsystem host warning codes
    public enum Warnings : int
    {
        HostWarningCodesBase = 67174656,
        [LexiconAttribute(Warning = true)]
        LaserEndOfLife,
        /// <summary>
        /// Value 67174658. The trailing comma after it is legal C# and adds no member. It is
        /// distinct from FlashValues.ExternalPowerToleranceWarning, which is 67175233.
        /// </summary>
        [LexiconAttribute(Warning = true)]
        ExtPowerToleranceWarning,
    }
    // subsystem host info codes
    public enum Info : int
    {
        /// <summary>
        /// BeginLaserWarmUp is 67174401 and CurrentLaserPowerInfo is 67174409.
        /// </summary>
        InfoBase = 67174400,
        [LexiconAttribute(Info = true)]
        BeginLaserWarmUp,
        [LexiconAttribute(Info = true)]
        BeginStandbyMode,
        [LexiconAttribute(Info = true)]
        ChangeMode,
        [LexiconAttribute(Info = true)]
        SetPower,
        [LexiconAttribute(Info = true)]
        BeginActiveMode,
        [LexiconAttribute(Info = true)]
        EndActiveMode,
        [LexiconAttribute(Info = true)]
        RedLaserCOV,
        [LexiconAttribute(Info = true)]
        GreenLaserCOV,
        [LexiconAttribute(Info = true)]
        CurrentLaserPowerInfo
    }

    // subsystem host data flash values
    public enum FlashValues : int
    {
               /// <summary>
               /// ExternalPowerToleranceWarning, ExternalPowerToleranceLimit and
               /// ExternalPowerRelVariationLimit take 67175233, 67175234 and 67175235 in order.
               /// </summary>
               FlashBase = 67175232,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Custom, Preserve = true)]
        ExternalPowerToleranceWarning,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Custom, Preserve = true)]
        ExternalPowerToleranceLimit,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Custom, Preserve = true)]
        ExternalPowerRelVariationLimit,
        /// <summary>
        /// Value 67175236; unlike the three entries above it, it is not marked Preserve.
        /// </summary>
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Custom)]
        DumpExtPowerMonitoringData
    }

}
