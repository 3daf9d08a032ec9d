using System;
using System.Collections.Generic;
using System.IO;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.DataProcLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using DAQ = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;
using System.Threading;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host;
using ScanConfig = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;
using LDP = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataCollection.LineDataProcessor;
using RedLaser = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser;
using GreenLaser = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser;
using GeneralLaser = Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GeneralLaser;
using Instr = Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument;


namespace Agilent.MicroArrayScanner.SubSysLib
{
    /// <summary>
    /// DSP Data will be available after every x-scan lines. 
    /// Implementation ignores the loss of some data in this transaction
    /// Assume, Host Computer will read the available data fast enough
    /// and the host application will always have a empty buffer to be filled
    /// At the 600Mb/s we have a budget of 57.24US for each line
    /// </summary>
    public class LineDataProcessorClass : SubSystem
    {
        /// <summary>
        /// A-D converter feedback
        /// </summary>
        public const uint m_FU2ADC = 4;

        /// <summary>
        /// The number of data lines to get from DSP at a time
        /// </summary>
        public const uint m_NumLinesToProcess = 16;

        /// <summary>
        /// Fixed PMT offset applied to the final TIFF images
        /// </summary>
        public const double FixedPMTOffset = 10.0;

        /// <summary>
        /// Constant value that will allow us to experiment more with the saturation issue.
        /// </summary>
        private const Double SaturationCoeffGMultiplier = 0.031f;
        private const Double SaturationCoeffRMultiplier = 0.023f;

        private uint m_LineSize;
        private uint m_BufferSize;
        private ManualResetEvent m_LineDataAvailableSignal;

        #region instance variables

        AtomHandler m_AtomHandler = AtomHandler.Instance;

        protected internal FileStream DspPixelFile = null;

        protected internal FileStream DspScanFile = null;

        protected internal byte[] m_LdpBuffer = null;

        /// <summary>
        /// Red holds the pixels for high-Gain-Red channel.
        /// </summary>
        protected internal uint[] RedPixels = null;

        /// <summary>
        /// Green holds the pixels for high-Gain-Green channel.
        /// </summary>
        protected internal uint[] GreenPixels = null;

        #region For resolution pass

        protected internal uint[] GreenPixels_FirstPass = null;
        protected internal uint[] RedPixels_FirstPass = null;

        /// <summary>
        /// flag to determine the first pass scan line (used for resolution change)
        /// </summary>
        private bool bFirstRedPassOver = false;
        private bool bFirstGreenPassOver = false;


        #endregion

        #region For linear shifting

        protected internal uint[] ShiftedRedPixels = null;
        protected internal uint[] ShiftedGreenPixels = null;

        #endregion

        /// <summary>
        /// Whether the sub sys is initialized to process scan lines
        /// </summary>
        private bool m_isInitializedForScanning = false;
        private bool m_FirstLine = false;
        private Queue<Double> m_GreenLaserCorrectionValues;
        private Queue<Double> m_RedLaserCorrectionValues;

        /// <summary>
        /// The scan image header for the Red channel
        /// </summary>
        protected ScanImageHeader redChannelHeader = null;

        /// <summary>
        /// The scan image header for the Green channel
        /// </summary>
        protected ScanImageHeader greenChannelHeader = null;

        /// <summary>
        /// The scan document handling the Red channel tif output
        /// </summary>
        protected ScanDocument redChannelScan = null;

        /// <summary>
        /// The scan document handling the Green channel tif output
        /// </summary>
        protected ScanDocument greenChannelScan = null;

        /// <summary>
        /// The current scan line number of the Red channel tif output
        /// </summary>
        protected uint redChannelScanLineNo = 0;

        /// <summary>
        /// The current scan line number of the Green channel tif output
        /// </summary>
        protected uint greenChannelScanLineNo = 0;

        /// <summary>
        /// True if the current scan has been aborted
        /// </summary>
        private bool m_AbortedScan = false;

        /// <summary>
        /// The internal GreenLaser Power during scanning
        /// </summary>
        private Double m_dGreenLaserInternalPower = (double)0;

        /// <summary>
        /// The internal RedLaser Power during scanning
        /// </summary>
        private Double m_dRedLaserInternalPower = (double)0;

        /// <summary>
        /// The internal GreenLaserPowerStatus
        /// </summary>
        private Double m_dGreenLaserInternalPowerStatus = (double)0;

        /// <summary>
        /// The internal RedLaserPowerStatus
        /// </summary>
        private Double m_dRedLaserInternalPowerStatus = (double)0;

        /// <summary>
        /// The external GreenLaserPower
        /// </summary>
        private Double m_dGreenLaserExternalPower = (double)0;

        /// <summary>
        /// The external RedLaserPower
        /// </summary>
        private Double m_dRedLaserExternalPower = (double)0;

        /// <summary>
        /// The external GreenLaserPowerStatus
        /// </summary>
        private Double m_dGreenLaserExternalPowerUpdateStatus = (double)0;

        /// <summary>
        /// The external RedLaserPowerStatus
        /// </summary>
        private Double m_dRedLaserExternalPowerUpdateStatus = (double)0;

        // Keeps track of the laser correction adjustment value
        private Double m_dGreenLaserExternalRatio = 1.0;
        private Double m_dRedLaserExternalRatio = 1.0;
        #endregion

        public int m_NumImageLines = 0;
        public int m_NumImagePixels = 0;

        private int m_FirstLineNumber;
        private int m_LastLineNumber;
        private DAQ.Modes m_Mode;
        private DAQ.ErrorCodes m_Error;
        private Command m_scanLineReq;

        /// <summary>
        /// Configurable parameter, Whether the DataManager must store the scan lines in DSP Format
        /// </summary>
        public bool m_StoreDataToDisk { get; set; }

        /// <summary>
        /// Configurable parameter, Whether the DataManager must read the scan lines in DSP Format
        /// </summary>
        public bool m_ReadDataFromDisk { get; set; }

        /// <summary>
        /// Configurable parameter, whether to switch to a different laser power option during scanning
        /// </summary>
        public Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.eLaserCorrectionOptions m_RedLaserPowerCorrectionOption { get; set; }

        /// <summary>
        /// Configurable parameter, whether to switch to a different laser power option during scanning
        /// </summary>
        public Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.eLaserCorrectionOptions m_GreenLaserPowerCorrectionOption { get; set; }

        /// <summary>
        /// Configurable parameter, Number of scan lines to use for external power correction procedure
        /// </summary>
        public int m_NoOfScanLinesForLaserCorrection { get; set; }

        /// <summary>
        /// Pixel Shift (in slide coordinates) of two passes in each line
        /// </summary>
        public int RedShift { get; set; }
        public int GreenShift { get; set; }

        /// <summary>
        /// Indicates whether more data is available to be read from the image source file.
        /// </summary>
        public bool FileDataRemains { get; private set; }

        /// <summary>
        /// Scan parameters are updated only by scancontrol before initiating scan
        /// all classses are registered as classes implementing Interface IScanParameters with Datamanager class
        /// DataManager call IScanParameters.Update prior to each scan
        /// 
        /// It is responsibility of class to override IScanParameter.Update and retrieve information if they need
        /// In the beginning, Data manager has some default values.
        /// SW initial values....
        /// HW Power settings will be updated only at time of StartScan
        /// when PowerControl Api is called by ScanControl
        /// </summary>
        public LDScanParamsClass ScanParams { get; protected set; }

        /// <summary>
        /// ScanCalibration parameters are updated only by scancontrol before initiating scan
        /// </summary>
        public ScanCalibParamsClass ScanCalibParams { get; set; }

        public string RedScanFilePath { get; set; }
        public string GreenScanFilePath { get; set; }

        public int LinesProcessed { get; set; }

