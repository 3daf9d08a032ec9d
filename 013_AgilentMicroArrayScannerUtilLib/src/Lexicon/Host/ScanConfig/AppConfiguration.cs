namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig
{
    using System;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.ComponentModel;
    using HEC = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;

    #region Enumerations
    public enum Info
    {
        InfoBase = 201592320,
        GetProtocols = HEC.Info.InfoBase + 1,
        GetRegions = HEC.Info.InfoBase + 2,
        GetPackages = HEC.Info.InfoBase + 3,
        LockProtocol = HEC.Info.InfoBase + 4,
        AddProtocol = HEC.Info.InfoBase + 5,
        UpdateProtocol = HEC.Info.InfoBase + 6,
        RemoveProtocol = HEC.Info.InfoBase + 7,
        LockRegion = HEC.Info.InfoBase + 8,
        AddRegion = HEC.Info.InfoBase + 9,
        UpdateRegion = HEC.Info.InfoBase + 10,
        RemoveRegion = HEC.Info.InfoBase + 11,
    }

    public enum Errs
    {
        HostErrorCodesBase = 201588992,

        [LexiconAttribute(HostError = true)]
        CachedScanCfgDataFileNotFound = HEC.Errs.HostErrorCodesBase + 1,
        [LexiconAttribute(HostError = true)]
        GetAllScanProtocolsFailed = HEC.Errs.HostErrorCodesBase + 2,
        [LexiconAttribute(HostError = true)]
        GetAllScanRegionsFailed = HEC.Errs.HostErrorCodesBase + 3,
        [LexiconAttribute(HostError = true)]
        GetAllChipPackagesFailed = HEC.Errs.HostErrorCodesBase + 4,

        [LexiconAttribute(HostError = true)]
        NoneProtocolLoaded = HEC.Errs.HostErrorCodesBase + 5,
        [LexiconAttribute(HostError = true)]
        ProtocolIsAgilent = HEC.Errs.HostErrorCodesBase + 6,
        [LexiconAttribute(HostError = true)]
        ProtocolLocked = HEC.Errs.HostErrorCodesBase + 7,
        [LexiconAttribute(HostError = true)]
        ProtocolInvalid = HEC.Errs.HostErrorCodesBase + 8,
        [LexiconAttribute(HostError = true)]
        ProtocolNoRegion = HEC.Errs.HostErrorCodesBase + 9,
        [LexiconAttribute(HostError = true)]
        ProtocolNotFound = HEC.Errs.HostErrorCodesBase + 10,
        [LexiconAttribute(HostError = true)]
        ProtocolAlreadyExist = HEC.Errs.HostErrorCodesBase + 11,

        [LexiconAttribute(HostError = true)]
        RegionLocked = HEC.Errs.HostErrorCodesBase + 12,
        [LexiconAttribute(HostError = true)]
        RegionIsAgilent = HEC.Errs.HostErrorCodesBase + 13,
        [LexiconAttribute(HostError = true)]
        RegionInvalid = HEC.Errs.HostErrorCodesBase + 14,
        [LexiconAttribute(HostError = true)]
        RegionNoPackage = HEC.Errs.HostErrorCodesBase + 15,
        [LexiconAttribute(HostError = true)]
        RegionNotFound = HEC.Errs.HostErrorCodesBase + 16,
        [LexiconAttribute(HostError = true)]
        RegionAlreadyExist = HEC.Errs.HostErrorCodesBase + 17,
        [LexiconAttribute(HostError = true)]
        RegionReferenced = HEC.Errs.HostErrorCodesBase + 18,

        [LexiconAttribute(HostError = true)]
        PackageNotFound = HEC.Errs.HostErrorCodesBase + 19,
        [LexiconAttribute(HostError = true)]
        PackageAlreadyExist = HEC.Errs.HostErrorCodesBase + 20,

        [LexiconAttribute(HostError = true)]
        ScanProtocolFileDataCorrupted = HEC.Errs.HostErrorCodesBase + 21,
        [LexiconAttribute(HostError = true)]
        ScanRegionFileDataCorrupted = HEC.Errs.HostErrorCodesBase + 22,
        [LexiconAttribute(HostError = true)]
        ChipPackageFileDataCorrupted = HEC.Errs.HostErrorCodesBase + 23,
    }

    /// <summary>
    /// Enumeration of PC status codes
    /// </summary>
    public enum PC
    {
        PCHostErrorCodes = 787457,
        PCDyeChannel = HEC.PC.PCHostErrorCodes + 1,
        PCScanRes = HEC.PC.PCHostErrorCodes + 2,
        PCScanPass = HEC.PC.PCHostErrorCodes + 3,
        PCScanKeepLines = HEC.PC.PCHostErrorCodes + 4,
        PCScanResPass = HEC.PC.PCHostErrorCodes + 5,
        PCXDRRatio = HEC.PC.PCHostErrorCodes + 6,
        PCTiffDynamicRange = HEC.PC.PCHostErrorCodes + 7,
        PCTransform = HEC.PC.PCHostErrorCodes + 8,
        PCNamingPrefix = HEC.PC.PCHostErrorCodes + 9,
        PCAFRefPt = HEC.PC.PCHostErrorCodes + 10,
        PCArrayFormat = HEC.PC.PCHostErrorCodes + 11,
        PCChipPkg = HEC.PC.PCHostErrorCodes + 12,
        PCInfo = HEC.PC.PCHostErrorCodes + 13,
    }

    /// <summary>
    /// Enumerated type DyeChannelType.
    /// DyeChannelType Enumeration.
    /// </summary>
    [Serializable()]
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [XmlType(Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    [TypeConverter(typeof(EnumDescriptionConverter))]
    public enum DyeChannelType
    {
        [XmlEnum("Red")]
        [Description("Red")]
        Red = 201589248,

        /// <remarks/>
        [XmlEnum("Green")]
        [Description("Green")]
        Green = 201589249,

        /// <remarks/>
        [XmlEnum("Red+Green")]
        [Description("Red+Green")]
        RedGreen = 201589250,

        /// <remarks/>
        [XmlIgnore()]
        [Browsable(browsable: false)]
        Undefined = 201589251,
    }

    /// <summary>
    /// Enumerated type BoolExtType.
    /// BoolExtType Enumeration.
    /// </summary>
    [Serializable()]
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [TypeConverter(typeof(EnumDescriptionConverter))]
    public enum BoolExtType
    {
        [XmlEnum("false")]
        [Description("No")]
        False = 0,

        /// <remarks/>
        [XmlEnum("true")]
        [Description("Yes")]
        True = 1,
        
        /// <remarks/>
        [XmlIgnore()]
        [Browsable(browsable: false)]
        Undefined = 2,
    }

    /// <summary>
    /// Enumerated type ScanPassType.
    /// ScanPassType Enumeration.
    /// </summary>
    public enum ScanPassType
    {
        Single = 201589760,

        /// <remarks/>
        Double = 201589761,

        InterleaveSingle = 201589762,

        /// <remarks/>
        InterleaveDouble = 201589763,
    }

    /// <summary>
    /// Enumerated type ScanKeepLinesType.
    /// ScanKeepLinesType Enumeration.
    /// </summary>
    public enum ScanKeepLinesType
    {
        /// <remarks/>
        All = 201590016,
        /// <remarks/>
        Forward = 201590017,
        /// <remarks/>
        Reverse = 201590018,
    }

    /// <summary>
    /// Enumerated type NamingPrefixType.
    /// NamingPrefixType Enumeration.
    /// </summary>
    [Serializable()]
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [XmlType(Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    [TypeConverter(typeof(EnumDescriptionConverter))]
    public enum NamingPrefixType
    {
        /// <remarks/>
        [XmlEnum("Instrument SN")]
        [Description("Instrument SN")]
        InstrSN = 201591296,

        /// <remarks/>
        [XmlEnum("Slide ID")]
        [Description("Slide ID")]
        SlideID = 201591297,

        /// <remarks/>
        [XmlEnum("Slot Number")]
        [Description("Slot Number")]
        SlotNumber = 201591298,

        /// <remarks/>
        [XmlEnum("Scan DateTime")]
        [Description("Scan DateTime")]
        ScanDateTime = 201591299,

        /// <remarks/>
        [XmlEnum("Customize")]
        [Description("Customize")]
        Customize = 201591300,

        [XmlEnum("None")]
        [Description("<None>")]
        None = 201591301,
        
        /// <remarks/>
        [XmlIgnore()]
        [Browsable(browsable: false)]
        Undefined = 201591302,
    }

    /// <summary>
    /// Enumerated type AFRefPtType.
    /// AFRefPtType Enumeration.
    /// </summary>
    [Serializable()]
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [XmlType(Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    public enum AFRefPtType
    {
        /// <remarks/>
        TL = 201591552,

        /// <remarks/>
        TM = 201591553,

        /// <remarks/>
        TR = 201591554,

        /// <remarks/>
        ML = 201591555,

        /// <remarks/>
        MM = 201591556,

        /// <remarks/>
        MR = 201591557,

        /// <remarks/>
        BL = 201591558,

        /// <remarks/>
        BM = 201591559,

        /// <remarks/>
        BR = 201591560,
    }

    [TypeConverter(typeof(EnumDescriptionConverter))]
    public enum ArrayFormatType
    {
        [Description("Single-Pack")]
        Array1Pack = 201591808,
        [Description("Two-Pack")]
        Array2Pack = 2,
        [Description("Four-Pack")]
        Array4Pack = 4,
        [Description("Eight-Pack")]
        Array8Pack = 8,
    }

    public enum ChipPkgType
    {
        Slide1by3 = 201592064,
        CoAST = 201592065,
    }
    #endregion
}
