/*
 * Single scan-slot workflow error code: ScanFailed, 0x08030101, with HostError = true.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.ScanSlotWf //Errs
{
    public enum Errs
    {
        ErrorsBase = 0x08030100,
        [Lexicon(HostError = true)]
        ScanFailed = ErrorsBase + 0x01,
    };
}
