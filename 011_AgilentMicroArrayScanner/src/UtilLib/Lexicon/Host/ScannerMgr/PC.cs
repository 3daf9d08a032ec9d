/*
 * Gives the info, warning and error message groups consecutive codes.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScannerMgr // PC
{
    public enum PC
    { 
        PCInfo = 0x000C0300,
        PCWarning = 0x000C0301,
        PCError = 0x000C0302,
    }
}
