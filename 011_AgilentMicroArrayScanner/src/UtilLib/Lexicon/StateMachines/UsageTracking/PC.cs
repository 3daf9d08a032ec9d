/*
 * Base and single group code for the usage-tracking parameters.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.UsageTracking //PC
{
    public enum PC
    { 
        PCBase = 0x000C1500,
        PCUsageParams = 0x000C1501,
    }
}
