/*
 * Numbers the microarray simulator parameters in two groups, MicroArray and MAImage, each with a
 * PC code and a Params base whose following members count up by one.
 */
using System.Xml.Serialization;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.MicroArraySim.MicroArray
{
    public enum PC
    {
        PCParams = 0x130100,
    }

    public enum Params
    {
        /// <summary>
        /// NumFeaturesX is 0x13010041 and FillFeatures is 0x1301004B.
        /// </summary>
        ParamsBase = 0x13010040,
        NumFeaturesX,
        NumFeaturesY,
        FeaturePosX,
        FeaturePosY,
        FeatureSpacingX,
        FeatureSpacingY,
        FeatureSize,
        Intensity,
        ImageType,
        CreateFeatures,
        FillFeatures,
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.MicroArraySim.MAImage
{
    public enum PC
    {
        PCParams = 0x130200,
    }

    public enum Params
    {
        /// <summary>
        /// PixelSpacingX is 0x13020041, and the codes run through GreenLaserOffsetY at 0x13020045.
        /// </summary>
        ParamsBase = 0x13020040,
        PixelSpacingX,
        PixelSpacingY,
        NumPixelsY,
        GreenLaserOffsetX,
        GreenLaserOffsetY,
    }
}
