/*
 * Scanner-manager warning codes counted from WarningBase, giving two entries: 0x0C030101 and
 * 0x0C030102.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScannerMgr // Warnings
{
    public enum Warnings
    {
        WarningBase = 0x0C030100,
        ReceivedOSPowerModeSuspendEvent = WarningBase + 0x01,
        AccessWorkflowMgrFailed = WarningBase + 0x02,
    }
}
