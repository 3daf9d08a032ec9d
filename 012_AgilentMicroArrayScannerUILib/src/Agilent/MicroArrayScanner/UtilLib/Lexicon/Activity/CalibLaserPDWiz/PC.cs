/*
 * Counts category codes up from PCBase, so PCInfo, PCWarning and PCError are 655873 to 655875.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.CalibLaserPDWiz
{
    public enum PC
    {
        PCBase = 655872,

        PCInfo,

        PCWarning,

        PCError
    }
}
