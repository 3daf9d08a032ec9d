/*
 * Scan-slot message codes counted from ErrorsBase at 0x08030200. Only ScanCanceled carries Info =
 * true; the other three have no attribute.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.ScanSlotWf //Info
{
    public enum Info
    {
        ErrorsBase = 0x08030200,
        IntentionalBlank = ErrorsBase + 0x01,
        BeginLoadSlide = ErrorsBase + 0x02,
        FinishedScan = ErrorsBase + 0x03,
        [Lexicon(Info = true)]
        ScanCanceled = ErrorsBase + 0x04,
    }
}
