/*
 * Defines the numeric codes for host check-out parameters. There is no PC enum here; each enum
 * owns a block of the form 0xC13xx00, where xx is 01 for general, 02 for depth scan, 03 for datum
 * and 06 for detection limit. Inside a block, the 0x00, 0x40 and 0xC0 offsets hold items under
 * bases named Int, Float and String. Names such as SlotNum, EdgeX, Protocol and the laser limits
 * recur in several enums with different values. Every member past a base carries Flash level
 * VeryHigh.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.CheckOutParams
{
    /// <summary>
    /// Enum for general nominals
    /// </summary>
    public enum COGeneralParams
    {
        /// <summary>
        /// Only the 0x40 segment of block 0xC130100 is used. The three r-prefixed entries come
        /// first, then the three g-prefixed ones, each in the order Default, LowLimit, HighLimit,
        /// at 0x41 to 0x46.
        /// </summary>
        GeneralBase = 0xC130140,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        rLaserDefault = 0xC130141,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        rLaserLowLimit = 0xC130142,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        rLaserHighLimit = 0xC130143,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        gLaserDefault = 0xC130144,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        gLaserLowLimit = 0xC130145,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        gLaserHighLimit = 0xC130146,
        }

    /// <summary>
    /// Enum for artifacts detection limit check-out parameters
    /// </summary>
    public enum CODetLimParams
    {
        /// <summary>
        /// This is the only enum here that uses all three segments of its block, 0xC130600. It has
        /// three items at 0x01 to 0x03, eleven at 0x41 to 0x4B and Protocol at 0xC1.
        /// </summary>
        DetLimIntBase = 0xC130600,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        NSquaresX = 0xC130601,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        NSquaresY = 0xC130602,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        SlotNum = 0xC130603,

        DetLimBase = 0xC130640,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        EdgeX = 0xC130641,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        EdgeY = 0xC130642,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        SizeX = 0xC130643,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        SizeY = 0xC130644,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DetLimSpec = 0xC130645,
        /// <summary>
        /// These six names repeat COGeneralParams but take values 0xC130646 to 0xC13064B instead of
        /// 0xC130141 to 0xC130146. Converting a member from one enum to the other by its numeric
        /// value therefore lands on no defined member.
        /// </summary>
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        rLaserDefault = 0xC130646,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        rLaserLowLimit = 0xC130647,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        rLaserHighLimit = 0xC130648,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        gLaserDefault = 0xC130649,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        gLaserLowLimit = 0xC13064A,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        gLaserHighLimit = 0xC13064B,

        /// <summary>
        /// The string segment of block 0xC130600 holds only Protocol, at 0xC1306C1.
        /// </summary>
        DetLimStringBase = 0xC1306C0,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        Protocol = 0xC1306C1
        }

    /// <summary>
    /// Enum for FindDatum check-out parameters
    /// </summary>
    public enum CODatumParams
    {
        /// <summary>
        /// Block 0xC130300 holds SlotNum and eight row and column bounds at 0x01 to 0x09, fifteen
        /// entries at 0x41 to 0x4F and two protocols at 0xC1 and 0xC2.
        /// </summary>
        DatumIntBase = 0xC130300,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        SlotNum = 0xC130301,
        /// <summary>
        /// The h-prefixed bounds come first, then the v-prefixed ones, each group ordered start
        /// row, end row, start column, end column.
        /// </summary>
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        hStartRow = 0xC130302,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        hEndRow = 0xC130303,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        hStartCol = 0xC130304,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        hEndCol = 0xC130305,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        vStartRow = 0xC130306,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        vEndRow = 0xC130307,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        vStartCol = 0xC130308,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        vEndCol = 0xC130309,

        /// <summary>
        /// The fifteen entries run from DatumTemplateSize at 0x41 to DesiredLaserOffsetY at 0x4F.
        /// </summary>
        DatumFloatBase = 0xC130340,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DatumTemplateSize = 0xC130341,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DesiredDatumX = 0xC130342,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DesiredDatumY = 0xC130343,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DatumFeatureX = 0xC130344,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DatumFeatureY = 0xC130345,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        GapX = 0xC130346,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        GapY = 0xC130347,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DatumXOffsetSpec = 0xC130348,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DatumYOffsetSpec = 0xC130349,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        RotationSpec = 0xC13034A,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        SkewSpec = 0xC13034B,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        EvenOddShiftSpec = 0xC13034C,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        LaserOffsetSpec = 0xC13034D,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DesiredLaserOffsetX = 0xC13034E,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DesiredLaserOffsetY = 0xC13034F,

        /// <summary>
        /// LeftProtocol and RightProtocol take 0xC1 and 0xC2 in the string segment of block
        /// 0xC130300.
        /// </summary>
        DatumStringBase = 0xC1303C0,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        LeftProtocol = 0xC1303C1,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        RightProtocol = 0xC1303C2
        }

    /// <summary>
    /// Enum for depth scan check-out parameters
    /// </summary>
    public enum CODepthScanParams
    {
        /// <summary>
        /// Although named DepthScanBase, this base sits at offset 0x00 of block 0xC130200. SlotNum,
        /// EdgeX and EdgeY take 0x01 to 0x03 here, while CODetLimParams puts its EdgeX and EdgeY in
        /// the 0x40 segment.
        /// </summary>
        DepthScanBase = 0xC130200,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        SlotNum = 0xC130201,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        EdgeX = 0xC130202,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        EdgeY = 0xC130203,

        /// <summary>
        /// Four entries follow at 0xC130241 to 0xC130244, from WidthSpec to ThicknessSpec.
        /// </summary>
        DepthScanFloatBase = 0xC130240,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        WidthSpec = 0xC130241,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        CutOffPercentage = 0xC130242,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        FocusOffsetSpec = 0xC130243,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        ThicknessSpec = 0xC130244,

        /// <summary>
        /// The string segment of block 0xC130200 holds only Protocol, at 0xC1302C1, which differs
        /// from CODetLimParams.Protocol at 0xC1306C1.
        /// </summary>
        DepthScanStringBase = 0xC1302C0,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        Protocol = 0xC1302C1
        }
    }