        public int FirstLineNumber
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_FirstLineNumber;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_FirstLineNumber = value;
                }
            }
        }

        public int LastLineNumber
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_LastLineNumber;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_LastLineNumber = value;
                }
            }
        }

        public DAQ.Modes Mode
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_Mode;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_Mode = value;
                }
            }
        }

        public DAQ.ErrorCodes Error
        {
            get
            {
                lock (m_StatusLock)
                {
                    return m_Error;
                }
            }
            private set
            {
                lock (m_StatusLock)
                {
                    m_Error = value;
                }
            }
        }

        /// <summary>
        /// Just to notify upper-layers of the loss-of-data issue, 
        /// while polling in LineDataProcessor
        /// GUI should decide how to display and proceed further
        /// </summary>
        public bool DataError { get; set; }

        private LineHeaderClass LineHeader { get; set; }

        private ScanPixelClass ScanPixel { get; set; }

        public string ScannerMakeInfo { get; protected set; }

        public string ScannerModelInfo { get; protected set; }

        public string ScanSoftwareInfo { get; protected set; }

        /// <summary>
        /// Defines the wavelength dependent tolerance to warn of an encountered error with external power measurement.
        /// Warning may indicate a recoverable condition.
        /// </summary>
        public Double ExternalPowerToleranceWarning { get; set; }

        /// <summary>
        /// Defines the wavelength dependent tolerance to define an error with external power measurement.
        /// Exceeding this limit is considered an non-recoverable condition.
        /// </summary>
        public double ExternalPowerToleranceLimit { get; set; }

        /// <summary>
        /// The average external GreenLaserPower for the entire scan
        /// </summary>
        public double GreenLaserExtPowerAtBeginScan
        {
            get { return m_dGreenLaserExternalPower; }
        }

        /// <summary>
        /// The average external RedLaserPower for the entire scan
        /// </summary>
        public double RedLaserExtPowerAtBeginScan
        {
            get { return m_dRedLaserExternalPower; }
        }

        public LineDataProcessorClass()
        {
            ScanPixel = new ScanPixelClass();
            LineHeader = new LineHeaderClass();
            ScanParams = new LDScanParamsClass();
            ScanCalibParams = new ScanCalibParamsClass();

            m_isInitializedForScanning = false;
            m_FirstLine = false;

            m_AbortedScan = false;
        }

        #region Subsystem interface overrides

        public override void Init()
        {
            base.Init();
            m_IsInitialized = true;
        }

        /// <summary>
        /// At the end of every image generation the name should change.
        /// </summary>
        /// <param name="fileName"></param>
        public void SetDspFileName(string fileName)
        {
            if (m_ReadDataFromDisk)
            {
                // if the provided file exists then use the provided file name.
                if (File.Exists(fileName))
                {
                    Globals.DspDataFileName = fileName;
                    int lastIndexOfDot = Globals.DspDataFileName.LastIndexOf('.');
                    // The name is used only when it has an extension after a non-leading dot. The
                    // extension is replaced by ".raw", and .scn and .cal are read later with the
                    // same base name.
                    if (lastIndexOfDot > 0)
                    {
                        Globals.DspDataFileName = Globals.DspDataFileName.Substring(0, lastIndexOfDot);
                        DspPixelFile = new FileStream(Globals.DspDataFileName + ".raw", FileMode.Open);
                    }
                    else //Force to not read data from Disk
                    {
                        Globals.DspDataFileName = string.Empty;
                        m_ReadDataFromDisk = false;
                    }
                }
                else
                {
                    m_ReadDataFromDisk = false;
                }

                if (!m_ReadDataFromDisk)
                {
                    Logger.Instance.Log((int)LDP.Info.ImageSourceFileNotFound);
                }
            }
        }


        public override void ShutDown()
        {
            base.ShutDown();
        }

        public override void Configure(Config cfg)
        {
            ScanParams.CalibratedPowerRed = cfg.GetDouble((int)RedLaser.FlashValues.CalibratedPower);
            ScanParams.CalibratedPowerGreen = cfg.GetDouble((int)GreenLaser.FlashValues.CalibratedPower);
            ScanParams.CurTargetPowerRed = ScanParams.CalibratedPowerRed;
            ScanParams.CurTargetPowerGreen = ScanParams.CalibratedPowerGreen;

            // These two reads return values that are not stored.
            cfg.GetDouble((int)RedLaser.FlashValues.PowerADCFullScaleCounts);
            cfg.GetDouble((int)GreenLaser.FlashValues.PowerADCFullScaleCounts);

            ScanParams.GreenFullScaleCounts = cfg.GetDouble((int)GreenLaser.FlashValues.PowerADCFullScaleCounts);
            ScanParams.RedFullScaleCounts = cfg.GetDouble((int)RedLaser.FlashValues.PowerADCFullScaleCounts);

            // Initialize the ext power calibration params
            ScanParams.GreenExternalPowerFullScale = cfg.GetDouble((int)GreenLaser.FlashValues.ExternalPowerADCFullScale);
            ScanParams.RedExternalPowerFullScale = cfg.GetDouble((int)RedLaser.FlashValues.ExternalPowerADCFullScale);
            ScanParams.GreenExternalPowerOffset = cfg.GetDouble((int)GreenLaser.FlashValues.ExternalPowerADCOffset);
            ScanParams.RedExternalPowerOffset = cfg.GetDouble((int)RedLaser.FlashValues.ExternalPowerADCOffset);


            m_StoreDataToDisk = cfg.GetBool((int)LDP.Params.StoreDataToDisk);
            m_ReadDataFromDisk = cfg.GetBool((int)LDP.Params.ReadDataFromDisk);
            m_GreenLaserPowerCorrectionOption = (ScanConfig.eLaserCorrectionOptions)cfg.GetInt((int)LDP.Params.GreenLaserPowerCorrectionOption);
            m_RedLaserPowerCorrectionOption = (ScanConfig.eLaserCorrectionOptions)cfg.GetInt((int)LDP.Params.RedLaserPowerCorrectionOption);

            // Keep the initial option
            ScanParams.CorrectGreenLaserPowerBy = m_GreenLaserPowerCorrectionOption;
            ScanParams.CorrectRedLaserPowerBy = m_RedLaserPowerCorrectionOption;

            m_NoOfScanLinesForLaserCorrection = cfg.GetInt((int)LDP.Params.NoOfScanLinesForLaserCorrection);

            // you cannot read and create data files at the same time.
            // turn off the create option if you have both on.
            if (m_ReadDataFromDisk && m_StoreDataToDisk)
            {
                m_ReadDataFromDisk = false;
                m_StoreDataToDisk = false;
                Logger.Instance.Log((int)LDP.Errors.ReadStoreDataFlagsConflict);
            }

            // System specific scanner information
            ScannerMakeInfo = cfg.GetString((int)Instr.Identification.ScannerMake);
            ScannerModelInfo = cfg.GetString((int)Instr.Identification.ScannerModel);
            ScanSoftwareInfo = string.Format("Scan Control {0}", Globals.Version);// = "Scan Control V6.3.1b";

            // Delta PD lockdown
            ExternalPowerToleranceWarning = cfg.GetDouble((int)GeneralLaser.FlashValues.ExternalPowerToleranceWarning);  // = 15%;
            ExternalPowerToleranceLimit = cfg.GetDouble((int)GeneralLaser.FlashValues.ExternalPowerToleranceLimit);  // = 30%;

            m_IsConfigured = true;
        }


        public override SS GetID()
        {
            return SS.SSLineDataProcessor;
        }

        /// <summary>
        /// All Other subsystems and application layer classes uses managecontrol instance and access datamanger classs
        /// to Setup run-time parameters before calling BeginScan();
        /// </summary>
        /// <param name="slot"></param>
        ///
        public override void SetScanParams(SlotClass slot)
        {
            #region Get scan params from file path

            ScanParams.CurScanType = slot.CurScanType;
            ScanParams.NumPixelsY = slot.ScanProtocol.NumPixelsY;
            ScanParams.NumDataLines = slot.ScanProtocol.NumDataLines;
            ScanParams.ImagePixelSizeX = slot.ScanProtocol.PixelSizeX;
            ScanParams.ImagePixelSizeY = slot.ScanProtocol.PixelSizeY;

            // Second pass scans need to apply the appropriate XDR PMT gain
            if (slot.IsSecondScan)
            {
                // The second XDR pass scales both PMT sensitivities by the XDR ratio recorded in
                // the TIFF header.
                ScanParams.GreenPMTSensitivity = slot.ScanProtocol.PMTScaleGreen * slot.ScanProtocol.XDRRatio;
                ScanParams.RedPMTSensitivity = slot.ScanProtocol.PMTScaleRed * slot.ScanProtocol.XDRRatio;
            }
            else
            {
                ScanParams.GreenPMTSensitivity = slot.ScanProtocol.PMTScaleGreen;
                ScanParams.RedPMTSensitivity = slot.ScanProtocol.PMTScaleRed;
            }

            ScanParams.PixelBinning = slot.ScanProtocol.PixelBinning;

            ScanParams.LineBinning = slot.ScanProtocol.LineBinning;
            ScanParams.KeepLines = slot.ScanProtocol.KeepLines;

            // The scanner is the one setting the init value
            ScanParams.ChannelsToScan = slot.ScanProtocol.DyeChannel;
            ScanParams.TiffDynamicRange = slot.ScanProtocol.TiffDynamicRange;

            ScanParams.ScanResolution = slot.ScanProtocol.ScanResolution;
            ScanParams.NumScanPasses = slot.ScanProtocol.NumScanPasses;

            ScanParams.OutputFile = slot.OutputPath;
            ScanParams.Barcode = slot.Barcode;
            ScanParams.GlassThickness = slot.GlassThickness;
            ScanParams.GreenPMTVoltage = slot.GreenPMTVoltage;
            ScanParams.RedPMTVoltage = slot.RedPMTVoltage;
            ScanParams.TopLeft = slot.ScanProtocol.ScanRegion.TopLeft;
            ScanParams.Size = slot.ScanProtocol.ScanRegion.Size;

            if (slot.UserInfo == null || slot.UserInfo == string.Empty)
            {
                ScanParams.Operator = "Unknown";
            }
            else
            {
                ScanParams.Operator = slot.UserInfo;
            }
            if (slot.Description == null || slot.Description == string.Empty)
            {
                ScanParams.Description = "Unknown";
            }
            else
            {
                ScanParams.Description = slot.Description;
            }

            if (slot.ScanProtocol.IsXDRScan)
            {
                // Produces, for example, "XDR7:2" for the second pass of XDR scan 7. Non-XDR scans
                // get an empty string.
                ScanParams.XDRScanID = "XDR" + slot.XDRScanID + ":" + (slot.IsSecondScan ? "2" : "1");
            }
            else
            {
                ScanParams.XDRScanID = "";
            }

            // Reset the options
            ScanParams.CorrectGreenLaserPowerBy = m_GreenLaserPowerCorrectionOption;
            ScanParams.CorrectRedLaserPowerBy = m_RedLaserPowerCorrectionOption;


            // Process the ScanParameters...
            // Get the offset values
            if (slot.ScanProtocol.IncrementDirection == -1)
            {
                // The sign of the X offset follows the scan increment direction. The physical
                // green offset is divided by the pixel size and rounded to whole lines.
                ScanParams.GreenLaserOffsetX = (int)Math.Round(ScanProtocolClass.GreenLaserOffsetX / slot.ScanProtocol.PixelSizeX);
            }
            else
            {
                ScanParams.GreenLaserOffsetX = (int)Math.Round(-ScanProtocolClass.GreenLaserOffsetX / slot.ScanProtocol.PixelSizeX);
            }

            ScanParams.GreenLaserOffsetY = (int)Math.Round(ScanProtocolClass.GreenLaserOffsetY / slot.ScanProtocol.PixelSizeY);

            // Image lines = data lines per pass minus |X offset|. For example, 2000 lines, 2
            // passes and an offset of 6 give 1000 - 6 = 994.
            m_NumImageLines = ScanParams.NumDataLines / ScanParams.NumScanPasses - Math.Abs(ScanParams.GreenLaserOffsetX);
            // Image width loses the pixels that only one laser covers. For example, 1000 pixels
            // with a Y offset of -4 give 996.
            m_NumImagePixels = ScanParams.NumPixelsY - Math.Abs(ScanParams.GreenLaserOffsetY);

            //For Low Resolution scan, it's compressed by (Linebining, PixelBinning) = (2, 2)
            if (slot.ScanProtocol.ScanResPassInfo == ScanConfig.ScanResPassType.Res10um)
            {
                // At 600/1200 resolution both image dimensions are halved, matching 2x pixel and
                // line binning. For example, 994 x 996 becomes 497 x 498.
                m_NumImageLines = m_NumImageLines / 2;
                m_NumImagePixels = m_NumImagePixels / 2;
            }
            #endregion

            SetScanParams();
            m_isInitializedForScanning = false;
            m_FirstLine = false;

            // INPUTMODE to fix problems with hardcoded image directory in endToend.cs tests
            // We need to specify a root folder or for product mode
            // otherwise CS is not able to initialize and the POST scanner starts to throw a lot of exceptions
            // i.e Error informing png files cannot be loaded		
            string timeStamp;
            // In replay mode the folder name comes from the parameters, so replayed TIFFs go to
            // the recorded folder.
            if (m_ReadDataFromDisk)
            {
                timeStamp = ScanParams.IntermediateFilePath;
            }
            else
            {
                timeStamp = Globals.TimeStamp();
                ScanParams.IntermediateFilePath = timeStamp;
            }


            Directory.CreateDirectory(Globals.RawImageDir + "\\" + timeStamp);

            slot.RawImageBaseFileName = timeStamp;

            RedScanFilePath = Globals.RawImageDir + "\\" + timeStamp + "\\Red.tif";
            GreenScanFilePath = Globals.RawImageDir + "\\" + timeStamp + "\\Green.tif";

        }

        /// <summary>
        /// BeginScan is to be initiated only after properly following sequence
        /// a) ManageControl.ConfigureForScan(ScanParams)
        ///		|->DataManager.ScanParameters = ManageControl.ScanParams;
        /// b) PowerControl.PowerSetTargetWatches
        ///		|->PowerControl.PowerSettingDone = true
        ///	c) ScanControl
        ///     |-> if(DataManager.ScanParameters.PowerSettnigsComplete == true)
        ///     |->  DataManager.BeginScan();
        /// </summary>
        public void BeginScan()
        {
            try
            {
                #region Open output files if we are in store mode

                if (m_StoreDataToDisk)
                {
                    // Each stored scan gets a new timestamped base name. The .raw, .scn and .cal
                    // files share it.
                    Globals.DspDataFileName = Globals.DspImageDir + "\\" + "dspImage_" + Globals.TimeStamp();

                    string DspDataFileRaw = Globals.DspDataFileName + ".raw";
                    // Close file if already has been opened
                    if (DspPixelFile != null)
                        DspPixelFile.Close();

                    DspPixelFile = new FileStream(DspDataFileRaw, FileMode.Create);
                }
                #endregion

                // The queue starts with a default internal power value in case the DSP is not ready by the time we try to dequeue it
                m_GreenLaserCorrectionValues = new Queue<Double>(m_NoOfScanLinesForLaserCorrection);
                m_RedLaserCorrectionValues = new Queue<double>(m_NoOfScanLinesForLaserCorrection);
                m_GreenLaserCorrectionValues.Clear();
                m_RedLaserCorrectionValues.Clear();
                bFirstRedPassOver = false;
                bFirstGreenPassOver = false;
                
                redChannelScanLineNo = 0;
                greenChannelScanLineNo = 0;

                // The latest status values are captured once here. All correction at scan level
                // uses this snapshot, not later status updates.
                m_dGreenLaserInternalPower = m_dGreenLaserInternalPowerStatus;
                m_dRedLaserInternalPower = m_dRedLaserInternalPowerStatus;
                m_dGreenLaserExternalPower = m_dGreenLaserExternalPowerUpdateStatus;
                m_dRedLaserExternalPower = m_dRedLaserExternalPowerUpdateStatus;
                m_dGreenLaserExternalRatio = 1;
                m_dRedLaserExternalRatio = 1;

                Logger.Instance.Log((int)LDP.Info.ExternalPowerAtBeginScan
                        , "Red", string.Format("Target power = '{0:0.00}' mW, External power = '{1:0.00}' mW, Internal power = '{2:0.00}' mW"
                            , ScanParams.CurTargetPowerRed * 1000F, m_dRedLaserExternalPower * 1000F, m_dRedLaserInternalPower * 1000));

                Logger.Instance.Log((int)LDP.Info.ExternalPowerAtBeginScan
                    , "Green", string.Format("Target power is '{0:0.00}' mW, External power is '{1:0.00}' mW, Internal power = '{2:0.00}' mW"
                        , ScanParams.CurTargetPowerGreen * 1000F, m_dGreenLaserExternalPower * 1000F, m_dGreenLaserInternalPower * 1000));

                bool bExceedingRedLaserTolerance = false, bExceedingGreenLaserTolerance = false;
                // Only a shortfall below target is checked. Power above target never throws. For
                // example, a target of 0.010 W with a 0.30 limit throws when external power is
                // below 0.007 W.
                if ((ScanParams.CurTargetPowerGreen - m_dGreenLaserExternalPower) > (ScanParams.CurTargetPowerGreen * ExternalPowerToleranceLimit))
                {
                    bExceedingGreenLaserTolerance = true;
                }

                if (ScanParams.CurTargetPowerRed - m_dRedLaserExternalPower > ScanParams.CurTargetPowerRed * ExternalPowerToleranceLimit)
                {
                    bExceedingRedLaserTolerance = true;
                }
                if (bExceedingRedLaserTolerance || bExceedingGreenLaserTolerance)
                {
                    string msg = String.Empty;
                    if (bExceedingRedLaserTolerance && bExceedingGreenLaserTolerance)
                    {
                        msg = "Both Red and Green";
                    }
                    else if (bExceedingRedLaserTolerance)
                    {
                        msg = "Red";
                    }
                    else
                    {
                        msg = "Green";
                    }

                    throw new ScannerException((int)LDP.Errors.LasersMisaligned, msg);
                }

                // Updated to bring back Ext Compensation logic - From CloudIndigo Release
                // The following automatic correction only applies to normal scan 
                // No further correction for XDRLow, XDRHigh from cloudIndigo release.
                if (ScanParams.CurScanType == ScanType.SCANTYPE_NORMAL)
                {
                    // Apply external PD normalization to Green laser
                    if (ScanParams.CurTargetPowerGreen - m_dGreenLaserExternalPower > ScanParams.CurTargetPowerGreen * ExternalPowerToleranceWarning)
                    {
                        // Coefficient = 1 - 0.031 * green external power in mW. For example, 10 mW
                        // gives 0.69. With a target of 0.012 W, the external ratio is 1 + 0.69 *
                        // 0.002 / 0.010 = 1.138.
                        Double CoeffGreenLaser = 1.00f - SaturationCoeffGMultiplier * (m_dGreenLaserExternalPower * 1000);
                        m_dGreenLaserExternalRatio = 1 + (CoeffGreenLaser * (ScanParams.CurTargetPowerGreen - m_dGreenLaserExternalPower) / m_dGreenLaserExternalPower);
                        Logger.Instance.Log((int)LDP.Info.LaserPowerAdjusted
                            , "Green", string.Format("External PD normalization applied [LaserExternalRatio = {0:F3}].", m_dGreenLaserExternalRatio));
                    }

                    // Apply external PD normalization to Red laser
                    if (ScanParams.CurTargetPowerRed - m_dRedLaserExternalPower > ScanParams.CurTargetPowerRed * ExternalPowerToleranceWarning)
                    {
                        Double CoeffRedLaser = 1.00f - SaturationCoeffRMultiplier * (m_dRedLaserExternalPower * 1000);
                        m_dRedLaserExternalRatio = 1 + (CoeffRedLaser * (ScanParams.CurTargetPowerRed - m_dRedLaserExternalPower) / m_dRedLaserExternalPower);
                        Logger.Instance.Log((int)LDP.Info.LaserPowerAdjusted
                            , "Red", string.Format("External PD normalization applied [LaserExternalRatio = {0:F3}].", m_dRedLaserExternalRatio));
                    }
                }
                #region Read File Data From Disk
                if (m_ReadDataFromDisk)
                {
                    // Replay restores the scan and calibration parameters from the .scn and .cal
                    // files saved next to the .raw file. This overrides what SetScanParams set,
                    // including the intermediate folder name.
                    ManageScanParams scanParamsDeserializer = new ManageScanParams();
                    scanParamsDeserializer.DeSerializeObject(ScanParams, Globals.DspDataFileName + ".scn");
                    scanParamsDeserializer.DeSerializeObject(ScanCalibParams, Globals.DspDataFileName + ".cal");
                    m_isInitializedForScanning = true;
                    m_FirstLine = false;

                    string timeStamp;
                    // Inside this branch the read flag is always true, so the timestamp always
                    // comes from the restored parameters.
                    if (m_ReadDataFromDisk)
                    {
                        timeStamp = ScanParams.IntermediateFilePath;
                    }
                    else
                    {
                        timeStamp = Globals.TimeStamp();
                        ScanParams.IntermediateFilePath = timeStamp;
                    }


                    Directory.CreateDirectory(Globals.RawImageDir + "\\" + timeStamp);

                    RedScanFilePath = Globals.RawImageDir + "\\" + timeStamp + "\\Red.tif";
                    GreenScanFilePath = Globals.RawImageDir + "\\" + timeStamp + "\\Green.tif";

                    // Image size is computed again from the restored parameters. The 2x halving
                    // for 600/1200 resolution in SetScanParams is not repeated here.
                    m_NumImageLines = ScanParams.NumDataLines / ScanParams.NumScanPasses - Math.Abs(ScanParams.GreenLaserOffsetX);
                    m_NumImagePixels = ScanParams.NumPixelsY - Math.Abs(ScanParams.GreenLaserOffsetY);
                }
                #endregion

                #region Initialize Variables for scanning

                DataError = false;
                m_AbortedScan = false;
                FileDataRemains = true;


                // Each line is a 16-byte header followed by NumPixelsY pixels of 12 bytes each.
                // For example, 1000 pixels give 1000 * 12 + 16 = 12016 bytes per line, and the
                // 16-line buffer is then 192256 bytes.
                m_LineSize = (uint)(ScanParams.NumPixelsY * ScanPixelClass.NumberOfBytes() + LineHeaderClass.NumberOfBytes());
                // The buffer holds exactly m_NumLinesToProcess lines. RequestScanLines never asks
                // for more than that, so line offsets iLineNo * m_LineSize stay inside it.
                m_BufferSize = m_NumLinesToProcess * m_LineSize;
                m_LdpBuffer = new byte[m_BufferSize];

                // Allocate memory for only those many pixels we need.
                RedPixels = new uint[m_NumImagePixels];
                GreenPixels = new uint[m_NumImagePixels];

                //For resolution change
                RedPixels_FirstPass = new uint[RedPixels.Length];
                GreenPixels_FirstPass = new uint[GreenPixels.Length];


                ShiftedRedPixels = new uint[RedPixels.Length];
                ShiftedGreenPixels = new uint[GreenPixels.Length];

                // The receive atom fills m_LdpBuffer and sets the returned event when lines
                // arrive. GetNextLines waits on that event and resets it before parsing.
                m_LineDataAvailableSignal = m_AtomHandler.LineDataAtom.SetupForReceiving(m_LdpBuffer);

                LinesProcessed = 0;
                #endregion
                #region Setup Scan file to write the final image
                // Adjust the image for the X/Y shift
                Double initialYOffsetInPixels = 0;
                Double initialXOffsetInPixels = 0;
                if (!m_ReadDataFromDisk)
                {
                    initialYOffsetInPixels = Math.Round(ScanParams.TopLeft.Y / ScanParams.ImagePixelSizeY / 2);
                    initialXOffsetInPixels = Math.Round(ScanParams.TopLeft.X / ScanParams.ImagePixelSizeX / 2);
                }

                // The saturation values below use the gain ratio, so the default gain is set first.
                if (ScanCalibParams.RedGainRatio == 0)
                {
                    ScanCalibParams.RedGainRatio = 12;
                }
                if (ScanCalibParams.GreenGainRatio == 0)
                {
                    ScanCalibParams.GreenGainRatio = 12;
                }

                // Prepare RedChannel TIFF Header
                if (ScanParams.ChannelsToScan == ScanConfig.DyeChannelType.Red ||
                        ScanParams.ChannelsToScan == ScanConfig.DyeChannelType.RedGreen)
                {
                    // New ScanImage Header v3.1
                    redChannelHeader = new ScanImageHeader();

                    // Common Device Specifics
                    redChannelHeader.ScanTIFFType = ScanParams.TiffDynamicRange;
                    redChannelHeader.NumChannels = (uint)1;
                    redChannelHeader.ResolutionX = (uint)ScanParams.ScanResolution;
                    redChannelHeader.ResolutionY = (uint)ScanParams.ScanResolution;
                    redChannelHeader.Make = ScannerMakeInfo;
                    redChannelHeader.Model = ScannerModelInfo;
                    redChannelHeader.Software = ScanSoftwareInfo;



                    // General Scan Specifics
                    redChannelHeader.Barcode = ScanParams.Barcode;
                    redChannelHeader.XDRScanID = ScanParams.XDRScanID;
                    // Set to generic values for dual pass
                    redChannelHeader.ScanRegion = new tRegion((uint)0, (uint)0, ((uint)m_NumImagePixels * redChannelHeader.ResolutionX), ((uint)m_NumImageLines * redChannelHeader.ResolutionY));
                    redChannelHeader.NumberOfPassesPerScanLine = (uint)ScanParams.NumScanPasses;
                    redChannelHeader.Orientation = eScanOrientation.Reverse;
                    redChannelHeader.GlassThickness = ScanParams.GlassThickness;



                    // Specific Channel Headers                    
                    redChannelHeader.Channels[0] = new ChannelProperties();
                    redChannelHeader.Channels[0].channel = (uint)0;
                    redChannelHeader.Channels[0].DarkOffsetAverage = FixedPMTOffset;
                    redChannelHeader.Channels[0].DarkOffsetStDev = ScanCalibParams.RedDarkNoise;
                    redChannelHeader.Channels[0].DarkOffsetMedian = FixedPMTOffset;
                    redChannelHeader.Channels[0].DarkOffsetNumCounts = ScanCalibParams.RedNoOfPts;
                    redChannelHeader.Channels[0].Sensitivity = ScanParams.RedPMTSensitivity;
                    redChannelHeader.Channels[0].LaserPower = m_dRedLaserInternalPowerStatus;
                    redChannelHeader.Channels[0].PMTVoltage = ScanParams.RedPMTVoltage;
                    redChannelHeader.Operator = ScanParams.Operator;
                    redChannelHeader.Description = ScanParams.Description;

                    // For 16-bit TIFFs, saturation = floor((65536 - lowOffset) * gainRatio + 0.5 +
                    // 10). For example, offset 100 and gain 12 give 65436 * 12 = 785232, so
                    // saturation is 785242. 15-bit TIFFs use 65526.
                    if (ScanParams.TiffDynamicRange == ScanConfig.TiffDynamicRangeType.Tiff16bits)
                        redChannelHeader.Channels[0].SaturationValue = (uint)(Math.Floor((65536 - ScanCalibParams.RedLowOffset) * 1.0 * ScanCalibParams.RedGainRatio + 0.5 + FixedPMTOffset));
                    else //Tiff Depth 15
                        redChannelHeader.Channels[0].SaturationValue = (uint)(65526);

                    // Open Scan Document
                    redChannelScan = new ScanDocument(RedScanFilePath
                            , redChannelHeader, (uint)1, true, true);

                    // Write Header Tags
                    redChannelScan.WriteTiffHeader();

                    // Write image Size only, other tags will be written only after scan is complete, 
                    // otherwise TIFF doesn't update GUI, due to header mismatch
                    redChannelScan.WriteDirectory(0);
                }

                // Prepare GreenChannel TIFF Header
                if (ScanParams.ChannelsToScan == ScanConfig.DyeChannelType.Green ||
                      ScanParams.ChannelsToScan == ScanConfig.DyeChannelType.RedGreen)
                {
                    // New ScanImage Header v3.1
                    greenChannelHeader = new ScanImageHeader();

                    // Common Device Specifics
                    greenChannelHeader.ScanTIFFType = ScanParams.TiffDynamicRange;
                    greenChannelHeader.NumChannels = (uint)1;
                    greenChannelHeader.ResolutionX = (uint)ScanParams.ScanResolution;
                    greenChannelHeader.ResolutionY = (uint)ScanParams.ScanResolution;
                    greenChannelHeader.Make = ScannerMakeInfo;
                    greenChannelHeader.Model = ScannerModelInfo;
                    greenChannelHeader.Software = ScanSoftwareInfo;

                    // General Scan Specifics
                    greenChannelHeader.Barcode = ScanParams.Barcode;
                    greenChannelHeader.XDRScanID = ScanParams.XDRScanID;
                    // Set to generic values for dual pass
                    greenChannelHeader.ScanRegion = new tRegion((uint)0, (uint)0, ((uint)m_NumImagePixels * greenChannelHeader.ResolutionX), ((uint)m_NumImageLines * greenChannelHeader.ResolutionY));
                    greenChannelHeader.NumberOfPassesPerScanLine = (uint)ScanParams.NumScanPasses;
                    greenChannelHeader.Orientation = eScanOrientation.Reverse;
                    greenChannelHeader.GlassThickness = ScanParams.GlassThickness;

                    // Specific Channel Headers                    
                    greenChannelHeader.Channels[0] = new ChannelProperties();
                    greenChannelHeader.Channels[0].channel = (uint)1;
                    greenChannelHeader.Channels[0].DarkOffsetAverage = FixedPMTOffset;
                    greenChannelHeader.Channels[0].DarkOffsetStDev = ScanCalibParams.GreenDarkNoise;
                    greenChannelHeader.Channels[0].PMTVoltage = ScanParams.GreenPMTVoltage;
                    greenChannelHeader.Channels[0].DarkOffsetMedian = FixedPMTOffset;
                    greenChannelHeader.Channels[0].DarkOffsetNumCounts = ScanCalibParams.GreenNoOfPts;
                    greenChannelHeader.Channels[0].Sensitivity = ScanParams.GreenPMTSensitivity;
                    greenChannelHeader.Channels[0].LaserPower = m_dGreenLaserInternalPowerStatus;
                    greenChannelHeader.Operator = ScanParams.Operator;
                    greenChannelHeader.Description = ScanParams.Description;

                    if (ScanParams.TiffDynamicRange == ScanConfig.TiffDynamicRangeType.Tiff16bits)
                        greenChannelHeader.Channels[0].SaturationValue = (uint)(Math.Floor((65536 - ScanCalibParams.GreenLowOffset) * 1.0 * ScanCalibParams.GreenGainRatio + 0.5 + FixedPMTOffset));
                    else //Tiff Depth 15
                        greenChannelHeader.Channels[0].SaturationValue = (uint)(65526);


                    // Open Scan Document
                    greenChannelScan = new ScanDocument(GreenScanFilePath, greenChannelHeader, (uint)1, true, true);

                    // Write Header Tags
                    greenChannelScan.WriteTiffHeader();

                    // Write image Size only, other tags will be written only after scan is complete, 
                    // otherwise TIFF doesn't update GUI, due to header mismatch
                    greenChannelScan.WriteDirectory(0);
                }
                #endregion

                m_isInitializedForScanning = true;
                m_FirstLine = true;

                #region Default PMT Gain
                // The default gain of 12 was applied before the TIFF headers above were built, so
                // the .cal file written here also stores 12.

                //Moved here, for the creation of proper Scan.cal
                if (m_StoreDataToDisk)
                {
                    ManageScanParams scanSerializer = new ManageScanParams();
                    scanSerializer.SerializeObject(ScanParams, Globals.DspDataFileName + ".scn");
                    scanSerializer.SerializeObject(ScanCalibParams, Globals.DspDataFileName + ".cal");
                }
                #endregion
            }
            catch (ScannerException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Instance.Log((int)LDP.Errors.UnknownError, ex.Message);
                throw ex;
            }

        }

        /// <summary>
        /// Check if scan has been completed.
        /// </summary>
        public int ExpectMoreScanLines()
        {
            // Returns 1 while lines remain and the DSP reports success, 0 when done or aborted,
            // and -1 for any other DSP error. The error is logged first.
            if (LinesProcessed < ScanParams.NumDataLines &&
                Error == DAQ.ErrorCodes.NoError)
            {
                return (1);
            }
            else
            {
                if (Error == DAQ.ErrorCodes.NoError)
                {
                    return (0);
                }
                else if (Error == DAQ.ErrorCodes.ScanAborted)
                {
                    return 0;
                }
                else if (Error == DAQ.ErrorCodes.LineDataBufferFailure)
                {
                    Logger.Instance.Log((int)Error);
                }
                else
                {
                    Logger.Instance.Log((int)LDP.Errors.DSPErrorReceivedWhileScanning, Error);
                }
                return (-1);
            }
        }

        public bool ScanLinesAvailable()
        {
            return ScanLinesAvailable(true);
        }

        public bool ScanLinesAvailable(bool waitforstatus)
        {
            if (waitforstatus)
            {
                // Waits for up to two status updates of one second each. The readiness check then
                // uses the newest first/last line numbers.
                m_StatusUpdEvt.WaitOne(1000);
                m_StatusUpdEvt.WaitOne(1000);
                if (LastLineNumber - FirstLineNumber > 0)
                {
                    return true;
                }
            }
            else
            {
                // Without waiting, readiness compares the DSP's last line with the lines already
                // processed, not with FirstLineNumber.
                if (LastLineNumber - LinesProcessed > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get scanlines from DSP buffer and write to file up 
        /// </summary>
        /// 

        /********** Decide to use Left-shift or Right-shift before writing image to Disk
         * *************/
        public void DecideAndAddScanLine(bool bIsRedChannel, ref uint[] Pixels)
        {
            try
            {
                if (bIsRedChannel)
                {
                    if (ScanParams.ChannelsToScan == ScanConfig.DyeChannelType.Red ||
                            ScanParams.ChannelsToScan == ScanConfig.DyeChannelType.RedGreen)
                    {
                        // With 2x line binning, every second call for a channel is averaged with
                        // the stored first call. For example, values 100 and 301 average to 200 by
                        // integer division. Only the averaged line is written, so the TIFF gets
                        // half as many lines.
                        if (ScanParams.LineBinning == 2)
                        {
                            if (!bFirstRedPassOver) //First Pass of a line
                            {
                                // The first pass is copied because the caller reuses the same
                                // pixel arrays for the next line.
                                Pixels.CopyTo(RedPixels_FirstPass, 0);
                                bFirstRedPassOver = true;
                            }
                            else //Second Pass so Average
                            {
                                //No Shift
                                for (int i = 0; i < m_NumImagePixels; i++)
                                {
                                    Pixels[i] = (Pixels[i] + RedPixels_FirstPass[i]) / 2;
                                }

                                redChannelScan.AddScanline(0, redChannelScanLineNo++, Pixels);
                                bFirstRedPassOver = false;
                            }
                        }
                        else
                        {
                            // A two-pass scan without line binning writes only lines with header
                            // direction 1. The return pass is dropped, and each image line comes
                            // from one pass.
                            if (ScanParams.NumScanPasses == 2)
                            {
                                if (LineHeader.LineDirection == 1 && ScanParams.LineBinning == 1)
                                {
                                    redChannelScan.AddScanline(0, redChannelScanLineNo++, Pixels);
                                }
                            }
                            else
                            {
                                redChannelScan.AddScanline(0, redChannelScanLineNo++, Pixels);
                            }
                        }
                    }
                    else
                    {
                        // Skip writing to the Red channel TIFF
                        redChannelScanLineNo++;
                    }
                }
                else
                {
                    if (ScanParams.ChannelsToScan == ScanConfig.DyeChannelType.Green ||
                            ScanParams.ChannelsToScan == ScanConfig.DyeChannelType.RedGreen)
                    {
                        if (ScanParams.LineBinning == 2)
                        {
                            if (!bFirstGreenPassOver) //First Pass of a line
                            {
                                Pixels.CopyTo(GreenPixels_FirstPass, 0);
                                bFirstGreenPassOver = true;
                            }
                            else //Second Pass so Average
                            {
                                //No Shift
                                for (int i = 0; i < m_NumImagePixels; i++)
                                {
                                    Pixels[i] = (Pixels[i] + GreenPixels_FirstPass[i]) / 2;
                                }

                                greenChannelScan.AddScanline(0, greenChannelScanLineNo++, Pixels);
                                bFirstGreenPassOver = false;
                            }
                        }
                        else
                        {
                            if (ScanParams.NumScanPasses == 2)
                            {
                                if (LineHeader.LineDirection == 1 && ScanParams.LineBinning == 1)
                                {
                                    greenChannelScan.AddScanline(0, greenChannelScanLineNo++, Pixels);
                                }
                            }
                            else
                            {
                                greenChannelScan.AddScanline(0, greenChannelScanLineNo++, Pixels);
                            }
                        }
                    }
                    else
                    {
                        // Skip writing to the Green channel TIFF
                        greenChannelScanLineNo++;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Log((int)LDP.Errors.UnknownError, e.Message);
            }
        }

        /// <summary>
        /// To calculate running average (within check of say 32 scan lines) of the laser power. Avg is to used to adjust the 
        /// laser power by applying the ratio for next line!!
        /// </summary>
        /// 
        public void CalculateRedLaserAverage(int bBytePosition, Int32 nMaxScanLines, int nNoScanlinesToAverage, int LineDirection, ref Double redLaserRatio)
        {
            try
            {
                // The per-line ratio is the mean of per-pixel ratios over all NumPixelsY pixels.
                // Pixels with a zero power count add 0 but still count in the divisor, which pulls
                // the mean down.
                redLaserRatio = 0;
                ScanPixelClass ScanPixel = new ScanPixelClass();
                for (int iPixel = 0; iPixel < ScanParams.NumPixelsY; iPixel++)
                {
                    Double RatioinstantCorrection = 0;
                    // The position advances in the line's direction. A reverse line is read from
                    // its last pixel back, matching the main pixel loop.
                    bBytePosition = ScanPixel.ToClass(m_LdpBuffer, bBytePosition, LineDirection);

                    // Average even when there is one sample
                    if (ScanPixel.RedLaserPower != 0)
                    {
                        //Calculate Ext Power in Watts
                        Double dExtRedPower_W = ((Double)ScanPixel.RedLaserPower / ScanParams.RedFullScaleCounts *
                                                (ScanParams.RedExternalPowerFullScale - ScanParams.RedExternalPowerOffset)) +
                                                ScanParams.RedExternalPowerOffset;
                        //Calcualte Coeff using current laser powr status
                        double CoeffRedLaser = 1.00f - SaturationCoeffRMultiplier * (dExtRedPower_W * 1000);

                        //Adjust TargetPower to exclude Coeff. correction for Trget Pwr. in coming lines.						
                        RatioinstantCorrection = 1 + ((double)CoeffRedLaser * (ScanParams.CurTargetPowerRed - dExtRedPower_W) / dExtRedPower_W);
                    }

                    redLaserRatio += RatioinstantCorrection;

                }
                // Calculate average ratio for every line
                redLaserRatio /= ScanParams.NumPixelsY;
                // Make sure  NumberOfScanlineForCorrection is at least 1
                if (ScanParams.CorrectRedLaserPowerBy == ScanConfig.eLaserCorrectionOptions.ePerFewScanlines && m_NoOfScanLinesForLaserCorrection > 1)
                {
                    // Enqueue the correction values in computed scanlines

                    // Check what we have in the queue
                    if (m_RedLaserCorrectionValues.Count == 0)
                    {
                        // populate the queue for the first time
                        for (int i = 0; i < m_NoOfScanLinesForLaserCorrection; i++)
                        {
                            m_RedLaserCorrectionValues.Enqueue(redLaserRatio);
                        }
                    }
                    else
                    {
                        // The queue is already populated, de-queue the top value and enqueue the current correction value
                        m_RedLaserCorrectionValues.Dequeue();
                        m_RedLaserCorrectionValues.Enqueue(redLaserRatio);
                    }
                }
                // Check the option is to adjust the power per - Average Value of Lines
                if (ScanParams.CorrectRedLaserPowerBy == ScanConfig.eLaserCorrectionOptions.ePerFewScanlines && m_NoOfScanLinesForLaserCorrection > 1)
                {
                    redLaserRatio = 0; // clear off the trash
                    // This reads exactly N entries. It depends on the queue holding N values,
                    // which the fill step above ensures.
                    for (int i = 0; i < m_NoOfScanLinesForLaserCorrection; i++)
                    {
                        // Compute the average
                        redLaserRatio += (Double)m_RedLaserCorrectionValues.ToArray().GetValue(i);
                    }
                    redLaserRatio = redLaserRatio / m_NoOfScanLinesForLaserCorrection;
                }
            }
            catch (Exception e)
            {
                // Any failure gives a ratio of 1, so the line is written without laser correction
                // instead of stopping the scan.
                redLaserRatio = 1; // set default value in case of exception
                Logger.Instance.Log((int)LDP.Errors.LaserPowerCorrectionError, ScanParams.CorrectRedLaserPowerBy, m_NoOfScanLinesForLaserCorrection, e.Message);
            }
        }

        public void CalculateGreenLaserAverage(int bBytePosition, Int32 nMaxScanLines, int nNoScanlinesToAverage, int LineDirection, ref Double greenLaserRatioFinal)
        {
            try
            {
                Double greenLaserRatio_1 = 0;
                ScanPixelClass ScanPixel = new ScanPixelClass();
                for (int iPixel = 0; iPixel < ScanParams.NumPixelsY; iPixel++)
                {
                    Double RatioinstantCorrection = 0;
                    bBytePosition = ScanPixel.ToClass(m_LdpBuffer, bBytePosition, LineDirection);

                    // Average even when there is one sample
                    if (ScanPixel.GreenLaserPower != 0)
                    {
                        //Calculate Ext Power in Watts
                        Double dExtGreenPower_W = (ScanPixel.GreenLaserPower / ScanParams.GreenFullScaleCounts *
                                                (ScanParams.GreenExternalPowerFullScale - ScanParams.GreenExternalPowerOffset)) +
                                                ScanParams.GreenExternalPowerOffset;

                        //Calcualte Coeff using current laser powr status
                        double CoeffGreenLaser = 1.00f - SaturationCoeffGMultiplier * (dExtGreenPower_W * 1000);

                        //Adjust TargetPower to exclude Coeff. correction for Trget Pwr. in coming lines.						
                        RatioinstantCorrection = 1 + ((double)CoeffGreenLaser * (ScanParams.CurTargetPowerGreen - dExtGreenPower_W) / dExtGreenPower_W);
                    }
                    greenLaserRatio_1 += RatioinstantCorrection;
                }

                // Average the adjustment value per line
                greenLaserRatio_1 /= ScanParams.NumPixelsY;

                // Check if the option is set to adjust the power per - Average Value of Lines
                if (ScanParams.CorrectGreenLaserPowerBy == ScanConfig.eLaserCorrectionOptions.ePerFewScanlines && m_NoOfScanLinesForLaserCorrection > 1)
                {
                    // Enqueue the correction values in computed scanlines
                    if (m_GreenLaserCorrectionValues.Count > m_NoOfScanLinesForLaserCorrection)
                    {
                        // The queue is exceeding the max value per user... remove the oldest value
                        m_GreenLaserCorrectionValues.Dequeue();
                    }
                    m_GreenLaserCorrectionValues.Enqueue(greenLaserRatio_1);
                }

                // Check if the option is to adjust the power per - the average the correction values
                if (ScanParams.CorrectGreenLaserPowerBy == ScanConfig.eLaserCorrectionOptions.ePerFewScanlines && m_NoOfScanLinesForLaserCorrection > 1)
                {
                    // Compute the average
                    greenLaserRatio_1 = 0;
                    Double[] gArr = m_GreenLaserCorrectionValues.ToArray();
                    for (int i = 0; i < m_GreenLaserCorrectionValues.Count; i++)
                    {
                        greenLaserRatio_1 += (Double)gArr[i];
                    }
                    // The divisor is the current queue count, not N. Early lines are averaged over
                    // fewer samples.
                    greenLaserRatio_1 /= m_GreenLaserCorrectionValues.Count;
                }
                // Return the computed average value to the caller
                greenLaserRatioFinal = greenLaserRatio_1;
            }
            catch (Exception e)
            {
                // set default value in case of exception
                greenLaserRatioFinal = 1;
                Logger.Instance.Log((int)LDP.Errors.LaserPowerCorrectionError, ScanParams.CorrectGreenLaserPowerBy, m_NoOfScanLinesForLaserCorrection, e.Message);
            }
        }

        /// <summary>
        /// Main Line Data Processor Routine
        /// </summary>
        public void GetNextLines()
        {
            // Replay mode ends the scan itself once the file is used up. Live mode relies on the
            // caller polling ExpectMoreScanLines.
            if (m_ReadDataFromDisk)
            {
                if (!FileDataRemains)
                {
                    EndScan();
                    return;
                }
            }

            int scanLinesRequested = RequestScanLines();

            if (m_ReadDataFromDisk)
            {
                long fileLength = DspPixelFile.Length;
                long alreadyRead = m_LineSize * LinesProcessed;
                // The read offset comes from LinesProcessed rather than the stream position. Every
                // line counted as processed must therefore be one line read from the file.
                if (alreadyRead + (scanLinesRequested * m_LineSize) >= fileLength)
                {
                    // Integer division drops a trailing partial line. For example, with 12016-byte
                    // lines and 30000 bytes left, 2 lines are read and the last 5968 bytes are
                    // ignored.
                    scanLinesRequested = (int)(fileLength - alreadyRead) / (int)m_LineSize;
                    // Once the file end is reached, the next call to GetNextLines ends the scan at
                    // its first check.
                    FileDataRemains = false;
                    if (scanLinesRequested <= 0)
                    {
                        EndScan();
                        return;
                    }
                }
                DspPixelFile.Read(m_LdpBuffer, 0, scanLinesRequested * (int)m_LineSize);

                // In replay mode no DSP transfer happens, so the event is set here after the file
                // read. The wait below then returns at once.
                m_LineDataAvailableSignal.Set();

            }

            // The timeout is ScannerTimeOut.Instance.LineData times 100000 milliseconds. If it
            // expires, the failure is logged and the scan is aborted.
            if (m_LineDataAvailableSignal.WaitOne((int)(ScannerTimeOut.Instance.LineData * 100000)))
            {
                // For the default option - Instant laser power correction and Readup laser power
                double greenLaserRatio = 1.00f;
                double redLaserRatio = 1.00f;

                m_LineDataAvailableSignal.Reset();
                int bBytesInPosition = 0;

                #region Process lines received
                for (int iLineNo = 0; iLineNo < scanLinesRequested; iLineNo++)
                {
                    // Both pixel buffers are zeroed for every line. Image pixels that no source
                    // pixel reaches (dropped by the Y offset, or a rejected line) are written as
                    // 0.
                    Array.Clear(RedPixels, 0, RedPixels.Length);
                    Array.Clear(GreenPixels, 0, GreenPixels.Length);
                    // Each line starts at a fixed offset of iLineNo * m_LineSize, so one bad
                    // header cannot shift the parsing of the lines after it.
                    bBytesInPosition = iLineNo * (int)m_LineSize;

                    // Lines beyond NumDataLines stop processing of the whole batch. Lines after
                    // this one in the buffer are neither stored nor written.
                    if (LinesProcessed >= ScanParams.NumDataLines)
                    {
                        Logger.Instance.Log((int)LDP.Errors.TooManyScanLines, ScanParams.NumDataLines);
                        return;
                    }


                    // The raw bytes are stored before the header is checked, so a recording keeps
                    // bad lines exactly as received. Replay then goes through the same checks.
                    if (m_StoreDataToDisk && DspPixelFile != null)
                    {            // Write the line that was just received to disk.
                        DspPixelFile.Write(m_LdpBuffer, (int)(m_LineSize * iLineNo), (int)m_LineSize);
                    }

                    // Get Line Header
                    bBytesInPosition = LineHeader.ToClass(m_LdpBuffer, bBytesInPosition, m_FirstLine);
                    // Only the first parsed line after BeginScan, or after a bad header, starts
                    // the direction alternation at 1.
                    m_FirstLine = false;

                    // Check if Received Line height is okay
                    if (bBytesInPosition == -1)
                    {
                        // After a header without the magic word, the next line restarts the
                        // direction at 1, because the alternation state cannot be trusted.
                        m_FirstLine = true;
                        DataError = true;
                        Logger.Instance.Log((int)LDP.Errors.InvalidScanLineHeader, LinesProcessed);
                    }
                    else if ((int)LineHeader.PixelsPerLine != ScanParams.NumPixelsY)
                    {
                        DataError = true;
                        Logger.Instance.Log((int)LDP.Errors.InvalidScanLineHeaderIncorrectNumPixels, LinesProcessed, ScanParams.NumPixelsY, LineHeader.PixelsPerLine);
                    }
                    else if (LinesProcessed != (int)LineHeader.LineNumber)
                    {
                        // Non-Critical error  will lost only 1 scanline.
                        Logger.Instance.Log((int)LDP.Errors.InvalidScanLineHeaderIncorrectLineNumber, LinesProcessed, LineHeader.LineNumber);
                    }
                    else
                    {
                        // Perfect condition... continue with scan processing
                        if (ScanParams.CorrectGreenLaserPowerBy == Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.eLaserCorrectionOptions.ePerScanline)
                        {
                            // NoRunningAverage and RunningAverage both average the per-pixel laser
                            // ratio over one line. Only RunningAverage then also averages across
                            // recent lines.
                            CalculateGreenLaserAverage(bBytesInPosition, scanLinesRequested, 1, LineHeader.LineDirection, ref greenLaserRatio);
                        }
                        else if (ScanParams.CorrectGreenLaserPowerBy == Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.eLaserCorrectionOptions.ePerFewScanlines)
                        {
                            CalculateGreenLaserAverage(bBytesInPosition, scanLinesRequested, m_NoOfScanLinesForLaserCorrection, LineHeader.LineDirection, ref greenLaserRatio);
                        }
                        else if (ScanParams.CorrectGreenLaserPowerBy == Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.eLaserCorrectionOptions.eUniformCorrection)
                        {
                            Double CoeffGreenLaser;
                            // The instantaneous option uses the internal laser power snapshot
                            // taken in BeginScan, so it gives the same ratio for every line of the
                            // scan.
                            CoeffGreenLaser = 1.00f - SaturationCoeffGMultiplier * (m_dGreenLaserInternalPower * 1000);
                            // Default case - adjust the power per-line, based the correspoding scan-line
                            greenLaserRatio = 1 + ((double)CoeffGreenLaser * (ScanParams.CurTargetPowerGreen - m_dGreenLaserInternalPower) / m_dGreenLaserInternalPower);
                        }
                        else if (ScanParams.CorrectGreenLaserPowerBy == Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.eLaserCorrectionOptions.eNoCorrection)
                        {
                            // No adjustment of power at the scan line level
                            greenLaserRatio = 1;
                        }



                        // Get the Red Channel Ratio
                        if (ScanParams.CorrectRedLaserPowerBy == Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.eLaserCorrectionOptions.ePerScanline)
                        {
                            CalculateRedLaserAverage(bBytesInPosition, scanLinesRequested, 1, LineHeader.LineDirection, ref redLaserRatio);
                        }
                        else if (ScanParams.CorrectRedLaserPowerBy == Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.eLaserCorrectionOptions.ePerFewScanlines)
                        {
                            CalculateRedLaserAverage(bBytesInPosition, scanLinesRequested, m_NoOfScanLinesForLaserCorrection, LineHeader.LineDirection, ref redLaserRatio);
                        }
                        else if (ScanParams.CorrectRedLaserPowerBy == Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.eLaserCorrectionOptions.eUniformCorrection)
                        {
                            Double CoeffRedLaser;
                            CoeffRedLaser = 1.00f - SaturationCoeffRMultiplier * (m_dRedLaserInternalPower * 1000);
                            // Default case - adjust the power per-line, based the correspoding scan-line
                            redLaserRatio = 1 + ((double)CoeffRedLaser * (ScanParams.CurTargetPowerRed - m_dRedLaserInternalPower) / m_dRedLaserInternalPower);
                        }
                        else if (ScanParams.CorrectRedLaserPowerBy == Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.eLaserCorrectionOptions.eNoCorrection)
                        {
                            // No adjustment of power at the scan line level
                            redLaserRatio = 1;
                        }

                        // External PD normalization - applies on top of the instant, readup and running average option
                        greenLaserRatio = greenLaserRatio * m_dGreenLaserExternalRatio;
                        redLaserRatio = redLaserRatio * m_dRedLaserExternalRatio;


                        // Pixels are read from the position just after the header. For reverse
                        // lines that position is the last pixel in the buffer, and reading walks
                        // backwards.
                        for (int iPixel = 0; iPixel < ScanParams.NumPixelsY; iPixel++)
                        {
                            // extract pixel values (in Raw units from DSPTest..., some calculations pending on our side)
                            bBytesInPosition = ScanPixel.ToClass(m_LdpBuffer, bBytesInPosition, LineHeader.LineDirection);

                            // No more than region of interest needs to be written
                            Int32 computedPixelValue = 0;


                            // LRC

                            //New Laser correction code (CloudIndigo)

                            #region =Adjust Laser Power Correction if needed
                            if (ScanParams.CorrectRedLaserPowerBy == Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.eLaserCorrectionOptions.ePerPixel)
                            {
                                // The Pixel option replaces the ratio per pixel, so the external
                                // factor applied above does not reach these pixels. A pixel with a
                                // zero power count keeps the ratio of the previous pixel.
                                if (ScanPixel.RedLaserPower != 0)
                                {
                                    //Calculate Ext Power in Watts
                                    Double dExtRedPower_W = ((Double)ScanPixel.RedLaserPower / ScanParams.RedFullScaleCounts *
                                                            (ScanParams.RedExternalPowerFullScale - ScanParams.RedExternalPowerOffset)) +
                                                            ScanParams.RedExternalPowerOffset;
                                    //Calcualte Coeff using current laser powr status
                                    double CoeffRedLaser = 1.00f - SaturationCoeffRMultiplier * (dExtRedPower_W * 1000);

                                    //Adjust TargetPower to exclude Coeff. correction for Trget Pwr. in coming lines.						
                                    redLaserRatio = 1 + (CoeffRedLaser * (ScanParams.CurTargetPowerRed - dExtRedPower_W) / dExtRedPower_W);
                                }
                            }

                            if (ScanParams.CorrectGreenLaserPowerBy == Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.eLaserCorrectionOptions.ePerPixel)
                            {
                                if (ScanPixel.GreenLaserPower != 0)
                                {
                                    //Calculate Ext Power in Watts
                                    Double dExtGreenPower_W = (((Double)ScanPixel.GreenLaserPower / ScanParams.GreenFullScaleCounts *
                                                            (ScanParams.GreenExternalPowerFullScale - ScanParams.GreenExternalPowerOffset)) +
                                                            ScanParams.GreenExternalPowerOffset);
                                    //Calcualte Coeff using current laser powr status
                                    double CoeffGreenLaser = 1.00f - SaturationCoeffGMultiplier * (dExtGreenPower_W * 1000);

                                    //Adjust TargetPower to exclude Coeff. correction for Taget Pwr. in coming lines.						
                                    greenLaserRatio = 1 + (CoeffGreenLaser * (ScanParams.CurTargetPowerGreen - dExtGreenPower_W) / dExtGreenPower_W);
                                }
                            }

                            #endregion

                            if (ScanParams.GreenLaserOffsetY >= 0)
                            {
                                int ssIndex;
                                // For a non-negative Y offset, red is the reference channel and
                                // keeps its source index.
                                int redPMTIndex = iPixel; //No diff for Y-shift

                                //LowParallelIndex corresponds to Green Laser
                                ssIndex = (int)iPixel - ScanParams.GreenLaserOffsetY;
                                // A non-negative Y offset shifts green against red: green source
                                // pixel i goes to image pixel i - offset. The first
                                // GreenLaserOffsetY green pixels are dropped, and indexes past the
                                // image width are dropped for both channels.
                                if (ssIndex >= 0 && (ssIndex / ScanParams.PixelBinning) < m_NumImagePixels)
                                {
                                    if (ScanPixel.UseHighGreenGain)
                                    {
                                        // Pixel value = floor((4 * counts - offset * samples) *
                                        // laserRatio / samples + 0.5) + 10. For example, counts
                                        // 1000, offset 100, 4 samples and ratio 1 give (4000 -
                                        // 400) / 4 = 900, so 900 + 0.5 + 10 floors to 910. The
                                        // +0.5 rounds, and the fixed 10 keeps dark pixels above
                                        // zero.
                                        computedPixelValue = (int)Math.Floor(((4 * ScanPixel.GreenRawCounts) -
                                            (ScanCalibParams.GreenHighOffset * ScanPixel.NumSamples)) * greenLaserRatio / ScanPixel.NumSamples + 0.5 + FixedPMTOffset);

                                        if (ScanParams.PixelBinning == 2)
                                        {
                                            // With 2x pixel binning, two source pixels share one
                                            // output slot. An even index (ssIndex 4) stores its
                                            // value at slot 2. The following odd index (ssIndex 5)
                                            // adds into slot (5 + 1) / 2 - 1 = 2 and halves,
                                            // giving the mean of the pair.
                                            if ((ssIndex + 1) % 2 == 0) // Odd Index for Orignal C++ program which using C style (ssIndext>=0)
                                            {
                                                // A non-positive value is not added. The slot is
                                                // still halved, so the pair's mean then counts the
                                                // missing pixel as zero.
                                                if (computedPixelValue > 0)
                                                {
                                                    GreenPixels[(ssIndex + 1) / 2 - 1] += (uint)computedPixelValue;
                                                    GreenPixels[(ssIndex + 1) / 2 - 1] /= 2;
                                                }
                                                else
                                                    GreenPixels[(ssIndex + 1) / 2 - 1] /= 2;
                                            }
                                            else //even index
                                            {
                                                if (computedPixelValue > 0)
                                                    GreenPixels[(ssIndex + 1) / 2] = (uint)computedPixelValue;
                                                else
                                                    GreenPixels[(ssIndex + 1) / 2] = 0;
                                            }
                                        }
                                        else
                                        {
                                            // Values at or below zero are written as 0, because
                                            // the image buffer is unsigned.
                                            if (computedPixelValue > 0)
                                                GreenPixels[ssIndex] = (uint)computedPixelValue;
                                            else
                                                GreenPixels[ssIndex] = 0;
                                        }
                                    }
                                    else
                                    {
                                        // The low-gain path uses the same formula with the low
                                        // offset, then multiplies by the gain ratio. For example,
                                        // counts 1000, offset 100, 4 samples, ratio 1 and gain 12
                                        // give 900 * 12 = 10800, so the pixel is 10810.
                                        computedPixelValue = (int)Math.Floor(((4 * ScanPixel.GreenRawCounts) -
                                            (ScanCalibParams.GreenLowOffset * ScanPixel.NumSamples)) * greenLaserRatio * ScanCalibParams.GreenGainRatio / ScanPixel.NumSamples + 0.5 + FixedPMTOffset);

                                        if (ScanParams.PixelBinning == 2)
                                        {
                                            if ((ssIndex + 1) % 2 == 0)
                                            {
                                                if (computedPixelValue > 0)
                                                {
                                                    GreenPixels[(ssIndex + 1) / 2 - 1] += (uint)computedPixelValue;
                                                    GreenPixels[(ssIndex + 1) / 2 - 1] /= 2;
                                                }
                                                else
                                                    GreenPixels[(ssIndex + 1) / 2 - 1] /= 2;
                                            }
                                            else
                                            {
                                                if (computedPixelValue > 0)
                                                {
                                                    GreenPixels[(ssIndex + 1) / 2] = (uint)computedPixelValue;
                                                }
                                                else
                                                    GreenPixels[(ssIndex + 1) / 2] = 0;
                                            }
                                        }
                                        else
                                        {
                                            if (computedPixelValue > 0)
                                                GreenPixels[ssIndex] = (uint)computedPixelValue;
                                            else
                                                GreenPixels[ssIndex] = 0;
                                        }
                                    }
                                }

                                //HighParallelIndex corresponds to Red Laser
                                if (redPMTIndex / ScanParams.PixelBinning < m_NumImagePixels)
                                {
                                    if (ScanPixel.UseHighRedGain)
                                    {
                                        computedPixelValue = (int)Math.Floor(((4 * ScanPixel.RedRawCounts) -
                                            (ScanCalibParams.RedHighOffset * ScanPixel.NumSamples)) * redLaserRatio / ScanPixel.NumSamples + 0.5 + FixedPMTOffset);
                                        if (ScanParams.PixelBinning == 2)
                                        {
                                            if ((redPMTIndex + 1) % 2 == 0)
                                            {
                                                if (computedPixelValue > 0)
                                                {
                                                    RedPixels[(redPMTIndex + 1) / 2 - 1] += (uint)computedPixelValue;
                                                    RedPixels[(redPMTIndex + 1) / 2 - 1] /= 2;
                                                }
                                                else
                                                    RedPixels[(redPMTIndex + 1) / 2 - 1] /= 2;
                                            }
                                            else
                                            {
                                                if (computedPixelValue > 0)
                                                {
                                                    RedPixels[(redPMTIndex + 1) / 2] = (uint)computedPixelValue;
                                                }
                                                else
                                                    RedPixels[(redPMTIndex + 1) / 2] = 0;
                                            }
                                        }
                                        else
                                        {
                                            if (computedPixelValue > 0)
                                                RedPixels[redPMTIndex] = (uint)computedPixelValue;
                                            else
                                                RedPixels[redPMTIndex] = 0;
                                        }
                                    }
                                    else
                                    {
                                        computedPixelValue = (int)Math.Floor(((4 * ScanPixel.RedRawCounts) -
                                            (ScanCalibParams.RedLowOffset * ScanPixel.NumSamples)) * redLaserRatio * ScanCalibParams.RedGainRatio / ScanPixel.NumSamples + 0.5 + FixedPMTOffset);
                                        if (ScanParams.PixelBinning == 2)
                                        {
                                            if ((redPMTIndex + 1) % 2 == 0)
                                            {
                                                if (computedPixelValue > 0)
                                                {
                                                    RedPixels[(redPMTIndex + 1) / 2 - 1] += (uint)computedPixelValue;
                                                    RedPixels[(redPMTIndex + 1) / 2 - 1] /= 2;
                                                }
                                                else
                                                    RedPixels[(redPMTIndex + 1) / 2 - 1] /= 2;
                                            }
                                            else
                                            {
                                                if (computedPixelValue > 0)
                                                {
                                                    RedPixels[(redPMTIndex + 1) / 2] = (uint)computedPixelValue;
                                                }
                                                else
                                                    RedPixels[(redPMTIndex + 1) / 2] = 0;
                                            }
                                        }
                                        else
                                        {
                                            if (computedPixelValue > 0)
                                                RedPixels[redPMTIndex] = (uint)computedPixelValue;
                                            else
                                                RedPixels[redPMTIndex] = 0;
                                        }
                                    }
                                }
                            }// For +  Offset Value;
                            else
                            {
                                int ssIndex;
                                int redPMTIndex = iPixel; //No diff for Y-shift


                                //HighParallelIndex corresponds to Red Laser, for Positive -Offset, upper
                                redPMTIndex = (int)iPixel + ScanParams.GreenLaserOffsetY;
                                if (redPMTIndex >= 0 && (redPMTIndex / ScanParams.PixelBinning) < m_NumImagePixels)
                                {
                                    if (ScanPixel.UseHighRedGain)
                                    {
                                        computedPixelValue = (int)Math.Floor(((4 * ScanPixel.RedRawCounts) -
                                            (ScanCalibParams.RedHighOffset * ScanPixel.NumSamples)) * redLaserRatio / ScanPixel.NumSamples + 0.5 + FixedPMTOffset);

                                        if (ScanParams.PixelBinning == 2)
                                        {
                                            if ((redPMTIndex + 1) % 2 == 0) // Odd Index for Orignal C++ program which using C style (RedPMTIndex>=0)
                                            {
                                                if (computedPixelValue > 0)
                                                {
                                                    RedPixels[(redPMTIndex + 1) / 2 - 1] += (uint)computedPixelValue;
                                                    RedPixels[(redPMTIndex + 1) / 2 - 1] /= 2;
                                                }
                                                else
                                                    RedPixels[(redPMTIndex + 1) / 2 - 1] /= 2;
                                            }
                                            else //even index
                                            {
                                                if (computedPixelValue > 0)
                                                    RedPixels[(redPMTIndex + 1) / 2] = (uint)computedPixelValue;
                                                else
                                                    RedPixels[(redPMTIndex + 1) / 2] = 0;
                                            }
                                        }
                                        else
                                        {
                                            if (computedPixelValue > 0)
                                                RedPixels[redPMTIndex] = (uint)computedPixelValue;
                                            else
                                                RedPixels[redPMTIndex] = 0;
                                        }
                                    }
                                    else
                                    {
                                        computedPixelValue = (int)Math.Floor(((4 * ScanPixel.RedRawCounts) -
                                            (ScanCalibParams.RedLowOffset * ScanPixel.NumSamples)) * redLaserRatio * ScanCalibParams.RedGainRatio / ScanPixel.NumSamples + 0.5 + FixedPMTOffset);

                                        if (ScanParams.PixelBinning == 2)
                                        {
                                            if ((redPMTIndex + 1) % 2 == 0)
                                            {
                                                if (computedPixelValue > 0)
                                                {
                                                    RedPixels[(redPMTIndex + 1) / 2 - 1] += (uint)computedPixelValue;
                                                    RedPixels[(redPMTIndex + 1) / 2 - 1] /= 2;
                                                }
                                                else
                                                    RedPixels[(redPMTIndex + 1) / 2 - 1] /= 2;
                                            }
                                            else
                                            {
                                                if (computedPixelValue > 0)
                                                {
                                                    RedPixels[(redPMTIndex + 1) / 2] = (uint)computedPixelValue;
                                                }
                                                else
                                                    RedPixels[(redPMTIndex + 1) / 2] = 0;
                                            }
                                        }
                                        else
                                        {
                                            if (computedPixelValue > 0)
                                                RedPixels[redPMTIndex] = (uint)computedPixelValue;
                                            else
                                                RedPixels[redPMTIndex] = 0;
                                        }
                                    }
                                }

                                //LowParallelIndex corresponds to Green Laser
                                ssIndex = (int)iPixel;
                                if (ssIndex / ScanParams.PixelBinning < m_NumImagePixels)
                                {
                                    if (ScanPixel.UseHighGreenGain)
                                    {
                                        computedPixelValue = (int)Math.Floor(((4 * ScanPixel.GreenRawCounts) -
                                            (ScanCalibParams.GreenHighOffset * ScanPixel.NumSamples)) * greenLaserRatio / ScanPixel.NumSamples + 0.5 + FixedPMTOffset);
                                        if (ScanParams.PixelBinning == 2)
                                        {
                                            if ((ssIndex + 1) % 2 == 0)
                                            {
                                                if (computedPixelValue > 0)
                                                {
                                                    GreenPixels[(ssIndex + 1) / 2 - 1] += (uint)computedPixelValue;
                                                    GreenPixels[(ssIndex + 1) / 2 - 1] /= 2;
                                                }
                                                else
                                                    GreenPixels[(ssIndex + 1) / 2 - 1] /= 2;
                                            }
                                            else
                                            {
                                                if (computedPixelValue > 0)
                                                    GreenPixels[(ssIndex + 1) / 2] = (uint)computedPixelValue;
                                                else
                                                    GreenPixels[(ssIndex + 1) / 2] = 0;
                                            }
                                        }
                                        else
                                        {
                                            if (computedPixelValue > 0)
                                                GreenPixels[ssIndex] = (uint)computedPixelValue;
                                            else
                                                GreenPixels[ssIndex] = 0;
                                        }
                                    }
                                    else
                                    {
                                        computedPixelValue = (int)Math.Floor(((4 * ScanPixel.GreenRawCounts) -
                                            (ScanCalibParams.GreenLowOffset * ScanPixel.NumSamples)) * greenLaserRatio * ScanCalibParams.GreenGainRatio / ScanPixel.NumSamples + 0.5 + FixedPMTOffset);

                                        if (ScanParams.PixelBinning == 2)
                                        {
                                            if ((ssIndex + 1) % 2 == 0)
                                            {
                                                if (computedPixelValue > 0)
                                                {
                                                    GreenPixels[(ssIndex + 1) / 2 - 1] += (uint)computedPixelValue;
                                                    GreenPixels[(ssIndex + 1) / 2 - 1] /= 2;
                                                }
                                                else
                                                    GreenPixels[(ssIndex + 1) / 2 - 1] /= 2;
                                            }
                                            else
                                            {
                                                if (computedPixelValue > 0)
                                                {
                                                    GreenPixels[(ssIndex + 1) / 2] = (uint)computedPixelValue;
                                                }
                                                else
                                                    GreenPixels[(ssIndex + 1) / 2] = 0;
                                            }
                                        }
                                        else
                                        {
                                            if (computedPixelValue > 0)
                                                GreenPixels[ssIndex] = (uint)computedPixelValue;
                                            else
                                                GreenPixels[ssIndex] = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }


                    // The X offset delays one channel by whole lines. With a non-negative offset,
                    // green is written only while the green TIFF line count is below
                    // m_NumImageLines. Red is always written up to m_NumImageLines.
                    if (ScanParams.GreenLaserOffsetX >= 0)
                    {
                        if (redChannelScanLineNo - ScanParams.GreenLaserOffsetX / ScanParams.PixelBinning >= 0 && (LinesProcessed) < ScanParams.NumDataLines && greenChannelScanLineNo < m_NumImageLines)
                        {
                            // Even-numbered raw lines go through the pixel shift (GreenShift or
                            // RedShift). Odd lines are written unshifted. This offsets the two
                            // scan directions against each other.
                            if (LinesProcessed % 2 == 0)
                            {
                                LeftRightShift(GreenPixels, GreenShift, ref ShiftedGreenPixels);
                                DecideAndAddScanLine(false, ref ShiftedGreenPixels);
                            }
                            else
                            {
                                DecideAndAddScanLine(false, ref GreenPixels);
                            }
                        }

                        if (redChannelScanLineNo < m_NumImageLines)
                        {
                            if (LinesProcessed % 2 == 0)
                            {
                                LeftRightShift(RedPixels, RedShift, ref ShiftedRedPixels);
                                DecideAndAddScanLine(true, ref ShiftedRedPixels);
                            }
                            else
                            {
                                DecideAndAddScanLine(true, ref RedPixels);
                            }
                        }
                    }
                    else
                    {


                        // With a negative X offset the channel roles swap: red is gated by the
                        // offset test and green is always written up to m_NumImageLines.
                        if (greenChannelScanLineNo + ScanParams.GreenLaserOffsetX / ScanParams.PixelBinning >= 0 && (LinesProcessed) < ScanParams.NumDataLines && redChannelScanLineNo < m_NumImageLines)
                        {
                            if (LinesProcessed % 2 == 0)
                            {
                                LeftRightShift(RedPixels, RedShift, ref ShiftedRedPixels);
                                DecideAndAddScanLine(true, ref ShiftedRedPixels);
                            }
                            else
                            {
                                DecideAndAddScanLine(true, ref RedPixels);
                            }
                        }

                        if (greenChannelScanLineNo < m_NumImageLines)
                        {
                            if (LinesProcessed % 2 == 0)
                            {
                                LeftRightShift(GreenPixels, GreenShift, ref ShiftedGreenPixels);
                                DecideAndAddScanLine(false, ref ShiftedGreenPixels);
                            }
                            else
                            {
                                DecideAndAddScanLine(false, ref GreenPixels);
                            }
                        }
                    }

                    // Increment this no of lines we processed. !!! not the line number we have written Tiff output !!!!
                    LinesProcessed++;

                }
                #endregion
            }
            else
            {
                Logger.Instance.Log((int)LDP.Errors.LineDataTimeOut, LinesProcessed);
                AbortScan();
            }
        }
        /// <summary>
        /// Line shifting
        /// </summary>
        /// <param name="GeneralPixels">input red/green pixels</param>
        /// <param name="shift">shifting direction</param>
        /// <param name="ShiftedPixels">output shifted red/green pixels</param>
        public void LeftRightShift(uint[] GeneralPixels, Int32 shift, ref uint[] ShiftedPixels)
        {
            for (int i = 0; i < GeneralPixels.Length; i++)
            {
                // Source index i + shift is clamped to the edge. For example, with length 5 and
                // shift 2, output[i] = input[i + 2] for i = 0..2, and outputs 3 and 4 repeat the
                // last pixel. A negative shift repeats pixel 0 at the start.
                if (i + shift < 0) // Do not add: Positive /GeneralPixel-Length > shift >0
                {
                    // Should Add 0 value pixel insead of origin pixel
                    ShiftedPixels[i] = GeneralPixels[0];
                }
                else if (i + shift >= 0 && i + shift < GeneralPixels.Length)
                {
                    ShiftedPixels[i] = GeneralPixels[i + shift];
                }
                else if (i + shift >= GeneralPixels.Length)// Do not add: Negative /GeneralPixel-Length < shift <0
                {
                    //Should Add 0 value instead of the end pixel
                    ShiftedPixels[i] = GeneralPixels[RedPixels.Length - 1];
                }
            }
        }

        /// <summary>
        /// Get ready to End Scan and Push Some changes
        /// </summary>
        public void EndScan()
        {
            // !!!
            // FLUSH ALL BUFFERS !!!!
            // !!!
            if (m_StoreDataToDisk || m_ReadDataFromDisk)
            {
                if (DspPixelFile != null)
                {
                    DspPixelFile.Close();
                    DspPixelFile = null;
                }
            }

            // A shortfall is logged only for scans that were not aborted.
            if (LinesProcessed < ScanParams.NumDataLines && !m_AbortedScan)
            {
                Logger.Instance.Log((int)LDP.Errors.NotEnoughScanLines, ScanParams.NumDataLines, LinesProcessed);
            }

            // The receive buffer is released only once per scan, guarded by this flag, so a second
            // EndScan or AbortScan does not clean up twice.
            if (m_isInitializedForScanning)
            {
                m_LineDataAvailableSignal = null;
                m_AtomHandler.LineDataAtom.CleanUp();
                m_isInitializedForScanning = false;
            }
            if (ScanParams.ChannelsToScan == ScanConfig.DyeChannelType.Red ||
                    ScanParams.ChannelsToScan == ScanConfig.DyeChannelType.RedGreen)
            {
                redChannelScan.Close();
            }
            if (ScanParams.ChannelsToScan == ScanConfig.DyeChannelType.Green ||
                    ScanParams.ChannelsToScan == ScanConfig.DyeChannelType.RedGreen)
            {
                greenChannelScan.Close();
            }

        }

        public void AbortScan()
        {
            // !!!
            // FLUSH ALL BUFFERS !!!!
            // !!!
            if (m_StoreDataToDisk || m_ReadDataFromDisk)
            {
                if (DspPixelFile != null)
                {
                    DspPixelFile.Close();
                    DspPixelFile = null;
                }

            }
            if (m_isInitializedForScanning)
            {
                m_LineDataAvailableSignal = null;
                m_AtomHandler.LineDataAtom.CleanUp();

                // in case of aborted scan we want to remove the file.                
                if (ScanParams.ChannelsToScan == ScanConfig.DyeChannelType.Red ||
                            ScanParams.ChannelsToScan == ScanConfig.DyeChannelType.RedGreen)
                {
                    redChannelScan.Close();
                    // An aborted scan deletes its partial TIFFs after closing them.
                    File.Delete(RedScanFilePath);
                }
                if (ScanParams.ChannelsToScan == ScanConfig.DyeChannelType.Green ||
                        ScanParams.ChannelsToScan == ScanConfig.DyeChannelType.RedGreen)
                {
                    greenChannelScan.Close();

                    File.Delete(GreenScanFilePath);
                }

                m_isInitializedForScanning = false;
            }
            m_AbortedScan = true;
        }
        #endregion

        #region Row Data collection
        protected override void GetStatusUpdate()
        {
            base.GetStatusUpdate();
            // These status values are copied under m_StatusLock through the properties. The laser
            // power fields are plain assignments read by BeginScan.
            FirstLineNumber = m_MyStatus.GetIntValue((int)DAQ.LineDataBufferControl.FirstLineNumber);
            LastLineNumber = m_MyStatus.GetIntValue((int)DAQ.LineDataBufferControl.LastLineNumber);
            Mode = (DAQ.Modes)m_MyStatus.GetIntValue((int)DAQ.Mode.Mode);
            Error = (DAQ.ErrorCodes)m_MyStatus.GetIntValue((int)DAQ.Errors.LastErrorCode);
            m_dGreenLaserInternalPowerStatus = m_MyStatus.GetFloatValue((int)GreenLaser.Power.InternalPower);
            m_dRedLaserInternalPowerStatus = m_MyStatus.GetFloatValue((int)RedLaser.Power.InternalPower);
            m_dGreenLaserExternalPowerUpdateStatus = m_MyStatus.GetFloatValue((int)GreenLaser.Power.ExternalPower);
            m_dRedLaserExternalPowerUpdateStatus = m_MyStatus.GetFloatValue((int)RedLaser.Power.ExternalPower);

        }
        #endregion

        /// <summary>
        /// To keepTrack of Max no of ScanLines processed so far. To get exact no of lines to request.
        /// Keeping the no of lines to be receiver to a minimum ensures either of following cases
        /// a)just enough scanlines are transferred in response to new command to satsify endofscan condition. no additional data processing needed
        /// b) Additional Scanline processing needed
        /// 
        /// Sedond part of the Line DMA in Host-DSP Transfer is Interrupt will be generated
        /// after *every* block of memory is copied from csp side
        /// 
        /// In the case of b, the second line transfer may not be complete within that budget. This may notable be noticefiristee
        /// if systemcontroller has less load otherwise. So it is adviseble to keep the no of lines small
        /// 
        /// alternate to this is to stop dsp scanline packet processor for a short while when endof scan condition in met.
        /// that way exactly scanned number of lines can be procssed without any additional cycle overhead. this requires a new aigorithm
        /// 
        /// Linedataprocessor.Get is not called often if less no of lines are requested. and lines are transferred for longtime
        /// applicaiton may then have enough time to appy all linear transformation needed.
        /// 
        /// SO functionality becomes independant of CSP Ethernet bandwith.
        /// 
        /// The current logic first request only a few lines. and wait for ETHERNET to xfer. and repeats 
        /// After a few round of reques, the system will come into more efficent data transfer mode.
        /// but the initial os overhead could cause few additional round of inefficeint xfer.
        /// 
        /// keeping this number too small will increaseoverhead factor. too high a number will cause above problem.
        /// The optium no to use is 16.
        /// 
        /// !!!!!***NOW READ UPTO 16 LINES IF AVAILABLE***!!!!!	
        /// </summary>
        /// <returns></returns>
        private int RequestScanLines()
        {
            int moreScanLinesAvailable = (int)m_NumLinesToProcess;

            #region if(!readdatafrom disk)
            // Either way; We should always acknowledge we have read the pixels.
            if (!m_ReadDataFromDisk)
            {
                // The lines ready on the DSP are LastLineNumber - FirstLineNumber. The request is
                // capped at 16 and at the lines still needed. For example, 40 ready with 5 left
                // requests 5.
                int ScanLinesAvailable = LastLineNumber - FirstLineNumber;
                if (ScanLinesAvailable < m_NumLinesToProcess)
                {
                    moreScanLinesAvailable = ScanLinesAvailable;
                }

                // Above value will work only when dataamnager is continously
                // sending the requests for linedata lines at the maximum posible
                // rate. but in read mode from file, this may be an issue.
                if (moreScanLinesAvailable > (ScanParams.NumDataLines - LinesProcessed))
                {
                    moreScanLinesAvailable = (int)(ScanParams.NumDataLines - LinesProcessed);
                }

                // No request is sent for zero or fewer lines. The returned count is then not
                // positive, and the processing loop does nothing.
                if (moreScanLinesAvailable > 0)
                {
                    // Build the message
                    m_scanLineReq = new Command((int)DAQ.PC.PCLineDataBufferControl);
                    m_scanLineReq.AddParameter((int)DAQ.LineDataBufferControl.SendLine, moreScanLinesAvailable);
                    // The send's second argument is false.
                    m_CmdManager.Send(m_scanLineReq, false);
                }
            }
            #endregion
            return moreScanLinesAvailable;
        }


        /************************************************************************************************************/
        /* Private classes */

        //Line pixel iniformation

        /// <summary>
        /// binary representation of each line header from DSP 
        /// </summary>
        private class LineHeaderClass
        {
            // According to current alignment policy
            // boundaries are allocated addresses multiple of 4
            // data alignment
            // +--------------+---------------------------------------
            // | Item         | Alignment  Memory Padded  Total Memory
            // |---------------------------------------------------------- 
            // | MagicNumber  |  4          0              4
            // | LineNumber   |  4          0              4
            // | LineDirection|  4          0              4
            // | PixelsPerLine|  4          0              4
            // |--------------+--------------------------------- 
            // |              | Size = 16 = Sum of individual items
            //
            // But, this has been implicitly taken care, using the
            // head room in the finally allocated buffer
            //
            // Memory needed to store LineHeader with full alignment
            // +--------------+---------------------------------------
            // | Item         | Alignment    Memory Padded  Total Memory
            // |---------------------------------------------------------- 
            // | MagicNumber  |    4          0                 4
            // | LineNumber   |    4          0                 4
            // | LineDirection|    4          0                 4
            // | PixelsPerLine|    4          0                 4
            // |--------------+----------+---------------------------------
            // |              |          Size = 16 = Sum of individual items
            private static int m_HeaderSize = 4 + 4 + 4 + 4;
            // end data alignment


            private const UInt32 m_MAGICNUM = 0xff331102;

            /// <summary>
            /// Some unique no DSP is using for synchronization
            /// </summary>
            public UInt32 MagicNumber
            {
                get;
                set;
            }

            /// <summary>
            /// ScanLineNumber
            /// </summary>
            public UInt32 LineNumber
            {
                get;
                set;
            }

            /// <summary>
            /// -1 or 1
            /// </summary>
            public int LineDirection
            {
                get;
                set;
            }

            /// <summary>
            /// Number of Pixels in each line.
            /// Sanity data to double check
            /// </summary>
            public UInt32 PixelsPerLine
            {
                get;
                set;
            }


            /// <summary>
            /// Return total memory taken by this class
            /// </summary>
            /// <returns></returns>
            public static int NumberOfBytes()
            {
                // Always 16: four 4-byte words (magic, line number, a skipped word, pixels per
                // line).
                return m_HeaderSize;
            }

            /// <summary>
            /// Copy from byte steam to this class
            /// </summary>
            public int ToClass(byte[] buffer, int pos, bool firstLine)
            {
                // The magic word is read as a signed int and cast to UInt32, so 0xff331102
                // compares by bit pattern.
                MagicNumber = (UInt32)BitConverter.ToInt32(buffer, pos);
                pos += sizeof(UInt32);
                // A header without the magic word returns -1 before any other field is read.
                // LineNumber, PixelsPerLine and LineDirection then keep their values from the
                // previous line.
                if (MagicNumber != m_MAGICNUM)
                {
                    return -1;
                }
                LineNumber = BitConverter.ToUInt32(buffer, pos);
                pos += sizeof(UInt32);
                //This is to preserve alignment.
                BitConverter.ToInt32(buffer, pos);
                pos += sizeof(Int32);
                PixelsPerLine = BitConverter.ToUInt32(buffer, pos);
                pos += sizeof(UInt32);

                // Direction is not taken from the buffer. The third header word is read and
                // discarded, and the direction alternates 1, -1, 1, ... from the first line of a
                // scan or from the first line after a bad header.
                if (firstLine)
                {
                    LineDirection = 1;
                }
                else
                {
                    LineDirection = -LineDirection;
                }

                // What we really received is backward increment
                // from Host view, for reverse direction
                // So, fix at the level of reception
                // This will help early detection of Line Error
                // at appropriate place
                if (LineDirection == -1)
                {
                    // Reverse lines are stored in DSP order, so the read position jumps to the
                    // last pixel of the line. The pixel reader then walks back towards the header.
                    // For example, with 1000 pixels the jump is 999 * 12 = 11988 bytes past the
                    // header.
                    pos += ((int)PixelsPerLine - 1) * ScanPixelClass.NumberOfBytes();
                }

                return pos;
            }
        }

        /// <summary>
        /// Binary representation of pixel data to Host memory from DSP
        /// combination of low/high PMT never possible at the same time one or other 
        /// Laser Power there for every pixel
        /// </summary>
        private class ScanPixelClass
        {
            /************************************************************************************************************************************/
            /* Implicitly Paded Data to allow alignment at Runtime
             * |---------------------------------------------------------------------------
             * |                                           | Alignment | Pad bytes | Total
             * |-------------------------------------------|----------------------------
             * |ushort Red;                                |    2      |    0      |    2
             * |-------------------------------------------|----------------------------
             * |ushort GreenLaserPower;                    |    2      |    0      |    2
             * |-------------------------------------------|----------------------------
             * |UseHighRedGain(1-bit)                      |    4(b)   |    0      |    4
			 * |-------------------------------------------|---------^----------------------
			 * |RawCounts( 24-Bit of 32-bit(Padded ):
			 * |  Lower 16bit of Counts and 8-bit of NumSamples|  (4)  |    0      |    
			 * |- ----------------------------------------|    |--------|-------------
			 * |UseHighGreenGain(1-bit)                    |    4(b)   |    0      |    4
			 * |-------------------------------------------|---------^----------------|
			 * |RawCounts(24-Bit of 32bit(Padded):
			 * |  Lower 16-bit of Count and 8 bit of NumSamples |  (4)      | 0         | 
			 * |-------------------------------------------|---------------------------
			 * |  m_BytesPerPixel
			 * |  12
             * |--------------------------------------------------------------------- */
            private static int m_BytesPerPixel = (2 + 2 + 4 + 4);

            /// <summary>
            /// Raw laser power count for the red laser. Zero means no power sample, and the
            /// correction code skips pixels with a zero count.
            /// </summary>
            public UInt16 RedLaserPower
            {
                get;
                set;
            }

            public UInt16 GreenLaserPower
            {
                get;
                set;
            }

            public bool UseHighGreenGain
            {
                get;
                set;
            }

            public uint GreenRawCounts
            {
                get;
                set;
            }

            public bool UseHighRedGain
            {
                get;
                set;
            }

            public uint RedRawCounts
            {
                get;
                set;
            }

            /// <summary>
            /// Combined 14-bit value built from both channels' sample fields. The pixel formulas
            /// divide the raw counts by it.
            /// </summary>
            public UInt16 NumSamples
            {
                get;
                set;
            }

            /// <summary>
            /// Return total memory taken by this class
            /// </summary>
            /// <returns></returns>
            public static int NumberOfBytes()
            {
                // Always 12 bytes per pixel: 2 + 2 + 4 + 4.
                return m_BytesPerPixel;
            }

            /// <summary>
            /// Reads one 12-byte pixel at pos: two UInt16 laser powers, then a red and a green
            /// 32-bit count word. It returns the position of the next pixel in the given direction.
            /// </summary>
            public int ToClass(byte[] buffer, int pos, int lineDirection)
            {
                // The pixel's start is kept here because the read position moves forward 12 bytes
                // while fields are read, whatever the line direction.
                int posBindPix = pos;
                RedLaserPower = BitConverter.ToUInt16(buffer, pos);
                pos += sizeof(UInt16);
                GreenLaserPower = BitConverter.ToUInt16(buffer, pos);
                pos += sizeof(UInt16);

                RedRawCounts = BitConverter.ToUInt32(buffer, pos);
                pos += sizeof(UInt32);
                // Bit 31 of each 32-bit count word selects the gain. A clear bit means the
                // high-gain path, and a set bit means the low-gain path, which the pixel formulas
                // then scale by the gain ratio.
                UseHighRedGain = (RedRawCounts & 0x80000000) == 0;
                // The red word's 7-bit sample field (bits 24–30) is shifted right by 17, so it
                // lands in bits 7–13 of NumSamples. The green field is OR'd into bits 0–6 further
                // down. For example, a red field of 1 and a green field of 3 give NumSamples =
                // 0x80 | 3 = 131.
                NumSamples = (UInt16)((RedRawCounts & 0x7f000000) >> 17);    //Numsamples from DSP for Red Channel
                // Only the low 24 bits are kept as counts, so the gain flag and the sample field
                // never leak into the pixel value.
                RedRawCounts &= 0x00ffffff;

                GreenRawCounts = BitConverter.ToUInt32(buffer, pos);
                pos += sizeof(UInt32);
                UseHighGreenGain = (GreenRawCounts & 0x80000000) == 0;
                // Green's sample field is shifted by 24, into bits 0–6, and OR'd with red's field
                // at bits 7–13. The two fields do not overlap.
                NumSamples |= (UInt16)((GreenRawCounts & 0x7f000000) >> 24);   //Numsamples from DSP for GreenChannel
                GreenRawCounts &= 0x00ffffff;
                //Skip direction for next instruction
                return posBindPix + lineDirection * NumberOfBytes();
            }
        }
        [ScannerMethod(LogMsgBuilder = true)]
        public static void BuildLogMsgs()
        {
            const LogMsg.LogScope LDP_MAIN = LogMsg.LogScope.Subsystem;
            const LogMsg.LogLevel LDP_INFORMATION = LogMsg.LogLevel.Info;
            LogMsgs.Add(new LogMsg(LDP_INFORMATION, LDP_MAIN, (int)LDP.Errors.InvalidScanLineHeaderIncorrectDirection, "Direction Values for this scan are incorrect First line direction value is '{1}' and needs to be 1 or -1. Ignoring"));
            LogMsgs.Add(new LogMsg(LDP_INFORMATION, LDP_MAIN, (int)LDP.Errors.LineNotAvailable, "Didn't find the line available '{0}' -- retrying."));
            LogMsgs.Add(new LogMsg(LDP_INFORMATION, LDP_MAIN, (int)LDP.Errors.TooManyScanLines, "Warning: Recevied too many Scanlines only expecting '{0}'."));
            LogMsgs.Add(new LogMsg(LDP_INFORMATION, LDP_MAIN, (int)LDP.Info.LaserPowerAdjusted, "{0} Laser is misaligned: {1}", LogMsg.LogRendering.Dialog));
            LogMsgs.Add(new LogMsg(LDP_INFORMATION, LDP_MAIN, (int)LDP.Info.ExternalPowerAtBeginScan, "{0} laser power at begin of scan: {1}."));
            LogMsgs.Add(new LogMsg(LDP_INFORMATION, LDP_MAIN, (int)LDP.Info.ImageSourceFileNotFound, "Unable to find the requested image source file. Read data has been disabled."));
            LogMsgs.Add(new LogMsg(LDP_INFORMATION, LDP_MAIN, (int)LDP.Errors.ReadStoreDataFlagsConflict, "LineDataProcessor.xml has read and store data enabled. Read and store data has been disabled."));

            const LogMsg.LogLevel LDP_ERROR = LogMsg.LogLevel.Error;
            LogMsgs.Add(new LogMsg(LDP_ERROR, LDP_MAIN, (int)LDP.Errors.DSPErrorReceivedWhileScanning, "LineDataProcessor received DSP error: {0}"));
            LogMsgs.Add(new LogMsg(LDP_ERROR, LDP_MAIN, (int)DAQ.ErrorCodes.EncoderError, "Scan Failed:  EncoderError: Encoder Error detected on the last line. "));
            LogMsgs.Add(new LogMsg(LDP_ERROR, LDP_MAIN, (int)DAQ.ErrorCodes.PixelClockError, "Scan Failed:  PixelClockError: The pixel clock generated an Error. "));
            LogMsgs.Add(new LogMsg(LDP_ERROR, LDP_MAIN, (int)DAQ.ErrorCodes.LineLengthError, "Scan Failed:  LineLengthError: Number of pixels gathered in last line does not equal the expected line length. "));
            LogMsgs.Add(new LogMsg(LDP_ERROR, LDP_MAIN, (int)DAQ.ErrorCodes.LineDataBufferFailure, "Scan Failed:  The Scanner ran out of memory buffering scan lines."));
            LogMsgs.Add(new LogMsg(LDP_ERROR, LDP_MAIN, (int)DAQ.ErrorCodes.MaxSignalExceeded, "Max PMT signal Exceeded. May caused by bright slide features.  Scan aborted.", LogMsg.LogRendering.StatusBar));
            LogMsgs.Add(new LogMsg(LDP_ERROR, LDP_MAIN, (int)LDP.Errors.NotEnoughScanLines, "End scan failed: Expected '{0}' scanlines, received '{1}'."));
            LogMsgs.Add(new LogMsg(LDP_ERROR, LDP_MAIN, (int)LDP.Errors.LineDataTimeOut, "Get scan line '{0}' failed: Timed out."));
            LogMsgs.Add(new LogMsg(LDP_ERROR, LDP_MAIN, (int)LDP.Errors.InvalidScanLineHeader, "Get scan line '{0}' failed: Header did not contain magic number."));
            LogMsgs.Add(new LogMsg(LDP_ERROR, LDP_MAIN, (int)LDP.Errors.InvalidScanLineHeaderIncorrectNumPixels, "Get scan line '{0}' failed: Scan protocol pixels-per-line '{1}' did not match header value '{2}'."));
            LogMsgs.Add(new LogMsg(LDP_ERROR, LDP_MAIN, (int)LDP.Errors.InvalidScanLineHeaderIncorrectLineNumber, "Get scan line '{0}' failed: Expected line number '{0}' did not match header value '{1}'."));
            LogMsgs.Add(new LogMsg(LDP_ERROR, LDP_MAIN, (int)LDP.Errors.LaserPowerCorrectionError, "Laser power correction option '{0}' failed: No of lines used for correction {1}. Details:{2}"));
            LogMsgs.Add(new LogMsg(LDP_ERROR, LDP_MAIN, (int)LDP.Errors.UnknownError, "Unknown Error in DataCollection. ErrorDetails:{0}"));
            LogMsgs.Add(new LogMsg(LDP_ERROR, LDP_MAIN, (int)LDP.Errors.LasersMisaligned, "Begin scan failed: {0} laser external power is below the target power by more than the tolerance limit (laser misaligned)."));
            LogMsgs.Add(new LogMsg(LDP_ERROR, LDP_MAIN, (int)LDP.Errors.LaserExternalPowerError, "Laser power error detected before starting scan.", LogMsg.LogRendering.StatusBar));
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine(Utils.Prepend("ScanParams", ScanParams.ToString()));
            sb.AppendLine(Utils.Prepend("ScanCalibParams", ScanCalibParams.ToString()));

            sb.AppendLine("InternalParams,ReadDataFromDisk," + m_ReadDataFromDisk.ToString());
            sb.AppendLine("InternalParams,StoreDataToDisk," + m_StoreDataToDisk.ToString());
            sb.AppendLine("InternalParams,LaserPowerCorrectionOption," + m_GreenLaserPowerCorrectionOption.ToString());
            if (m_GreenLaserPowerCorrectionOption == Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.eLaserCorrectionOptions.ePerFewScanlines ||
                    m_RedLaserPowerCorrectionOption == Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.eLaserCorrectionOptions.ePerFewScanlines)
            {
                sb.AppendLine("InternalParams,No Of ScanLines For Laser Power Correction," + m_NoOfScanLinesForLaserCorrection.ToString());
            }

            return sb.ToString().TrimEnd();
        }

    }
}
