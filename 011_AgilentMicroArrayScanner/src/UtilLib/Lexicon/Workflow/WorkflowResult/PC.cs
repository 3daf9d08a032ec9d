/*
 * Group codes nested in WorkflowResult, so callers reach them as WorkflowResult.PC.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow //PC
{
    public static partial class WorkflowResult
    {
    public enum PC
    { 
        PCResults = 0x00080100,
        PCResultCodes = 0x00080101,
    };
    }
}
