/*
 * Five per-fan timeout-limit codes, 0x100 above the alarm set, so EMODFan1 here is 0x0C140341.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.SafetyLimits
{
    public enum FanSpeedTimeoutLimits
    {
        PathsBase = 0x0C140340,

        EMODFan1 = PathsBase + 1,
        EMODFan2 = PathsBase + 2,
        LaserFan = PathsBase + 3,
        DriverFan = PathsBase + 4,
        SystemFan = PathsBase + 5
    };
}
