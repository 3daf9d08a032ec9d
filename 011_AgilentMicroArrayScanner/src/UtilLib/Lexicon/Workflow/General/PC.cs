/*
 * Four consecutive group codes for general workflow messages.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow.General //PC
{
    public enum PC
    { 
        PCErrors = 0x00080200,
        PCHostErrorCodes = 0x00080201,
        PCUICodes = 0x00080202,
        PCInfo = 0x00080203,
    };
}
