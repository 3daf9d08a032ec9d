/*
 * Five per-fan alarm-limit codes. They share names with the warning and timeout enums, so EMODFan1
 * here is 0x0C140241.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.SafetyLimits
{
    public enum FanSpeedAlarmLimits
    {
        PathsBase = 0x0C140240, 

        EMODFan1 = PathsBase + 1, 
        EMODFan2 = PathsBase + 2,
        LaserFan = PathsBase + 3,
        DriverFan = PathsBase + 4,
        SystemFan = PathsBase + 5
    };
}
