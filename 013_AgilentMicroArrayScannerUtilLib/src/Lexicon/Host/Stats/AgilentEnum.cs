using System;
using System.Xml.Serialization;
using System.ComponentModel;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;


namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Stats
{
    public enum Errs
    {
        ErrorCodesBase = 0x0C110000,
        [LexiconAttribute(HostError = true)]
        LoadCSVFailed
    }

    public enum PC
    {
        PCErrs = 0xC1100,
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    [TypeConverterAttribute(typeof(EnumDescriptionConverter))]
    public enum XDRRatioType
    {
        
        [System.Xml.Serialization.XmlEnumAttribute("0")]
        [DescriptionAttribute("<NoXDR>")]
        XDRNone = 0x0C040700,
        
        [System.Xml.Serialization.XmlEnumAttribute("0.05")]
        [DescriptionAttribute("0.05")]
        XDR5Percent,
        
        [System.Xml.Serialization.XmlEnumAttribute("0.10")]
        [DescriptionAttribute("0.10")]
        XDR10Percent,
        
        [System.Xml.Serialization.XmlEnumAttribute("0.20")]
        [DescriptionAttribute("0.20")]
        XDR20Percent,
        
        [System.Xml.Serialization.XmlEnumAttribute("0.50")]
        [DescriptionAttribute("0.50")]
        XDR50Percent,
        
        [System.Xml.Serialization.XmlIgnore()]
        [BrowsableAttribute(false)]
        Undefined
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    [TypeConverterAttribute(typeof(EnumDescriptionConverter))]
    public enum TiffDynamicRangeType
    {
        
        [System.Xml.Serialization.XmlEnumAttribute("16 bit")]
        [DescriptionAttribute("16 bit")]
        Tiff16bits = 0x0C040800,
        
        [System.Xml.Serialization.XmlEnumAttribute("20 bit")]
        [DescriptionAttribute("20 bit")]
        Tiff20bits,
        
        [System.Xml.Serialization.XmlIgnore()]
        [BrowsableAttribute(false)]
        Undefined
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    [TypeConverterAttribute(typeof(EnumDescriptionConverter))]
    public enum TransformType
    {

        [System.Xml.Serialization.XmlEnumAttribute("None ((1,0), (0,1))")]
        [DescriptionAttribute("None")]
        TFNone = 0x0C040900,

        [System.Xml.Serialization.XmlEnumAttribute("FlipX ((-1,0), (0,1))")]
        [DescriptionAttribute("FlipX ((-1,0), (0,1))")]
        [BrowsableAttribute(false)]
        TFFlipX,

        [System.Xml.Serialization.XmlEnumAttribute("FlipY ((1,0), (0,-1))")]
        [DescriptionAttribute("FlipY ((1,0), (0,-1))")]
        [BrowsableAttribute(false)]
        TFFlipY,

        [System.Xml.Serialization.XmlEnumAttribute("RotateL ((0,-1), (1,0))")]
        [DescriptionAttribute("RotateL ((0,-1), (1,0)")]
        [BrowsableAttribute(false)]
        TFRotateL,

        [System.Xml.Serialization.XmlEnumAttribute("RotateR ((0,1), (-1,0))")]
        [DescriptionAttribute("RotateR ((0,1), (-1,0))")]
        [BrowsableAttribute(false)]
        TFRotateR,

        [System.Xml.Serialization.XmlEnumAttribute("FlipX+RotateL ((0,1), (1,0))")]
        [DescriptionAttribute("FlipX+RotateL ((0,1), (1,0))")]
        [BrowsableAttribute(false)]
        TFFlipXRotateL,

        [System.Xml.Serialization.XmlEnumAttribute("FlipX+RotateR ((0,-1), (-1,0))")]
        [DescriptionAttribute("Flip/Rotate")]
        TFFlipXRotateR,

        [System.Xml.Serialization.XmlEnumAttribute("Invert ((-1,0), (0,-1))")]
        [BrowsableAttribute(false)]
        [DescriptionAttribute("Invert ((-1,0), (0,-1))")]
        TFInvert,

        [System.Xml.Serialization.XmlIgnore()]
        [BrowsableAttribute(false)]
        Undefined
    }

    public enum ScanResType
    {
        Res2Micron = 0x0C040300,
        Res3Micron,
        Res5Micron         
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    [TypeConverterAttribute(typeof(ScanResPassTypeConverter))]
    public enum ScanResPassType
    {

        [System.Xml.Serialization.XmlEnumAttribute("2 um")]
        [DescriptionAttribute("2 um")]
        Res2umSingle = 0x0C040600,

        [System.Xml.Serialization.XmlEnumAttribute("2 um high sensitivity")]
        [DescriptionAttribute("2 um high sensitivity")]
        Res2umHiSensitivity,

        [System.Xml.Serialization.XmlEnumAttribute("2 um double")]
        [DescriptionAttribute("2 um double")]
        Res2umDouble,

        [System.Xml.Serialization.XmlEnumAttribute("3 um")]
        [DescriptionAttribute("3 um")]
        Res3umSingle,

        [System.Xml.Serialization.XmlEnumAttribute("3 um high sensitivity")]
        [DescriptionAttribute("3 um high sensitivity")]
        Res3umHiSensitivity,

        [System.Xml.Serialization.XmlEnumAttribute("3 um double")]
        [DescriptionAttribute("3 um double")]
        Res3umDouble,

        [System.Xml.Serialization.XmlEnumAttribute("5 um")]
        [DescriptionAttribute("5 um")]
        Res5umSingle,

        [System.Xml.Serialization.XmlEnumAttribute("5 um high sensitivity")]
        [DescriptionAttribute("5 um high sensitivity")]
        Res5umHiSensitivity,

        [System.Xml.Serialization.XmlEnumAttribute("5 um double")]
        [DescriptionAttribute("5 um double")]
        Res5umDouble,

        [System.Xml.Serialization.XmlEnumAttribute("10 um")]
        [DescriptionAttribute("10 um")]
        Res10um,

        [System.Xml.Serialization.XmlEnumAttribute("10 um high sensitivity")]
        [DescriptionAttribute("10 um high sensitivity")]
        Res10umHiSensitivity,

        [System.Xml.Serialization.XmlEnumAttribute("2um unidirectional")]
        [DescriptionAttribute("2um unidirectional")]
        [BrowsableAttribute(false)]
        Res2umUnidirectional,

        [System.Xml.Serialization.XmlEnumAttribute("3um unidirectional")]
        [DescriptionAttribute("3um unidirectional")]
        [BrowsableAttribute(false)]
        Res3umUnidirectional,

        [System.Xml.Serialization.XmlEnumAttribute("5um unidirectional")]
        [DescriptionAttribute("5um unidirectional")]
        [BrowsableAttribute(false)]
        Res5umUnidirectional,

        [System.Xml.Serialization.XmlIgnore()]
        [BrowsableAttribute(false)]
        Undefined
    }

    public enum eLaserCorrectionOptions
    {
        eUniformCorrection,
        ePerScanline,
        ePerPixel,
        ePerFewScanlines,
        eNoCorrection,
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScannerTimeOuts
{
    public enum PC
    {
        PCTimeOuts = 0xC0200,
        PCComm,
        PCDAQ,
        PCFastStage,
        PCSlowStage,
        PCAutoFocus,
        PCCassette,
        PCLoader,
        PCDoor,
        PCLaser,
        PCTrace,
        PCScannerMgr
    }

    public enum Comm
    {
        TimeOutBase = 0x0C020140,

        [LexiconAttribute(Flash=LexiconAttribute.FlashLevel.Devel)]
        StatusPeriod,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        Connection,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        CommandAck,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        CalData,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        LineData,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        TraceData,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        WatchDogTimeOut,
        
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        DumpData,
    }

    public enum DAQ
    {
        TimeOutBase = 0x0C020200,

        [LexiconAttribute(Cmd = true, Flash = LexiconAttribute.FlashLevel.Devel)]
        PMTStableVoltage
    }

    public enum FastStage
    {
        TimeOutBase = 0x0C020300,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        Home,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        Move,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        FF
    }

    public enum SlowStage
    {
        TimeOutBase = 0x0C020440,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        Home,

        Move,
    }

    public enum AutoFocus
    {
        TimeOutBase = 0x0C020540,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        Home,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        Move,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        FFSysID
    }

    public enum Cassette
    {
        TimeOutBase = 0x0C020640,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        Home,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        Move,

        [LexiconAttribute(Flash=LexiconAttribute.FlashLevel.Devel)]
        ScanBarcodes
    }

    public enum Loader
    {
        TimeOutBase = 0x0C020740,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        Home,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        Move
    }

    public enum Door
    {
        TimeOutBase = 0x0C020840,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        Home,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        Move
    }

    public enum Laser
    {
        TimeOutBase = 0x0C020940,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        TECTempOK,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        Warmup
    }

    public enum Trace
    {
        TimeOutBase = 0x0C020A40,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        Completion
    }

    public enum ScannerMgr
    {
        TimeOutBase = 0x0C020B40,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        AutoCloseDoorPrompt,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        AutoCloseDoorAfterPrompt
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.RedLaser
{
    public enum PC
    {
        PCMode = 0x40300,
        PCModes,

        PCDSPExecErrors,
        PCDSPExecErrorCodes,

        PCPower,
        PCFlashValues
    };

    public enum Mode
    {
        ModeBase = 0x04030000,

        [LexiconAttribute(Status=true, Cmd=true, EnumeratedStatusVal=true)]
        Mode,
    };

    public enum Modes
    {
        ModesBase = 0x04030100,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeStandby,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeEnabled
    }

    public enum DSPExecErrors
    {
        DSPExecErrorsBase = 0x04030200,

        [LexiconAttribute(Cmd = true, Status = true, EnumeratedStatusVal = true)]
        LastErrorCode

    }

    public enum DSPExecErrorCodes
    {
        DSPExecErrorCodesBase = 0x04030300,

        [LexiconAttribute(StatusVal=true, DSPError=true)]
        NoError,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        IllegalModeChange
    }

    public enum Power
    {
        PowerBaseFloat = 0x04030440,

        [LexiconAttribute(Cmd=true)]
        TargetPower,

        [LexiconAttribute(Status=true, DisplayFormat="{0:F2} mW", DisplayScale=1000.0)]
        ExternalPower,

        [LexiconAttribute(Status = true, DisplayFormat = "{0:F2} mW", DisplayScale = 1000.0)]
        InternalPower,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Mfg)]
        MfgDeltaCurrent,

        PowerBaseBool = 0x04030480,
        
        [LexiconAttribute(Status=true, Packing = LexiconAttribute.PackingType.Bit, Bits="31")]
        TECTemperatureOK,

        [LexiconAttribute(Packing=LexiconAttribute.PackingType.Null, Bits="30:0")]
        TECTemperatureOKNull
    }

    public enum FlashValues : int
    {
        FlashBase = 0x04030540,

        [LexiconAttribute(Flash=LexiconAttribute.FlashLevel.Devel)]
        CalibratedPower,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        PowerReductionFactor,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Service, Preserve=true)]
        ExternalPowerADCFullScale,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Service, Preserve=true)]
        ExternalPowerADCOffset,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Service, Preserve=true)]
        InternalPowerADCFullScale,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Service, Preserve=true)]
        InternalPowerADCOffset,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        PowerADCFullScaleMax,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        PowerADCFullScaleMin,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Service, Preserve=true)]
        PowerDACFullScale,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Service, Preserve = true)]
        PowerDACOffset,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        StabilityTestPeriod,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        StabilityPowerTolerance,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        StabilityCOVLimit,

        [LexiconAttribute(Flash=LexiconAttribute.FlashLevel.Devel)]
        ExternalPowerTimeConstant,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        InternalPowerTimeConstant,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Service)]
        InitialCurrentDraw,

        FlashIntBase = 0x04030500,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        PowerADCFullScaleCounts
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Laser.GreenLaser
{
    public enum PC
    {
        PCMode = 0x40200,
        PCModes,

        PCDSPExecErrors,
        PCDSPExecErrorCodes,

        PCPower,
        PCFlashValues
    };

    public enum Mode
    {
        ModeBase = 0x04020000,

        [LexiconAttribute(Status = true, Cmd = true, EnumeratedStatusVal = true)]
        Mode,
    };

    public enum Modes
    {
        ModesBase = 0x04020100,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeStandby,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeEnabled
    }

    public enum DSPExecErrors
    {
        DSPExecErrorsBase = 0x04020200,

        [LexiconAttribute(Cmd = true, Status = true, EnumeratedStatusVal = true)]
        LastErrorCode

    }

    public enum DSPExecErrorCodes
    {
        DSPExecErrorCodesBase = 0x04020300,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        NoError,

        [LexiconAttribute(StatusVal = true, DSPError = true)]
        IllegalModeChange
    }

    public enum Power
    {
        PowerBaseFloat = 0x04020440,

        [LexiconAttribute(Cmd = true)]
        TargetPower,

        [LexiconAttribute(Status = true, DisplayFormat = "{0:F2} mW", DisplayScale = 1000.0)]
        ExternalPower,

        [LexiconAttribute(Status = true, DisplayFormat = "{0:F2} mW", DisplayScale = 1000.0)]
        InternalPower,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Mfg)]
        MfgDeltaCurrent,

        PowerBaseBool = 0x04020480,

        [LexiconAttribute(Status = true, Packing = LexiconAttribute.PackingType.Bit, Bits = "31")]
        TECTemperatureOK,

        [LexiconAttribute(Packing = LexiconAttribute.PackingType.Null, Bits = "30:0")]
        TECTemperatureOKNull
    }

    public enum FlashValues : int
    {
        FlashBase = 0x04020540,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        CalibratedPower,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        PowerReductionFactor,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Service, Preserve = true)]
        ExternalPowerADCFullScale,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Service, Preserve = true)]
        ExternalPowerADCOffset,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Service, Preserve = true)]
        InternalPowerADCFullScale,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Service, Preserve = true)]
        InternalPowerADCOffset,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        PowerADCFullScaleMax,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        PowerADCFullScaleMin,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Service, Preserve = true)]
        PowerDACFullScale,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Service, Preserve = true)]
        PowerDACOffset,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        StabilityTestPeriod,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        StabilityPowerTolerance,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        StabilityCOVLimit,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        ExternalPowerTimeConstant,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        InternalPowerTimeConstant,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Service)]
        InitialCurrentDraw,

        FlashIntBase = 0x04020500,

        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.Devel)]
        PowerADCFullScaleCounts
    }
}
