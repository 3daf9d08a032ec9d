/*
 * Single general workflow error code: UnexpectedException, 0x08020101, marked HostError = true.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.General //Errs
{
    public enum Errs
    {
        ErrorCodesBase = 0x08020100,
        [Lexicon(HostError = true)]
        UnexpectedException = ErrorCodesBase + 0x01,
    };
}
