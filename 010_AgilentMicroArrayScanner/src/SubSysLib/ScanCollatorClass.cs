/*
 * Turns the per-channel image files of a scan into the collated output image, and measures
 * cross-sections and bar patterns in existing images. A normal run calls Configure, then
 * SetScanParams, then PerformCollation. SetScanParams copies the scan protocol into
 * SCollatorParams and picks the transform and laser offsets. PerformCollation opens the channel
 * inputs, stamps their headers, drives one or two TransformImage writers, and then deletes the
 * inputs through PerformFinalization. The disk flags let SetScanParams save SCollatorParams to a
 * .col file and let a later run reload it after SetDspFileName. On the analysis side,
 * GetCrossSectionData feeds FindCrossSection, GetCrossSectionDataForChannel and FindBars, which
 * oversamples, thresholds and finds bar edges.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Drawing;

//For NDI Collation
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;
using Lexicon = Agilent.MicroArrayScanner.UtilLib.Lexicon;

#endregion

namespace Agilent.MicroArrayScanner.SubSysLib
{
  /// <summary>
  /// Scan collator subsystem.  Collates the channel image files of a scan
  /// into the output image and provides cross-section analysis of images.
  /// </summary>
  public class ScanCollatorClass : SubSystem
  {
        /// <summary>
        /// Oversampling factor shared by ApplyThreshold, CalculateSpacing and FindBars: each gap
        /// between two measured samples becomes 16 points, and FindBars divides its results by half
        /// of it.
        /// </summary>
        private static int NoOfIntervalValues = 16; //Keep this value >= 16... do not change

    public double m_MaxAFHoldPercent = 5.0;

    /// <summary>
    /// When true, SetScanParams serializes SCollatorParams to Globals.DspDataFileName plus ".col".
    /// Configure never leaves this flag and m_ReadDataFromDisk both true.
    /// </summary>
    public bool m_StoreDataToDisk
    {
      get; set;
    }

    /// <summary>
    /// When true, PerformCollation reloads SCollatorParams from DspDataFileName plus ".col", leaves
    /// the scan-region origin at zero, and PerformFinalization keeps the input files.
    /// SetDspFileName clears this flag when it gets no usable file.
    /// </summary>
    public bool m_ReadDataFromDisk
    {
      get; set;
    }

    /// <summary>
    /// Document held open between OpenImageFileForCrossSectionData and
    /// CloseImageFileForCrossSectionData. GetEntireCrossSectionData reads only this document and
    /// returns without output while it is null.
    /// </summary>
    public ScanDocument ImageDocForCrossSectionData
    {
        get; set;
    }


    /// <summary>
    /// Shared state of a collation. Configure and SetScanParams fill it, or PerformCollation
    /// deserializes it. PerformCollation, PerformNDICollation and GetScanStatusInfo then read it.
    /// </summary>
    public SCollatorParamsClass SCollatorParams
    {
      get;
      set;
    }

    /// <summary>
    /// Intermediate output path from PerformNDICollation. The file itself is deleted after it is
    /// copied, but the name stays here.
    /// </summary>
    public string TempFileName
    {
        get;
        set;
    }

        /// <summary>
        /// Path with its extension removed, set by SetDspFileName. PerformCollation appends ".col"
        /// to it when reloading parameters.
        /// </summary>
        private string DspDataFileName;

    /// <summary>
    /// By default this constructor sets up the parameters that normally don't need
    /// to change.
    /// </summary>
    public ScanCollatorClass()
        : base()
    {
      // Created here so SCollatorParams exists before Configure or SetScanParams write into it.
      SCollatorParams = new SCollatorParamsClass();
      ImageDocForCrossSectionData = null;
    }

    /// <summary>
    /// Display relevant parameters and states.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      // Each collator parameter line gets the CollatorParams prefix, and each internal flag is
      // written as InternalParams,name,value. The trailing newline is trimmed.
      StringBuilder sb = new StringBuilder();

      sb.AppendLine(Utils.Prepend("CollatorParams", SCollatorParams.ToString()));
      sb.AppendLine("InternalParams,ReadDataFromDisk," + m_ReadDataFromDisk.ToString());
      sb.AppendLine("InternalParams,StoreDataToDisk," + m_StoreDataToDisk.ToString());

      return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Return the ID for Scan Collator.
    /// </summary>
    /// <returns></returns>
    public override Lexicon.SS GetID()
    {
      return Lexicon.SS.SSScanCollator;
    }

    /// <summary>
    /// Scan Collator is configured here.
    /// </summary>
    /// <param name="cfg"></param>
    public override void Configure(Config cfg)
    {
      // The parameter object configures itself first; the disk flags and the hold limit are then
      // read by their lexicon IDs.
      this.SCollatorParams.Configure(cfg);
      this.m_StoreDataToDisk = cfg.GetBool((int)Lexicon.DataCollection.LineDataProcessor.Params.StoreDataToDisk);
      this.m_ReadDataFromDisk = cfg.GetBool((int)Lexicon.DataCollection.LineDataProcessor.Params.ReadDataFromDisk);
      this.m_MaxAFHoldPercent = cfg.GetDouble((int)Lexicon.DataCollection.ScanCollator.ScanCollationConfig.MaxAFHoldPercent);
      // Asking to read and store at once is treated as contradictory: both flags are cleared, so
      // the run neither reads nor writes a .col file.
      if (m_ReadDataFromDisk == true && m_StoreDataToDisk == true)
      {
        m_ReadDataFromDisk = false;
        m_StoreDataToDisk = false;
      }

      m_IsConfigured = true;
    }

    /// <summary>
    /// Sets up the Scan Collator's instance to read scan parameters from.
    /// </summary>
    /// <param name="slot"></param>
    public override void SetScanParams(SlotClass slot)
    {
        // The slot decides which scan is collated, and every value below comes from that scan and
        // its protocol.
        SetScanParams(slot.GetCurrentScanForCollating());
    }

    public void SetScanParams(ScanClass scan)
    {
      // Geometry, channel and output options come straight from the protocol. PixelSize takes the
      // Y pixel size, while ImagePixelSizeX and ImagePixelSizeY keep both axes for the image.
      this.SCollatorParams.NumScanPasses = scan.ScanProtocol.NumScanPasses;
      this.SCollatorParams.NumPixelsPerLine = scan.ScanProtocol.NumPixelsY;
      this.SCollatorParams.NumScanLines = scan.ScanProtocol.NumScanLines;
      this.SCollatorParams.NumDataLines = scan.ScanProtocol.NumDataLines;
      this.SCollatorParams.PixelSize = scan.ScanProtocol.PixelSizeY;
      this.SCollatorParams.ChannelsToScan = scan.ScanProtocol.DyeChannel;
      this.SCollatorParams.ImagePixelSizeX = scan.ScanProtocol.PixelSizeX;
      this.SCollatorParams.ImagePixelSizeY = scan.ScanProtocol.PixelSizeY;
      this.SCollatorParams.TopLeft = scan.ScanProtocol.ScanRegion.TopLeft;
      this.SCollatorParams.Size = scan.ScanProtocol.ScanRegion.Size;
      this.SCollatorParams.ResType = scan.ScanProtocol.ScanResPassInfo;
      this.SCollatorParams.CompressTiff= scan.ScanProtocol.CompressTiff;
      this.SCollatorParams.SplitImage = scan.ScanProtocol.SplitImage;
      this.SCollatorParams.IsHiSensitivityScan =  scan.ScanProtocol.IsHiSensitivityScan;

      //By subtracting from 1 multiplying * 100 we can get the current Autofocus value.
      SCollatorParams.PercentAutoFocusHold = (1 - scan.PercentAutoFocusHold) * 100;

      // Only split images call UnLockOutputFileNameSecond on the scan. In that case
      // PerformCollation writes a second file, CollatedFileNameGreen.
      if (SCollatorParams.SplitImage == Lexicon.Host.ScanConfig.BoolExtType.True)
      {
        scan.UnLockOutputFileNameSecond();
      }

      // Transform table. With TFInvert in the protocol, direction 1 keeps TFInvert and any other
      // direction gives TFFlipY. Otherwise direction 1 gives TFNone and any other direction gives
      // TFFlipX.
      if (scan.ScanProtocol.ImageTransform == Lexicon.Host.ScanConfig.TransformType.TFInvert)
      {
        if (scan.ScanProtocol.IncrementDirection == 1) //Left
        {
          this.SCollatorParams.Transform = Lexicon.Host.ScanConfig.TransformType.TFInvert;
        }
        else //Right
        {
          this.SCollatorParams.Transform = Lexicon.Host.ScanConfig.TransformType.TFFlipY;
        }
      }
      else 
      {
        if (scan.ScanProtocol.IncrementDirection == 1)//Left
        {
          this.SCollatorParams.Transform = Lexicon.Host.ScanConfig.TransformType.TFNone;
        }
        else //Right
        {
          this.SCollatorParams.Transform = Lexicon.Host.ScanConfig.TransformType.TFFlipX;
        }
      }   
    
      //Adjust the column (X) Offset
      if (scan.ScanProtocol.IncrementDirection == -1) //See ScannerModules_DYN-3228.pdf section 1.4 
      {
        // The offset is converted from distance to whole pixels, and its sign depends on
        // direction. For example, an offset of 10 with PixelSizeX 3 rounds to 3 when the direction
        // is -1 and to -3 for any other direction.
        this.SCollatorParams.GreenLaserOffsetX = (int)Math.Round(ScanProtocolClass.GreenLaserOffsetX / scan.ScanProtocol.PixelSizeX);
      }
      else
      {
        this.SCollatorParams.GreenLaserOffsetX= (int)Math.Round(-ScanProtocolClass.GreenLaserOffsetX / scan.ScanProtocol.PixelSizeX);
      }
      //Adjust the row (Y) Offset
      this.SCollatorParams.GreenLaserOffsetY = (int)Math.Round(ScanProtocolClass.GreenLaserOffsetY / scan.ScanProtocol.PixelSizeY);

      //check whether m_StoreDataToDisk 
      if (m_StoreDataToDisk == true)
      {
          // The file name comes from Globals.DspDataFileName, not from the DspDataFileName field
          // that SetDspFileName sets for reading.
          ManageScanParams sobj = new ManageScanParams();
          sobj.SerializeObject(SCollatorParams, Globals.DspDataFileName + ".col");
       }
    }

    /// <summary>
    /// Initialize the Scan Collator.
    /// </summary>
    public override void Init()
    {
      // The base class initializes first; only then is the collator marked initialized.
      base.Init();

      m_IsInitialized = true;

    }
    
    /// <summary>
    /// Invokes the DLLs methods which do the collation and also the
    /// transforms.
    /// </summary>      
    public void PerformCollation()
    {
      // Everything, including PerformFinalization, is inside this try, so any failure reaches the
      // caller as a ScannerException with the UnknownError code.
      try
      {
          //check whether m_ReadDataFromDisk 
          if (m_ReadDataFromDisk == true)
          {
              //read scan params data
              ManageScanParams sobj = new ManageScanParams();
              // The reloaded values replace whatever SetScanParams stored, including channel file
              // names and transform.
              sobj.DeSerializeObject(SCollatorParams, DspDataFileName + ".col");
          }

        // Only channels named by ChannelsToScan are opened. The other stays null, and the branches
        // below never touch it.
        ScanDocument pRedImage = null;
        ScanDocument pGreenImage = null;

        if (SCollatorParams.ChannelsToScan == Lexicon.Host.ScanConfig.DyeChannelType.Red || SCollatorParams.ChannelsToScan == Lexicon.Host.ScanConfig.DyeChannelType.RedGreen)
        {
          // Each opened input gets both lasers' calibrated powers and both PMT calibration error
          // states, so whichever header seeds the output carries the full set.
          pRedImage = new Agilent.MicroArrayScanner.DataProcLib.ScanDocument(SCollatorParams.RedChannelFileName);
          Logger.Instance.Log((int)Lexicon.DataCollection.ScanCollator.Info.RedChannelFileOpened, SCollatorParams.RedChannelFileName);
          //Copy Calibrated values from Input image to Output Image for (Red)
          pRedImage.ImageHeader.CalibratedLaserValues[0] = SCollatorParams.CalibratedPowerRed;
          pRedImage.ImageHeader.CalibratedLaserValues[1] = SCollatorParams.CalibratedPowerGreen;
          pRedImage.ImageHeader.CalibrationErrorStatus[0] = SCollatorParams.RedPMTCalibError;
          pRedImage.ImageHeader.CalibrationErrorStatus[1] = SCollatorParams.GreenPMTCalibError;
        }

        if (SCollatorParams.ChannelsToScan == Lexicon.Host.ScanConfig.DyeChannelType.Green || SCollatorParams.ChannelsToScan == Lexicon.Host.ScanConfig.DyeChannelType.RedGreen)
        {
          pGreenImage = new Agilent.MicroArrayScanner.DataProcLib.ScanDocument(SCollatorParams.GreenChannelFileName);
          Logger.Instance.Log((int)Lexicon.DataCollection.ScanCollator.Info.GreenChannelFileOpened, SCollatorParams.GreenChannelFileName);
          //Copy Calibrated values from Input image to Output Image for (Green)
          pGreenImage.ImageHeader.CalibratedLaserValues[0] = SCollatorParams.CalibratedPowerRed;
          pGreenImage.ImageHeader.CalibratedLaserValues[1] = SCollatorParams.CalibratedPowerGreen;
          pGreenImage.ImageHeader.CalibrationErrorStatus[0] = SCollatorParams.RedPMTCalibError;
          pGreenImage.ImageHeader.CalibrationErrorStatus[1] = SCollatorParams.GreenPMTCalibError;
        }


        // One TransformImage per output file. xform writes CollatedFileName; xformGreen exists
        // only for split images and writes CollatedFileNameGreen.
        TransformImage xform = new TransformImage(SCollatorParams.Transform, SCollatorParams.CollationCacheSize);
        TransformImage xformGreen = null;

        if (SCollatorParams.SplitImage == Lexicon.Host.ScanConfig.BoolExtType.True)
        {
          xformGreen = new TransformImage(SCollatorParams.Transform, SCollatorParams.CollationCacheSize);

        }
        Logger.Instance.Log((int)Lexicon.DataCollection.ScanCollator.Info.TransformAppliedToScan, SCollatorParams.Transform);
        // Both stay zero when parameters were reloaded from disk, so replayed scans start their
        // region at the origin.
        uint topLeftY = 0, topLeftX = 0;           
          
        // Use the Scan Region from the protocol rather than that passed in the stim file
        if (!m_ReadDataFromDisk)
        {
        // The origin is converted to pixels and rounded to an even count, with midpoint rounding
        // to even. For example, 1255 with pixel size 5 gives 251, halved to 125.5, rounded to 126,
        // then doubled to 252.
        topLeftY = (uint)(Math.Round(SCollatorParams.TopLeft.Y / SCollatorParams.ImagePixelSizeY / 2) * 2);
        topLeftX = (uint)(Math.Round(SCollatorParams.TopLeft.X / SCollatorParams.ImagePixelSizeX / 2) * 2);
        }
        
        // Lines per pass, trimmed by the column offset; the row offset trims pixels per line. For
        // example, 2000 data lines in 2 passes with an offset of -3 leave 997 lines.
        double fScanLines = SCollatorParams.NumDataLines / SCollatorParams.NumScanPasses - Math.Abs(SCollatorParams.GreenLaserOffsetX);
        double fPixelsPerLine = SCollatorParams.NumPixelsPerLine - Math.Abs(SCollatorParams.GreenLaserOffsetY);


        // Adjust the number of scan lines based on res
        if (SCollatorParams.ResType == Lexicon.Host.ScanConfig.ScanResPassType.Res10um)
        {
          // At this resolution both counts are halved, so 997 becomes 498.5. The uint cast in each
          // ScanRegion below then truncates it to 498.
          fScanLines = fScanLines / 2.00;
          fPixelsPerLine = fPixelsPerLine / 2.00;
        }

        if (SCollatorParams.ChannelsToScan == Lexicon.Host.ScanConfig.DyeChannelType.Red)
        {
 
          // Each branch stamps the instrument identity, host and status into the input header. Its
          // ScanRegion scales the even origin and the trimmed size by the header's own resolution
          // before the header seeds the output.
          pRedImage.ImageHeader.Make = SCollatorParams.Make;
          pRedImage.ImageHeader.Model = SCollatorParams.Model;
          pRedImage.ImageHeader.SerialNumber = SCollatorParams.SerialNumber;
          pRedImage.ImageHeader.HostComputer = System.Environment.MachineName;
          pRedImage.ImageHeader.NumberOfPassesPerScanLine = (uint)SCollatorParams.NumScanPasses;

          pRedImage.ImageHeader.Status = GetScanStatusInfo();


          // Adjust the Channels to be scanned based on intial datum offset
          pRedImage.ImageHeader.ScanRegion = new tRegion(topLeftX * pRedImage.ImageHeader.ResolutionX, topLeftY * pRedImage.ImageHeader.ResolutionY, (uint)fPixelsPerLine * pRedImage.ImageHeader.ResolutionX, (uint)fScanLines  * pRedImage.ImageHeader.ResolutionY);
          pRedImage.ImageHeader.PercentAutoFocusHold = SCollatorParams.PercentAutoFocusHold;

          //C Resource system keeps TIFF compression as false by default 
          if (SCollatorParams.CompressTiff == Lexicon.Host.ScanConfig.BoolExtType.True)
          {
              // Compression is only ever switched on here; when the protocol says otherwise the
              // header keeps its existing setting.
              pRedImage.ImageHeader.CompressTiff = true;
          }
          
          // Initalize the converter with red image's header.
          // Initialization will automatically include channels from that image.
          xform.InitializeScan(SCollatorParams.CollatedFileName, pRedImage.ImageHeader, pRedImage.ImageHeader.Channels[(uint)ScanChannelNumber.eCH1]);
          
        }
        else if (SCollatorParams.ChannelsToScan == Lexicon.Host.ScanConfig.DyeChannelType.Green)
        {         
          // Same header preparation as the red branch, applied to the green input.
          pGreenImage.ImageHeader.Make = SCollatorParams.Make;
          pGreenImage.ImageHeader.Model = SCollatorParams.Model;
          pGreenImage.ImageHeader.SerialNumber= SCollatorParams.SerialNumber;
          pGreenImage.ImageHeader.NumberOfPassesPerScanLine = (uint)SCollatorParams.NumScanPasses;
          pGreenImage.ImageHeader.HostComputer = System.Environment.MachineName;
          pGreenImage.ImageHeader.Status = GetScanStatusInfo();


          // Adjust the Channels to be scanned based on intial datum offset
          pGreenImage.ImageHeader.ScanRegion = new tRegion(topLeftX * pGreenImage.ImageHeader.ResolutionX, topLeftY * pGreenImage.ImageHeader.ResolutionY, (uint)fPixelsPerLine * pGreenImage.ImageHeader.ResolutionX, (uint)fScanLines * pGreenImage.ImageHeader.ResolutionY);
          pGreenImage.ImageHeader.PercentAutoFocusHold = SCollatorParams.PercentAutoFocusHold;

          //C Resource system keeps TIFF compression as false by default 
          if (SCollatorParams.CompressTiff == Lexicon.Host.ScanConfig.BoolExtType.True)
          {
              pGreenImage.ImageHeader.CompressTiff =true ;
          }


          // Initalize the converter with green image's header.
          // Initialization will automatically include channels from that image.
          xform.InitializeScan(SCollatorParams.CollatedFileName, pGreenImage.ImageHeader, pGreenImage.ImageHeader.Channels[(uint)ScanChannelNumber.eCH1]);
        }
        else if (SCollatorParams.ChannelsToScan == Lexicon.Host.ScanConfig.DyeChannelType.RedGreen)
        {
          // A split image gives two separate output files, each seeded from its own channel's
          // header, and both headers record NumberOfFiles as 2.
          if (SCollatorParams.SplitImage == Lexicon.Host.ScanConfig.BoolExtType.True)
          {
            //First Transform Green data
            pGreenImage.ImageHeader.Make = SCollatorParams.Make;
            pGreenImage.ImageHeader.Model = SCollatorParams.Model;
            pGreenImage.ImageHeader.SerialNumber = SCollatorParams.SerialNumber;
            pGreenImage.ImageHeader.NumberOfPassesPerScanLine = (uint)SCollatorParams.NumScanPasses;
            pGreenImage.ImageHeader.HostComputer = System.Environment.MachineName;
            pGreenImage.ImageHeader.Status = GetScanStatusInfo();


            // Adjust the Channels to be scanned based on intial datum offset
            pGreenImage.ImageHeader.ScanRegion = new tRegion(topLeftX * pGreenImage.ImageHeader.ResolutionX, topLeftY * pGreenImage.ImageHeader.ResolutionY, (uint)fPixelsPerLine * pGreenImage.ImageHeader.ResolutionX, (uint)fScanLines * pGreenImage.ImageHeader.ResolutionY);
            pGreenImage.ImageHeader.PercentAutoFocusHold = SCollatorParams.PercentAutoFocusHold;
            pGreenImage.ImageHeader.NumberOfFiles = 2;

            //C Resource system keeps TIFF compression as false by default 
            if (SCollatorParams.CompressTiff == Lexicon.Host.ScanConfig.BoolExtType.True)
            {
                pGreenImage.ImageHeader.CompressTiff = true;
            }

            // The green writer is initialized first, from the green header and its first channel
            // descriptor.
            xformGreen.InitializeScan(SCollatorParams.CollatedFileNameGreen, pGreenImage.ImageHeader, pGreenImage.ImageHeader.Channels[(uint)ScanChannelNumber.eCH1]);

            //Transform Red 
            pRedImage.ImageHeader.Make = SCollatorParams.Make;
            pRedImage.ImageHeader.Model = SCollatorParams.Model;
            pRedImage.ImageHeader.SerialNumber = SCollatorParams.SerialNumber;
            pRedImage.ImageHeader.HostComputer = System.Environment.MachineName;
            pRedImage.ImageHeader.NumberOfPassesPerScanLine = (uint)SCollatorParams.NumScanPasses;
            pRedImage.ImageHeader.Status = GetScanStatusInfo();


            // Adjust the Channels to be scanned based on intial datum offset
            pRedImage.ImageHeader.ScanRegion = new tRegion(topLeftX * pRedImage.ImageHeader.ResolutionX, topLeftY * pRedImage.ImageHeader.ResolutionY, (uint)fPixelsPerLine * pRedImage.ImageHeader.ResolutionX, (uint)fScanLines * pRedImage.ImageHeader.ResolutionY);
            pRedImage.ImageHeader.PercentAutoFocusHold = SCollatorParams.PercentAutoFocusHold;
            pRedImage.ImageHeader.NumberOfFiles = 2;

            //C Resource system keeps TIFF compression as false by default 
            if (SCollatorParams.CompressTiff == Lexicon.Host.ScanConfig.BoolExtType.True)
            {
                pRedImage.ImageHeader.CompressTiff = true;
            }

            // The red writer is initialized second, on the main collated file name.
            xform.InitializeScan(SCollatorParams.CollatedFileName, pRedImage.ImageHeader, pRedImage.ImageHeader.Channels[(uint)ScanChannelNumber.eCH1]);
          }
          else
          {
          // Without a split, a single output is seeded from the red header and given the first
          // channel descriptors of both the red and the green image.
          pRedImage.ImageHeader.Make = SCollatorParams.Make;
          pRedImage.ImageHeader.Model = SCollatorParams.Model;
          pRedImage.ImageHeader.SerialNumber = SCollatorParams.SerialNumber;
          pRedImage.ImageHeader.NumberOfPassesPerScanLine = (uint)SCollatorParams.NumScanPasses;
          pRedImage.ImageHeader.HostComputer = System.Environment.MachineName;
          pRedImage.ImageHeader.Status = GetScanStatusInfo();


          // Adjust the Channels to be scanned based on intial datum offset
          pRedImage.ImageHeader.ScanRegion = new tRegion(topLeftX * pRedImage.ImageHeader.ResolutionX, topLeftY * pRedImage.ImageHeader.ResolutionY, (uint)fPixelsPerLine * pRedImage.ImageHeader.ResolutionX, (uint)fScanLines * pRedImage.ImageHeader.ResolutionY);
          pRedImage.ImageHeader.PercentAutoFocusHold = SCollatorParams.PercentAutoFocusHold;

          //C Resource system uses TIFF compression as false by default 
          if (SCollatorParams.CompressTiff == Lexicon.Host.ScanConfig.BoolExtType.True)
          {
              pRedImage.ImageHeader.CompressTiff = true;
          }

          
          // Initalize the converter with red image's header.
          // Initialization will automatically include channels from that image.
          xform.InitializeScan(SCollatorParams.CollatedFileName, pRedImage.ImageHeader, pRedImage.ImageHeader.Channels[(uint)ScanChannelNumber.eCH1], pGreenImage.ImageHeader.Channels[(uint)ScanChannelNumber.eCH1]);
        }
        }
        else
        {
          // This exception is caught below and rethrown wrapped with the UnknownError code.
          throw new ScannerException("Invalid DyeChannel Value.");
        }

        //Transform non-zero input.... (leave the padded zeros)

        if (SCollatorParams.ChannelsToScan == Lexicon.Host.ScanConfig.DyeChannelType.Red)
        {
          // Fills output channel 0 from input channel 0. The input still carries the offsets and
          // zero padding trimmed out of the ScanRegion.
          xform.TransformWithImage(0, pRedImage, 0);

          // When the output is 20-bit TIFF or its X resolution is below 5, input channel 0 is
          // transformed a second time into output channel 1.
          if ((xform.OutputScan.ImageHeader.ScanTIFFType == Lexicon.Host.ScanConfig.TiffDynamicRangeType.Tiff20bits) ||
              (xform.OutputScan.ImageHeader.ResolutionX < 5))
          {
            xform.TransformWithImage(1, pRedImage, 0);
          }
          
          // The input document is closed before the writer that read from it.
          pRedImage.Close();
          xform.Close();
        }
        else if (SCollatorParams.ChannelsToScan == Lexicon.Host.ScanConfig.DyeChannelType.Green)
        {
          xform.TransformWithImage(0, pGreenImage, 0);

          if ((xform.OutputScan.ImageHeader.ScanTIFFType == Lexicon.Host.ScanConfig.TiffDynamicRangeType.Tiff20bits) ||
              (xform.OutputScan.ImageHeader.ResolutionX < 5))
          {
            xform.TransformWithImage(1, pGreenImage, 0);
          }

          pGreenImage.Close();
          xform.Close();
        }
        else if (SCollatorParams.ChannelsToScan == Lexicon.Host.ScanConfig.DyeChannelType.RedGreen)
        {
          if (SCollatorParams.SplitImage == Lexicon.Host.ScanConfig.BoolExtType.True)
          {
            // Red is transformed and both red objects are closed before any green data is written
            // through xformGreen.
            xform.TransformWithImage(0, pRedImage, 0);

            if ((xform.OutputScan.ImageHeader.ScanTIFFType == Lexicon.Host.ScanConfig.TiffDynamicRangeType.Tiff20bits) ||
                (xform.OutputScan.ImageHeader.ResolutionX < 5))
            {
              xform.TransformWithImage(1, pRedImage, 0);
            }

            pRedImage.Close();
            xform.Close();
            // Same single-channel pattern, applied to the green writer and its own output file.
            xformGreen.TransformWithImage(0, pGreenImage, 0);

            if ((xformGreen.OutputScan.ImageHeader.ScanTIFFType == Lexicon.Host.ScanConfig.TiffDynamicRangeType.Tiff20bits) ||
                (xformGreen.OutputScan.ImageHeader.ResolutionX < 5))
            {
              xformGreen.TransformWithImage(1, pGreenImage, 0);
            }

            pGreenImage.Close();
            xformGreen.Close();
          }
          else
          {
            // Red fills output channel 0 and green fills channel 1. Under the 20-bit or
            // low-resolution condition they are written again into channels 2 and 3.
            xform.TransformWithImage(0, pRedImage, 0);
            xform.TransformWithImage(1, pGreenImage, 0);

            if ((xform.OutputScan.ImageHeader.ScanTIFFType == Lexicon.Host.ScanConfig.TiffDynamicRangeType.Tiff20bits) ||
                (xform.OutputScan.ImageHeader.ResolutionX < 5))
            {
              xform.TransformWithImage(2, pRedImage, 0);
              xform.TransformWithImage(3, pGreenImage, 0);
            }

            pRedImage.Close();
            pGreenImage.Close();
            xform.Close();
          }
        }
        else
        {
          throw new ScannerException("Invalid DyeChannel Value.");
        }

        // Finalization runs only after every writer is closed, because it deletes the input files.
        Logger.Instance.Log((int)Lexicon.DataCollection.ScanCollator.Info.TransformComplete, SCollatorParams.CollatedFileName);
        PerformFinalization();
      }
      catch (Exception e)
      {
        // The original exception is kept as the inner exception.
        throw new ScannerException((int)Lexicon.DataCollection.ScanCollator.Errs.UnknownError, e);
      }
    }

    /// <summary>
    /// After the Collation happens, the files that were used to collate are 
    /// deleted.
    /// </summary>
    public void PerformFinalization()
    {
      // Inputs are deleted only on a live run; a replay from disk leaves them for reuse.
      if (m_ReadDataFromDisk == false)
      {
        File.Delete(SCollatorParams.RedChannelFileName);
        File.Delete(SCollatorParams.GreenChannelFileName);

        System.Threading.Thread.Sleep(100);

        // The folder of the green channel file is removed along with everything in it. This
        // happens only when the path has a backslash after its first character.
        string target_dir = SCollatorParams.GreenChannelFileName;
        int index = target_dir.LastIndexOf('\\');
        if (index > 0)
        {
            target_dir = target_dir.Substring(0, index);
            DeleteDirectory(target_dir);
        }
      }
    }

    public static void DeleteDirectory(string target_dir)
    {
        // Depth-first delete: files first, then each subfolder by recursion, then the now-empty
        // folder itself.
        string[] files = Directory.GetFiles(target_dir);
        string[] dirs = Directory.GetDirectories(target_dir);

        foreach (string file in files)
        {
            // Setting the attributes to Normal clears read-only flags that would otherwise block
            // File.Delete.
            File.SetAttributes(file, FileAttributes.Normal);
            File.Delete(file);
        }

        foreach (string dir in dirs)
        {
            DeleteDirectory(dir);
        }

        // The non-recursive Directory.Delete succeeds only because the loops above emptied the
        // folder.
        Directory.Delete(target_dir, false);
    }

    #region Collation of NDI data
    public void PerformNDICollation()
    {
      // Collates a single-channel image from RedChannelFileName. Output goes to a temp file and is
      // then copied to OutputFileName.
      ScanDocument pRedImage = new Agilent.MicroArrayScanner.DataProcLib.ScanDocument(SCollatorParams.RedChannelFileName);

      TransformImage xform = new TransformImage( SCollatorParams.Transform , SCollatorParams.CollationCacheSize );

      // Path.GetTempFileName creates an empty file and returns its path.
      TempFileName = Path.GetTempFileName();

      // With more than one channel, the writer gets the first two channel descriptors; otherwise
      // it gets only the first.
      uint numChannels = pRedImage.ImageHeader.NumChannels;

      //NDI's only have one channel.  Addtional channels are Magnetharvester artifacts.
      
      if (numChannels > 1)
        xform.InitializeScan(TempFileName, pRedImage.ImageHeader, pRedImage.ImageHeader.Channels[(uint)ScanChannelNumber.eCH1], pRedImage.ImageHeader.Channels[(uint)ScanChannelNumber.eCH2] , false);
      else
        xform.InitializeScan(TempFileName, pRedImage.ImageHeader, pRedImage.ImageHeader.Channels[(uint)ScanChannelNumber.eCH1], false);
      
      //Transform the data
      for (uint chNum = 0; chNum < numChannels; chNum++)
      {
        // Each input channel is transformed into the output channel with the same index.
        xform.TransformWithImage(chNum, pRedImage, chNum);
      }

      pRedImage.Close();
      // Both documents close before the copy. File.Copy is called without overwrite, so it throws
      // IOException if OutputFileName already exists.
      xform.Close();

      //Copy the file to the output filename and remove the temp file
      File.Copy(TempFileName, SCollatorParams.OutputFileName);
      File.Delete(TempFileName);
    }
    #endregion

    /// <summary>
    /// Shuts down the Scan Collator.
    /// </summary>
    public override void ShutDown()
    {
      // The base class shuts down first; the collator is then marked not initialized.
      base.ShutDown();
      m_IsInitialized = false;
    }

    /// <summary>
    /// Both outputs are zero when the file is missing; otherwise DatumFinderTest.Run sets them.
    /// </summary>
    public void FindDatum(string strFilename, DatumParams datumParams, out uint X, out uint Y)
    {
        X = 0;
        Y = 0;

        if (!File.Exists(strFilename))
        {
            Console.WriteLine("Input File not found..");
            return;
        }

        //Read IMage File
        DatumFinderTest test = new DatumFinderTest();
        test.Run(strFilename, datumParams, out X, out Y);
    }

    /// <summary>
    /// Averages a rectangle of every channel into one profile per channel. In row mode there is one
    /// value per row, and yData holds row indices. In column mode there is one value per selected
    /// column, and yData holds column numbers. On any early return xData and yData are left as the
    /// caller passed them.
    /// </summary>
    public void GetCrossSectionData(string strFilename, uint startRow, uint endRow, uint startCol, uint endCol, CrossSectionType eRowColumn, CrossSectionRows eEvenOdd, ref List<double[]> xData, ref double[] yData)
    {
        if (!File.Exists(strFilename))
        {
            Console.WriteLine("Input File not found..");
            return;
        }

        // The ranges are half-open, [start, end), and must not be empty.
        if (startRow == endRow || startRow > endRow)
        {
            Console.WriteLine("startRow and endRow can not be same and endRow should be greater than startRow");
            return;
        }
        if (startCol == endCol || startCol > endCol)
        {
            Console.WriteLine("startCol and endCol can not be same and endCol should be greater than startCol");
            return;
        }

        ScanDocument imageDoc = new ScanDocument(strFilename);

        if (startRow < 0)
            startRow = 0;
        if (startCol < 0)
            startCol = 0;
        // End bounds are clamped to the image size. A start beyond the new end then returns below,
        // closing the document.
        if (endRow > imageDoc.ImageHeader.ImageLength)
            endRow = (uint)imageDoc.ImageHeader.ImageLength;
        if (endCol > imageDoc.ImageHeader.ImageWidth)
            endCol = (uint)imageDoc.ImageHeader.ImageWidth;
        if (startRow >= endRow || startCol >= endCol)
        {
            imageDoc.Close();
            return;
        }

        uint[] Channel;

        // Scanline buffer sized to the full image width, so Channel[col] indexes absolute columns.
        Channel = new uint[imageDoc.ImageHeader.ImageWidth];
        xData = new List<double[]>();
        yData = null;

        uint loop = 0;
        // Row mode gives one output slot per row. Column mode gives one per column, or half of
        // them rounded up for even or odd columns.
        if (eRowColumn == CrossSectionType.eRow)
        {
            loop = endRow - startRow  ;
        }
        else
        {
            loop = endCol - startCol;
            if (eEvenOdd == CrossSectionRows.eEven || eEvenOdd == CrossSectionRows.eOdd)
            {
                // For example, columns 10 to 15 span 5, so eEven gives 3 slots, for columns 10, 12
                // and 14.
                loop = (loop % 2) == 0 ? loop / 2 : (loop / 2) + 1;
            }
        }

        yData = new double[loop];

        for (uint i = 0; i < imageDoc.ImageHeader.Channels.Length; i++)
        {
            double[] channelData = null;

                // A zeroed accumulator per channel, added to xData in the header's channel order.
                channelData = new double[loop];
            
            xData.Add(channelData);
            
            int k = 0;
            for (uint j = startRow; j < endRow; j++)
            {
                // Reads row j of channel i into the shared buffer, overwriting the previous row.
                imageDoc.GetScanline(i, j, ref Channel);

                if (eRowColumn == CrossSectionType.eRow)
                {
                    for (uint col = startCol; col < endCol; col++)
                    {
                        // The selected columns of this row are summed into a single slot for this
                        // row.
                        if (eEvenOdd == CrossSectionRows.eEven && (col % 2) == 0)
                            xData[(int)i][k] += Channel[col];
                        else if (eEvenOdd == CrossSectionRows.eOdd && (col % 2) != 0)
                            xData[(int)i][k] += Channel[col];
                        else if (eEvenOdd == CrossSectionRows.eAll)
                            xData[(int)i][k] += Channel[col];
                    }

                    // The sum is divided by the full column span, even when only even or odd
                    // columns were added.
                    xData[(int)i][k] = xData[(int)i][k] / (endCol - startCol);

                    yData[k] = (double)j;

                    k++;
                }
                else
                {
                    // Column mode restarts at slot 0 on every row, so each slot accumulates one
                    // column across all rows.
                    k = 0;
                    for (uint col = startCol; col < endCol; col++)
                    {
                        if (eEvenOdd == CrossSectionRows.eEven && (col % 2) == 0)
                        {
                            xData[(int)i][k] += Channel[col];
                            k++;
                        }
                        else if (eEvenOdd == CrossSectionRows.eOdd && ((col % 2) != 0))
                        {
                            xData[(int)i][k] += Channel[col];
                            k++;
                        }
                        else if (eEvenOdd == CrossSectionRows.eAll)
                        {
                            xData[(int)i][k] += Channel[col];
                            k++;
                        }
                    }
                }              
            }

            // Column sums are turned into means over the row count.
            if (eRowColumn == CrossSectionType.eColumn)
            {
                for (int j = 0; j < loop; j++)
                {
                    xData[(int)i][j] = xData[(int)i][j] / (endRow - startRow);
                    // Labels run startCol, startCol+1 and so on, one per slot.
                    yData[j] = startCol + j;
                }
            }
        }

        imageDoc.Close();
    }

    /// <summary>
    /// Must be called before GetEntireCrossSectionData, which reads only this document.
    /// </summary>
    public void OpenImageFileForCrossSectionData(string strFilename)
    {
        ImageDocForCrossSectionData = new ScanDocument(strFilename);
    }
    /// <summary>
    /// The file name is not used; the held document is closed. This fails if nothing is open.
    /// </summary>
    public void CloseImageFileForCrossSectionData(string strFilename)
    {
        ImageDocForCrossSectionData.Close();
        ImageDocForCrossSectionData = null;
    }

    private static int CompareDoubles(double x, double y)
    {
        return x.CompareTo(y);
    }
    /// <summary>
    /// Returns the raw pixel values of one channel inside the rectangle, sorted ascending with both
    /// tails trimmed. On early returns data is not assigned.
    /// </summary>
    public void GetEntireCrossSectionData(string strFilename, uint startRow, uint endRow, uint startCol, uint endCol, int nChannel, double outliers, ref double[] data)
    {
        if (!File.Exists(strFilename))
        {
            Console.WriteLine("Input File not found..");
            return;
        }

        if (startRow == endRow || startRow > endRow)
        {
            Console.WriteLine("startRow and endRow can not be same and endRow should be greater than startRow");
            return;
        }
        if (startCol == endCol || startCol > endCol)
        {
            Console.WriteLine("startCol and endCol can not be same and endCol should be greater than startCol");
            return;
        }

        // strFilename is only checked for existence; the pixels come from the document opened
        // earlier.
        if (ImageDocForCrossSectionData == null)
            return;

        if (startRow < 0)
            startRow = 0;
        if (startCol < 0)
            startCol = 0;
        if (endRow > ImageDocForCrossSectionData.ImageHeader.ImageLength)
            endRow = (uint)ImageDocForCrossSectionData.ImageHeader.ImageLength;
        if (endCol > ImageDocForCrossSectionData.ImageHeader.ImageWidth)
            endCol = (uint)ImageDocForCrossSectionData.ImageHeader.ImageWidth;
        if (startRow >= endRow || startCol >= endCol)
            return;

        // One slot per pixel of the rectangle, filled row by row. If nChannel matches no channel,
        // every slot stays zero.
        uint[] Channel = new uint[ImageDocForCrossSectionData.ImageHeader.ImageWidth];
        double[] tempData = new double[((endRow - startRow) * (endCol - startCol))];
        for (uint i = 0; i < ImageDocForCrossSectionData.ImageHeader.Channels.Length; i++)
        {
           

            int k = 0;

            // nChannel selects the single channel whose pixels are copied; other channels are
            // skipped.
            if (i == nChannel)//pass this Channel index
            {

                for (uint j = startRow; j < endRow; j++)
                {
                    ImageDocForCrossSectionData.GetScanline(i, j, ref Channel);

                    for (uint col = startCol; col < endCol; col++)
                    {
                        tempData[k] = (double)Channel[col];
                        k++;
                     }

                  }
            }
        }

        // outliers is a percentage trimmed from each end after sorting. For example, 10000 pixels
        // with outliers 1.0 trim 100 from each end, leaving 9800.
        Array.Sort(tempData);
        uint totalOutliersToBeTrimmed;
        totalOutliersToBeTrimmed =0;
        // Values of 0.2 or less trim nothing.
        if(outliers > 0.2){
        totalOutliersToBeTrimmed=(uint)(tempData.Length*(outliers / 100));
        }

        data = new double[tempData.Length - 2 * totalOutliersToBeTrimmed];
        int l = 0;
        for (uint loopvar = totalOutliersToBeTrimmed; loopvar < tempData.Length-totalOutliersToBeTrimmed; loopvar++)
        { 
            data[l] = tempData[loopvar];
            l++;
        }
    }

    /// <summary>
    /// Computes the cross-section and plots it next to the image, named after the image with "_Row"
    /// or "_Column" appended.
    /// </summary>
    public void FindCrossSection(string strFilename, uint startRow, uint endRow, uint startCol, uint endCol, CrossSectionType eRowColumn, CrossSectionRows eEvenOdd)
    {
        List<double[]> xData = null;
        double[] yData = null;

        GetCrossSectionData(strFilename, startRow, endRow, startCol, endCol, eRowColumn, eEvenOdd, ref xData, ref yData);
        string[] legend = new string[] { "Intensity", "Channel1", "Channel2" };
        Stats.Plot(xData, yData, Path.GetDirectoryName(strFilename) + "\\" + Path.GetFileNameWithoutExtension(strFilename) + (eRowColumn == CrossSectionType.eRow ? "_Row" : "_Column"), eRowColumn == CrossSectionType.eRow ? "Row" : "Column", "Intensity", legend, false, false);
    }

    /// <summary>
    /// Runs GetCrossSectionData, then copies out one channel's profile. data is null when nChannel
    /// is outside the channels returned.
    /// </summary>
    public void GetCrossSectionDataForChannel(string strFilename, uint startRow, uint endRow, uint startCol, uint endCol, CrossSectionType eRowColumn, CrossSectionRows eEvenOdd, int nChannel, ref double[] data)
    {
        //Since data already exists on disk.. simply call the other function.. no need to duplicate code..
        List<double[]> xData = null;
        double[] yData = null;

        GetCrossSectionData(strFilename, startRow, endRow, startCol, endCol, eRowColumn, eEvenOdd, ref xData, ref yData);
        if (nChannel >= 0 && nChannel <= xData.Count - 1)
        {
            data = new double[xData[nChannel].GetLength(0)];
            xData[nChannel].CopyTo(data, 0);
        }
        else
            data = null;
    }

    /// <summary>
    /// Measures how evenly a bar pattern is spaced along one channel's cross-section. The profile
    /// is thresholded at its mean, oversampled and split into edges. EdgeData must be an empty,
    /// non-null list, because indices 0 and 1 are read after CalculateSpacing appends expected and
    /// measured positions. PercentMissBars is changed only when more than one edge is found.
    /// </summary>
    public void FindBars(string strFilename, uint startRow, uint endRow, uint startCol, uint endCol, CrossSectionType eRowColumn, int nChannel, int nBarSize, out double slope, ref List<double[]> EdgeData, ref double PercentMissBars)
    {
        List<double[]> xData = null;
        double[] yData = null;
        double[] CrossSectionData = null;

        // Every row or column contributes, with no even or odd filtering.
        GetCrossSectionData(strFilename, startRow, endRow, startCol, endCol, eRowColumn, CrossSectionRows.eAll, ref xData, ref yData);

        //Calculate Mean..
        if (nChannel >= 0 && nChannel <= xData.Count - 1)
        {
            CrossSectionData = new double[xData[nChannel].GetLength(0)];
            xData[nChannel].CopyTo(CrossSectionData, 0);
        }
        else
            CrossSectionData = null;

        double mean;
        // The mean of the profile is the threshold that separates bar from gap.
        mean = Stats.Mean(CrossSectionData);

        //Oversample Data
        double[] Thresholds  = null;
        Thresholds = ApplyThreshold(ref CrossSectionData, mean);

        slope = 0.0;
        CalculateSpacing(nBarSize, ref slope, ref Thresholds , ref EdgeData, ref PercentMissBars);
        // Each measured position becomes its deviation from the expected one, divided by 8, and
        // each expected position is divided by 8000. For example, expected 320 and measured 324
        // become 0.04 and 0.5.
        for (int j = 0; j < EdgeData[0].Length; j++)
        {
            EdgeData[1][j] -= EdgeData[0][j];
            EdgeData[1][j] /= (NoOfIntervalValues / 2);
            EdgeData[0][j] /= (((double)NoOfIntervalValues / 2) * 1000);
        }

        //Divide by IntervalValues
        //Multiple BarPitch with 1000 to get the distance in "microns"
    }

    /// <summary>
    /// Linearly interpolates NoOfIntervalValues - 1 points between each pair of neighbours, then
    /// turns every point into 1 if above dThreshold and 0 otherwise; a value equal to the threshold
    /// becomes 0. data itself is not changed and must hold at least one sample.
    /// </summary>
    public double[] ApplyThreshold(ref double[] data , double dThreshold)
    {
        // Length is n + (n - 1) * 15, so 3 samples give 33 points.
        double[] ChannelNew = new double[data.Length 
            + (data.Length - 1) * (NoOfIntervalValues - 1)];
        
        int i = 0;
        double[] yArray = null; //Index Array
        yArray = new double[ChannelNew.Length];
        for (int pix = 0; pix < data.Length - 1; pix++)
        {
            ChannelNew[i] = data[pix];
            yArray[i] = i; 
            i++;

            
            // Step between neighbours. For example, 0 to 16 gives a delta of 1, so the inserted
            // points are 1 to 15.
            double delta = (double)(data[(pix + 1)] - data[pix]) / NoOfIntervalValues;

            
            for (ushort m = 0; m < (NoOfIntervalValues - 1); m++)
            {
                ChannelNew[i] = data[pix] + (delta * (m + 1));
                yArray[i] = i;
                i++;
            }
        }

        // The last sample has no successor and is copied once.
        ChannelNew[i] = data[data.Length - 1];
        yArray[i] = i;

        for (i = 0; i < ChannelNew.Length; i++)
        {
          ChannelNew[i] = ChannelNew[i] > dThreshold ? 1:0;
        }
        return ChannelNew;
    }


    /// <summary>
    /// Finds bar edges in binarized, oversampled data. Runs of equal values are paired as one bar
    /// plus one gap, and the pairs are checked against num, the expected oversampled period.
    /// Accepted positions go to EdgeData as expected and measured arrays, and a line fitted through
    /// them gives slope.
    /// </summary>
    public void CalculateSpacing(int nBarSize, ref double slope, ref double[] data , 
        ref List<double[]> EdgeData, ref double PercentMissBars)
    {
        //Step1: Find transitions..
        //Try to reconcile errors in the data..
        int num = NoOfIntervalValues * nBarSize;
        
        // Run-length encoding. For example, 0,0,1,1,1,0 gives runs 2, 3 and 1.
        List<int> list = new List<int>();
        double prev = data[0];
        int cnt = 1;
        for (int i = 1; i < data.Length; i++)
        {
          if (data[i] != prev)
          {
            list.Add(cnt);
            cnt = 1;
            prev = data[i];
          }
          else
            cnt++;
        }
        
        // The final run is added after the loop, because no change of value follows it.
        list.Add(cnt);

        //list.Count gives us the bar code count
        //Assume spacing between barcodes is doubled up....

        //Based on obelisk info..

        //Assumptions
        //x = Data Array (measured edge)
        //y = Desired Spacing
        //Reject intial 4 samples (bad fit.. )
        //Count till you get 3 x 1 (wide/narrow/wide/narrow + edge width) //6 samples
        //Count rest without gaps // 2
        //Count last sample //1
        //Total = 9
        //Count.. 3x1 WNWN + 4 Samples..  till you get 3x1
        //Count unit one more transition..
        double[] xArray = new double[((data.Length / num) - 3)];
        // xArray holds cumulative measured edge positions. Its capacity is data.Length / num minus
        // 3, and k counts the filled slots.
        int k = 0;
        bool inconsistency = false;
        int sum = 0;
        int missBars = 0;

        // The first three runs are skipped. Each step takes a pair of runs, and the last five runs
        // are never used.
        for (int i = 3; i < list.Count - 5 ; i += 2)
        {
          //Reconcile the numbers here...
          //Some numbers will be one sample off, some artifacts will be there..
          //If the sum of two numbers are very close to the desired spacing size.. then accept it
          if (inconsistency == false)
          {
            // Until a pair within num/8 of num is found, pairs are skipped. With nBarSize 4, num
            // is 64 and the tolerance is 8, so a first pair summing 57 to 71 starts the
            // measurement.
            if (Math.Abs((list[i] + list[i + 1]) - num) >= (num / 8))
              continue;

            inconsistency = true;
            k = 0;
            xArray[k] = list[i] + list[i + 1];
            sum = 0;
            k++;
            if (k >= xArray.Length)
              break;
          }
          else
          {
            // After the start, pairs accumulate until they add up to roughly one period.
            sum += list[i] + list[i+1];
            
            //If the sum is in range.. accept it..
            if (Math.Abs(sum - num) < (num / 2))
            {
              // A sum within num/2 of num is one bar. For example, pairs of 30 and 33 give 63,
              // which is recorded as the next cumulative position.
              xArray[k] = xArray[k - 1] + sum;
              sum = 0;
              k++;
              if (k >= xArray.Length)
                break;
            }
            //what if the sum is higher than roundoff.
            else if (sum > num)
            {
              // An oversized sum is split into whole periods, each counted as a missed bar. For
              // example, 150 with num 64 adds two periods, counts 2 misses and carries 22 forward.
              while ((sum - num) > 0)
              {
                xArray[k] = xArray[k - 1] + num;
                sum -= num;
                k++;
                if (k >= xArray.Length)
                  break;

                missBars++;
              }
              if (k >= xArray.Length)
                break;
            }
          }

        }

        // A ratio of misses to recorded intervals, not a percentage; it is left unchanged when
        // fewer than two edges were found.
        if (k > 1)
        {
          PercentMissBars = (double)missBars / ((double)k - 1);
        }
        double offset = 0;
        double[] yArray = new double[xArray.Length];
        // Expected positions are num, 2num, 3num and so on, matching the measured slots by index.
        yArray[0] = nBarSize * NoOfIntervalValues;
        for (int i = 1; i < yArray.Length; i++)
        {
            yArray[i] = (nBarSize * NoOfIntervalValues) + yArray[i - 1];
        }

        // Only the k filled slots are copied out; expected values are added to EdgeData first and
        // measured values second.
        double[] temp1 = new double[k];
        double[] temp2 = new double[k];
        Array.Copy(yArray, 0, temp1, 0, k);
        Array.Copy(xArray, 0, temp2, 0, k);
        EdgeData.Add(temp1);
        EdgeData.Add(temp2);
        
        // The fit over expected and measured positions returns the slope and writes the intercept
        // to offset.
        slope = Stats.SlopeAndIntercept(temp1, temp2, ref offset);
        Console.WriteLine(string.Format("Intercept={0},Slope={1}", offset, slope));


    }

    /// <summary>
    /// Builds the status text written into the image header.
    /// </summary>
    /// <returns></returns>
    protected string GetScanStatusInfo()
    {
      // Produces "Scan (HiSen) completed." for high-sensitivity scans and "Scan completed."
      // otherwise.
      return string.Format("Scan {0}completed.", SCollatorParams.IsHiSensitivityScan ? "(HiSen) " : "");
    }

    [ScannerMethod(LogMsgBuilder = true)]
    public static void BuildLogMsgs()
    {
      // Registers the messages this class logs, all at Debug level with local scope. Each {0} is
      // filled from the argument passed to Logger.Instance.Log.
      LogMsg.LogScope lPrivateScope = LogMsg.LogScope.Local;
      LogMsg.LogLevel lLevel = LogMsg.LogLevel.Debug;

      LogMsgs.Add(new LogMsg(lLevel, lPrivateScope, (int)Lexicon.DataCollection.ScanCollator.Info.RedChannelFileOpened, "Opened red image file '{0}' for collation."));
      LogMsgs.Add(new LogMsg(lLevel, lPrivateScope, (int)Lexicon.DataCollection.ScanCollator.Info.GreenChannelFileOpened, "Opened green image file '{0}' for collation."));
      LogMsgs.Add(new LogMsg(lLevel, lPrivateScope, (int)Lexicon.DataCollection.ScanCollator.Info.TransformComplete, "Collation complete; saved intermediate file '{0}'."));
      LogMsgs.Add(new LogMsg(lLevel, lPrivateScope, (int)Lexicon.DataCollection.ScanCollator.Info.TransformAppliedToScan, "Applying transform '{0}'."));
      LogMsgs.Add(new LogMsg(lLevel, lPrivateScope, (int)Lexicon.DataCollection.ScanCollator.Errs.UnknownError, "Scan collation failed: Unknown error."));
    }

    /// <summary>
    /// Matters only when reading from disk. An existing file has its extension removed, so
    /// "run1.dsp" becomes "run1" and PerformCollation reads "run1.col". A missing file, or a name
    /// with no dot after its first character, turns reading off.
    /// </summary>
    public void SetDspFileName(string fileName)
    {
        if (m_ReadDataFromDisk == true)
        {
            if (File.Exists(fileName) == true)
            {
                DspDataFileName = fileName;
                int index = DspDataFileName.LastIndexOf('.');
                if (index > 0)
                {
                    DspDataFileName = DspDataFileName.Substring(0, index);
                }
                else
                {
                    DspDataFileName = string.Empty;
                    m_ReadDataFromDisk = false;
                }
            }
            else
            {
                m_ReadDataFromDisk = false;
            }
        }
    }
  }

  /// <summary>
  /// Index of a channel in a scan image header's Channels array.
  /// </summary>
  public enum ScanChannelNumber { eCH1 = 0, eCH2 = 1 };
}
