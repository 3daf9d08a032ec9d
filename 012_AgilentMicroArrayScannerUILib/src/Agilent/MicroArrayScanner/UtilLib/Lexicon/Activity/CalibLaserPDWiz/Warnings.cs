/*
 * Holds only the warning base value, 256 above InfoBase and 256 below ErrorBase.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.CalibLaserPDWiz
{
    public enum Warnings
    {
        WarningBase = 167903744
    }
}
