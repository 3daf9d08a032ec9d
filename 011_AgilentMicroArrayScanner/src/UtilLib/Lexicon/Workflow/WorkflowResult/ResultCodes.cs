/*
 * Workflow outcome codes nested in the partial class WorkflowResult, so callers write
 * WorkflowResult.ResultCodes. Success is 0x08010101, not zero, so a default or unassigned value of
 * 0 matches no named member.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow //ResultCodes
{
    public static partial class WorkflowResult
    {
    public enum ResultCodes
    {
        ResultCodesBase = 0x08010100,
        Success = ResultCodesBase + 0x01,
        WorkflowFailedToLockResources = ResultCodesBase + 0x02,
        WorkflowFailed = ResultCodesBase + 0x03,
        ActivityFailedToLockResources = ResultCodesBase + 0x04,
        ActivityFailed = ResultCodesBase + 0x05,
        UnexpectedError = ResultCodesBase + 0x06,
        ScanSlotCancelled = ResultCodesBase + 0x07,
        SubSystemError = ResultCodesBase + 0x08,
    };
    }
}
