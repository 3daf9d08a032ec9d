/*
 * Numbers the check-out parameter groups consecutively from PCFlash, one code per group, such as
 * uniformity and linearity-jitter.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.CheckOutParams // PC
{
    public enum PC
    { 
        PCFlash = 0x000C1300,
        PCCOGeneralParams = 0x000C1301,
        PCCODepthScanParams = 0x000C1302,
        PCCODatumParams = 0x000C1303,
        PCCOUniformityParams = 0x000C1304,
        PCCOLinearityJitterParams = 0x000C1305,
        PCCODetLimParams = 0x000C1306,
    }
}
