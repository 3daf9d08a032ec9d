/*
 * Serializable parameter classes for scan calibration, DAQ safety, scan geometry and the
 * calibration capture buffer. Each property carries a ParamCfg attribute with a short key, a
 * description and Validity.FORCED. Each ToString delegates to Utils.ParameterObjectToString, the
 * conversion ManageScanParams also uses to write these objects to files. DAQDataClass.SetUpBuffers
 * sizes its capture buffer from CalibBufferParamsClass, and DAQDataClass.OutputData passes on its
 * DecimationRate.
 */
using System;
using System.Windows;

using DPLib = Agilent.MicroArrayScanner.DataProcLib;

using LogLib=Agilent.MicroArrayScanner.LogLib;
using Util = Agilent.MicroArrayScanner.UtilLib;
using Comm = Agilent.MicroArrayScanner.CommLib;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    /// <summary>
    /// The Scan Calibration parameters are the attributes of the calibration
    /// </summary>

    [Serializable()]
    public class ScanCalibParamsClass
    {
        #region Init and Algo stuff
        /// <summary>
        /// A plain settable flag; nothing in this class sets or reads it.
        /// </summary>
        [Util.ParamCfg("VALID", "Is it a valid object", Util.Validity.FORCED)]
        public bool IsValid { get; set; }

        /// <summary>
        /// Properties in this region are doubles and are only set from outside.
        /// </summary>
        [Util.ParamCfg("RatioGG", "Gain ratio between red and green", Util.Validity.FORCED)]
        public double RedGainRatio { get; set; }
        [Util.ParamCfg("RatioAA", "Gain ratio between red and green", Util.Validity.FORCED)]
        public double GreenGainRatio { get; set; }
        [Util.ParamCfg("ROHP", "Result Of linear fit, the high-gain Offset", Util.Validity.FORCED)]
        public double RedHighOffset { get; set; }
        [Util.ParamCfg("ROLP", "Result Of linear fit, the low-gain Offset", Util.Validity.FORCED)]
        public double RedLowOffset { get; set; }
        [Util.ParamCfg("GOHP", "Result Of linear fit, the high-gain Offset", Util.Validity.FORCED)]
        public double GreenHighOffset { get; set; }
        [Util.ParamCfg("GOLP", "Result Of linear fit, the low-gain Offset", Util.Validity.FORCED)]
        public double GreenLowOffset { get; set; }
        [Util.ParamCfg("ROHN", "Result Of linear fit, the high-gain Offset", Util.Validity.FORCED)]
        public double RedHighNoise { get; set; }
        [Util.ParamCfg("ROLN", "Result Of linear fit, the low-gain Offset", Util.Validity.FORCED)]
        public double RedLowNoise { get; set; }
        [Util.ParamCfg("GOHN", "Result Of linear fit, the high-gain Offset", Util.Validity.FORCED)]
        public double GreenHighNoise { get; set; }
        [Util.ParamCfg("GOLN", "Result Of linear fit, the low-gain Offset", Util.Validity.FORCED)]
        public double GreenLowNoise { get; set; }
        [Util.ParamCfg("RODO", "Red Dark Offset", Util.Validity.FORCED)]
        public double RedDarkOffset { get; set; }
        [Util.ParamCfg("GODO", "Green Dark Offset", Util.Validity.FORCED)]
        public double GreenDarkOffset { get; set; }
        [Util.ParamCfg("RODN", "Red Dark Noise", Util.Validity.FORCED)]
        public double RedDarkNoise { get; set; }
        [Util.ParamCfg("GODN", "Green Dark Noise", Util.Validity.FORCED)]
        public double GreenDarkNoise { get; set; }
        #endregion
        #region DataStats

        /// <summary>
        /// Unsigned counts, so they cannot go negative.
        /// </summary>
        [Util.ParamCfg("RONOP", "Red no of pts used for linear fit", Util.Validity.FORCED)]
        public uint RedNoOfPts { get; set; }
        [Util.ParamCfg("GONOP", "Green no of pts used for linear fit", Util.Validity.FORCED)]
        public uint GreenNoOfPts { get; set; }

        #endregion
        /// <summary>
        /// Lists every attributed property through the shared utility.
        /// </summary>
        public override string ToString()
        {
            return Utils.ParameterObjectToString(this);
        }
    }

    /// <summary>
    /// The Safety parameters of the DAQ. The output signal from the DAQ will be clamped if it exceeds the safety limits.
    /// </summary>
    [Serializable()] 
    public class DAQSafetyParamsClass
    {
        /// <summary>
        /// Only holds the switch and limits shown here; nothing in this class applies them.
        /// </summary>
        [Util.ParamCfg("ENSF", "DAQ safety Enabled", Util.Validity.FORCED)]
        public bool Enable { get; set; }
        [Util.ParamCfg("PMAS", "PMT Max Signal", Util.Validity.FORCED)]
        public double PMTMaxSignal { get; set; }
        [Util.ParamCfg("PMMS", "PMT Max Max Signal", Util.Validity.FORCED)]
        public double PMTMaxMaxSignal { get; set; }
        [Util.ParamCfg("PTTC", "PMT Max Signal Time Constant", Util.Validity.FORCED)]
        public double PMTMaxSignalTimeConstant { get; set; }
        [Util.ParamCfg("PMTC", "PMT Max Max Signal Time Constant", Util.Validity.FORCED)]
        public double PMTMaxMaxSignalTimeConstant { get; set; }
        public override string ToString()
        {
            return Utils.ParameterObjectToString(this);
        }
    }

    /// <summary>
    /// The parameters required by the DAQ to capture the signal necessary to generate im image
    /// </summary>
    [Serializable()] 
    public class DAQScanParamsClass
    {
        /// <summary>
        /// Scan geometry: the number of lines and the number of pixels in each line.
        /// </summary>
        [Util.ParamCfg("NLIN", "No Of Scan Lines", Util.Validity.FORCED)]
        public int NumScanLines { get; set; }
        [Util.ParamCfg("NPPL", "No Of Pixels Per Line", Util.Validity.FORCED)]
        public int NumPixelsPerLine { get; set; }
        public override string ToString()
        {
            return Utils.ParameterObjectToString(this);
        }
    }

    /// <summary>
    /// The Input signal capture parameters and results of the capture
    /// </summary>
    [Serializable()] 
    public class CalibBufferParamsClass
    {
        /// <summary>
        /// At 8 bytes per sample, the default 32768 samples gives a 262144-byte capture buffer in
        /// DAQDataClass.
        /// </summary>
        [Util.ParamCfg("BFSZ", "The Buffer Size", Util.Validity.FORCED, 32768)]
        public int BufferSize { get; set; }
        /// <summary>
        /// WADE Register Value
        /// </summary>
        [Util.ParamCfg("DCTR", "The Decimation Rate", Util.Validity.FORCED, 0)]
        public int DecimationRate { get; set; }
        /// <summary>
        /// The default binning factor is 256.
        /// </summary>
        [Util.ParamCfg("BINF", "The Binning factor", Util.Validity.FORCED, 256)]
        public int BinningFactor { get; set; } // CalibDataDecimate

        /// <summary>
        /// Sets the same defaults as the attribute arguments; keep the two in step when changing
        /// either.
        /// </summary>
        public CalibBufferParamsClass()
        {
            BufferSize = 32768;
            DecimationRate = 0;
            BinningFactor = 256;
        }

        /// <summary>
        /// Gives the same string form that SerializeObject writes to file.
        /// </summary>
        public override string ToString()
        {
            return Utils.ParameterObjectToString(this);
        }
    }
}
