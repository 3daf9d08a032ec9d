/*
 * Counts category codes up from PCErrors, so PCInfo, PCWarning and PCError are 721153 to 721155.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.ScriptedTesting.General
{
    public enum PC
    {
        PCErrors = 721152,
        PCInfo,
        PCWarning,
        PCError
    }
}
