/*
 * Group codes for the five safety-limit enums, in the same order as their bases: fan warning,
 * alarm, timeout, then temperature warning and alarm.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.SafetyLimits //PC
{
    public enum PC
    {
        PCBase = 0x000C1400,
        PCFanSpeedWarningLimits = 0x000C1401,
        PCFanSpeedAlarmLimits = 0x000C1402,
        PCFanSpeedTimeoutLimits = 0x000C1403,
        PCTemperatureWarningLimits = 0x000C1404,
        PCTemperatureAlarmLimits = 0x000C1405,
    };
}
