/*
 * Group codes for state errors and info. They also include fan-speed and temperature limit groups
 * whose values differ from the same-named entries in the safety-limits PC enum.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.StateInfo //PC
{
    public enum PC
    { 
        PCErrors = 0x00100100,
        PCErrs = 0x00100101,
        PCInfo = 0x00100102,
        PCFanSpeedWarningLimits = 0x00100103,
        PCFanSpeedAlarmLimits = 0x00100104,
        PCFanSpeedTimeoutLimits = 0x00100105,
        PCTemperatureWarningLimits = 0x00100106,
        PCTemperatureAlarmLimits = 0x00100107,
    };
}
