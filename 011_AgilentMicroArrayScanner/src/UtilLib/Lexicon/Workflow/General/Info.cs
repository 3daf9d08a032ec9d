/*
 * Workflow begin, end and activity-failed codes, all tagged Info = true, counted from a base 0x200
 * above the error block.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.General //Info
{
    public enum Info
    {
        InfoBase = 0x08020300,
        [Lexicon(Info = true)]
        BeginWf = InfoBase + 0x01,
        [Lexicon(Info = true)]
        EndWf = InfoBase + 0x02,
        [Lexicon(Info = true)]
        ActivityFailed = InfoBase + 0x03,
    };
}
