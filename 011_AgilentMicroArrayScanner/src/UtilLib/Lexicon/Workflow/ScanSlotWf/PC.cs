/*
 * Consecutive group codes for scan-slot workflow errors and info.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.ScanSlotWf //PC
{
    public enum PC
    { 
        PCErrors = 0x00080300,
        PCErrs = 0x00080301,
        PCInfo = 0x00080302,
    };
}
