using Agilent.MicroArrayScanner.UtilLib;
using ScanConfig = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;

namespace Agilent.MicroArrayScanner.SubSysLib
{
/// <summary>
/// Settings for one scan run, set field by field by the caller; nothing here checks ranges or ties
/// fields together.
/// </summary>
public class LDScanParamsClass
{
    public int NumDataLines { get; set; }
    public int NumPixelsY { get; set; }
    public int PixelBinning { get; set; }
    public int LineBinning { get; set; }
    public ScanConfig.ScanKeepLinesType KeepLines { get; set; }
    public int NumScanPasses { get; set; }
    public ScanConfig.eLaserCorrectionOptions CorrectGreenLaserPowerBy { get; set; }
    public ScanConfig.eLaserCorrectionOptions CorrectRedLaserPowerBy { get; set; }
    public ScanConfig.DyeChannelType ChannelsToScan { get; set; }
    public ScanConfig.TiffDynamicRangeType TiffDynamicRange { get; set; }

    /// <summary>
    /// This is the calibration resolution, which need not match ImagePixelSizeX or ImagePixelSizeY.
    /// </summary>
    public int ScanResolution { get; set; }    // calibration resolution
    public double CalibratedPowerRed { get; set; }          // calibrated laser power at 100% from LD table
    public double CalibratedPowerGreen { get; set; }        // calibrated laser power at 100% from LD table
    /// <summary>
    /// Holds a percentage, while CalibratedPowerRed holds the power at 100%; keep the units apart
    /// when combining them.
    /// </summary>
    public double CurTargetPowerRed { get; set; }           // current requested laser power %, either Calibrated or External depending on scan type
    public double CurTargetPowerGreen { get; set; }         // current requested laser power %, either Calibrated or External depending on scan type
    public double GreenFullScaleCounts { get; set; }    // PMT counts at 100% laser power
    public double RedFullScaleCounts { get; set; }      // PMT counts at 100% laser power
    public double GreenExternalPowerFullScale { get; set; }    // laser power in %, for External scan type
    public double RedExternalPowerFullScale { get; set; }      // laser power in %, for External scan type
    public double GreenExternalPowerOffset { get; set; }    // laser power in %, for External scan type
    public double RedExternalPowerOffset { get; set; }      // laser power in %, for External scan type
    public string OutputFile { get; set; }              // output file name, if doing autoexport
    /// <summary>
    /// Only the green channel has an alignment offset, so red data is taken as the reference
    /// position.
    /// </summary>
    public int GreenLaserOffsetX { get; set; }          // used with tracked extract to adjust for physical alignment between data and locator
    public int GreenLaserOffsetY { get; set; }          // used with tracked extract 

    public string IntermediateFilePath { get; set; }
    public string Barcode { get; set; }
    public string XDRScanID { get; set; }
    public double GlassThickness { get; set; }
    public double GreenPMTVoltage { get; set; }
    public double RedPMTVoltage { get; set; }
    public double GreenPMTSensitivity { get; set; }
    public double RedPMTSensitivity { get; set; }
    public string Operator { get; set; }
    public string Description { get; set; }

    /// <summary>
    /// Reference-type properties start out null until assigned.
    /// </summary>
    public SizeClass Size { get; set; }
    public PointClass TopLeft { get; set; }

    public double ImagePixelSizeX { get; set; }
    public double ImagePixelSizeY { get; set; }   
    
    public ScanType CurScanType { get; set; }              // full scan, one ROI, Locator, ...

    /// <summary>
    /// Text comes from Utils.ParameterObjectToString, so new properties show up in the output
    /// without editing this method.
    /// </summary>
    public override string ToString()
    {
        return Utils.ParameterObjectToString(this);
    }
}
}
