/*
 * Gives the red and green laser simulator parameters numeric codes. Each PC value equals its
 * Params base shifted right by eight bits. The two Params enums list the same sixteen names under
 * bases that differ only in the third byte.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon.LaserSim.RedLaser;
using System.Xml.Serialization;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.LaserSim.RedLaser
{
    public enum PC
    {
        PCParams = 0x110200
    };

    public enum Params
    {
        /// <summary>
        /// Members count up by one from here, so TargetPowerFullScale is 0x11020041 and
        /// SlowTimeConstant is 0x11020050; inserting a name renumbers every later member.
        /// </summary>
        ParamsBase = 0x11020040,
        TargetPowerFullScale,
        TargetPowerOffset,
        ActualPowerFullScale,
        ActualPowerOffset,
        LDPowerFullScale,
        LDPowerOffset,
        TransmissionFactor,
        CalibratedPower,
        ActualPDNoise,
        LDPDNoise,
        LDNoise,
        FastNoise,
        SlowNoise,
        PowerTimeConstant,
        FastTimeConstant,
        SlowTimeConstant
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.LaserSim.GreenLaser
{
    public enum PC
    {
        PCParams = 0x110100
    };

    public enum Params
    {
        /// <summary>
        /// Green codes run from 0x11010041 to 0x11010050, so they stay apart from the red range.
        /// </summary>
        ParamsBase = 0x11010040,
        TargetPowerFullScale,
        TargetPowerOffset,
        ActualPowerFullScale,
        ActualPowerOffset,
        LDPowerFullScale,
        LDPowerOffset,
        TransmissionFactor,
        CalibratedPower,
        ActualPDNoise,
        LDPDNoise,
        LDNoise,
        FastNoise,
        SlowNoise,
        PowerTimeConstant,
        FastTimeConstant,
        SlowTimeConstant
    }
}
