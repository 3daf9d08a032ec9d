/*
 * Counts category codes up from PCErrors, so PCInfo, PCWarning and PCError are 655617 to 655619.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.CalibWizard.General
{
    public enum PC
    {
        PCErrors = 655616,
        PCInfo,
        PCWarning,
        PCError
    }
}
