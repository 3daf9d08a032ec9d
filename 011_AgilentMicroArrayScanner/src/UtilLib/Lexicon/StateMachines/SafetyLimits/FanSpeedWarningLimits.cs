/*
 * Five per-fan warning-limit codes, the lowest fan block, so EMODFan1 here is 0x0C140141.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.SafetyLimits
{
    public enum FanSpeedWarningLimits
    {
        PathsBase = 0x0C140140, 

        EMODFan1 = PathsBase + 1, 
        EMODFan2 = PathsBase + 2, 
        LaserFan = PathsBase + 3, 
        DriverFan = PathsBase + 4, 
        SystemFan = PathsBase + 5
    };
}
