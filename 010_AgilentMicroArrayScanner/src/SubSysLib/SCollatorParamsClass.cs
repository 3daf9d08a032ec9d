using Agilent.MicroArrayScanner.UtilLib;
using Lexicon = Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.SubSysLib
{
  /// <summary>
  /// Collation settings for scanned images, filled in stages by the collation command, the geometry
  /// command, string commands and Configure.
  /// </summary>
  public class SCollatorParamsClass
  {
    #region Instance Properties

    // Properties set by collation command handler
    public string RedChannelFileName { get; set; }
    public string GreenChannelFileName { get; set; }

    /// <summary>
    /// Output names for the collated image; the second is for the green channel.
    /// </summary>
    public string CollatedFileName { get; set; }
    public string CollatedFileNameGreen { get; set; }
    
    public string OutputFileName { get; set; }

    // Properties re set by initiate geometry command handler
    public Lexicon.Host.ScanConfig.TransformType Transform { get; set; }
    public int NumScanLines { get; set; }
    public int NumDataLines { get; set; }
    public int NumScanPasses { get; set; }
    public int  NumPixelsPerLine { get; set; }
    public double PixelSize { get; set; }

    // Proerties set by string commands or configuration values
    public int CollationCacheSize { get; set; }

    public string Make { get; set; }
    public string Model { get; set; }
    public string SerialNumber { get; set; }
    public Lexicon.Host.ScanConfig.DyeChannelType ChannelsToScan    { get; set; }

    public SizeClass Size { get; set; }
    public PointClass TopLeft { get; set; }
    public double ImagePixelSizeX { get; set; }
    public double ImagePixelSizeY { get; set; }
    public Lexicon.Host.ScanConfig.ScanResPassType ResType { get; set; }
    public Lexicon.Host.ScanConfig.BoolExtType CompressTiff { get; set; }
    public Lexicon.Host.ScanConfig.BoolExtType SplitImage { get; set; }

    // those are data reduction TIF tags
    public double PercentAutoFocusHold { get; set; }
    public int GreenLaserOffsetX { get; set; }
    public int GreenLaserOffsetY { get; set; }
    public uint GreenPMTCalibError { get; set; }
    public uint RedPMTCalibError { get; set; }
    public double CalibratedPowerRed { get; set; }
    public double CalibratedPowerGreen { get; set; }
    public bool IsHiSensitivityScan { get; set; }
    #endregion

    /// <summary>
    /// Configures the instance parameters from the given configuration
    /// </summary>
    /// <param name="cfg">the configuration</param>
    public void Configure(Config cfg)
    {
      Make                  = cfg.GetString(16842946);
      Model                 = cfg.GetString(16842947);
      SerialNumber          = cfg.GetString(16842945);
      CollationCacheSize    = cfg.GetInt(100794625);
      CalibratedPowerRed    = cfg.GetDouble(67306817);
      CalibratedPowerGreen  = cfg.GetDouble(67241281);
    }

    /// <summary>
    /// Returns a string representation of this object
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      // Builds the text from the object's public properties.
      return Utils.ParameterObjectToString(this);
    }
  }
}
