/*
 * Numbers info messages upward from InfoBase, as 167903489 to 167903491. The base sits 256 below
 * WarningBase.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.CalibLaserPDWiz
{
    public enum Info
    {
        InfoBase = 167903488,

        CurLaserPowerScalingFactors,
        NewLaserPowerScalingFactors,
        LaserPowerScalingCalcParams
    }
}
