/*
 * Declares the numeric identifiers that the data-acquisition lexicon uses for DAQ commands and
 * status values. PC lists the group codes, and each later enum has a Base member and numbers its
 * entries as fixed offsets from it, so every identifier is a distinct integer. LexiconAttribute
 * flags mark an entry as a command (Cmd), a status (Status), or a value of one (CmdVal,
 * StatusVal). Some entries also set packing, bit ranges and display formats. Several enums come in
 * pairs: one flags an entry EnumeratedStatusVal, and the next holds members flagged CmdVal and
 * StatusVal.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ
{
    using System;
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using DQ = Agilent.MicroArrayScanner.UtilLib.Lexicon.DataAcquisition.DAQ;

    /// <summary>
    /// The first member is both an entry and the base for the rest. Each later member adds a fixed
    /// offset to it, so PCMode is 327936 + 1 = 327937 and PCLineDataBufferControl is 327936 + 19 =
    /// 327955. Changing the first value shifts all nineteen others with it.
    /// </summary>
    public enum PC
    {
        PCADCControlAndStatus = 327936,
        PCMode = DQ.PC.PCADCControlAndStatus + 1,
        PCModes = DQ.PC.PCADCControlAndStatus + 2,

        PCInfo = DQ.PC.PCADCControlAndStatus + 3,

        PCHostErrorCodes = DQ.PC.PCADCControlAndStatus + 4,
        PCErrors = DQ.PC.PCADCControlAndStatus + 5,
        PCErrorCodes = DQ.PC.PCADCControlAndStatus + 6,

        PCInputSwitchControl = DQ.PC.PCADCControlAndStatus + 7,
        PCInputSwitchPositions = DQ.PC.PCADCControlAndStatus + 8,

        PCRefLightControl = DQ.PC.PCADCControlAndStatus + 9,
        PCRefLightPositions = DQ.PC.PCADCControlAndStatus + 10,
        PCRefLightStatus = DQ.PC.PCADCControlAndStatus + 11,

        PCPMTSwitch = DQ.PC.PCADCControlAndStatus + 12,
        PCPMTSwitchPositions = DQ.PC.PCADCControlAndStatus + 13,
        PCPMTEnabledStatus = DQ.PC.PCADCControlAndStatus + 14,

        PCCalibrationModeParams = DQ.PC.PCADCControlAndStatus + 15,
        PCFlash = DQ.PC.PCADCControlAndStatus + 16,
        PCConversionFactors = DQ.PC.PCADCControlAndStatus + 17,
        PCScanParams = DQ.PC.PCADCControlAndStatus + 18,
        PCLineDataBufferControl = DQ.PC.PCADCControlAndStatus + 19,
    }
    
    public enum Mode
    {
        /// <summary>
        /// Base members carry no LexiconAttribute and anchor the offsets below them. Consecutive
        /// bases in this namespace are at least 256 apart, so the small offsets used here stay
        /// clear of the next enum's values.
        /// </summary>
        ModeBase = 83951872,

        [LexiconAttribute(Status = true, Cmd = true, EnumeratedStatusVal = true)]
        Mode = DQ.Mode.ModeBase + 1,
    }

    public enum Modes
    {
        ModesBase = 83952128,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeIdle = DQ.Modes.ModesBase + 1,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeCalibration = DQ.Modes.ModesBase + 2,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        ModeScan = DQ.Modes.ModesBase + 3,
    }

    /// <summary>
    /// Values come from the explicit offsets, not from declaration order. RLCControl (base + 1) is
    /// the smallest value even though it is declared last, and reordering these lines changes no
    /// value.
    /// </summary>
    public enum RefLightControl
    {
        RLCBase = 83953920,

        [LexiconAttribute(Status = true, EnumeratedStatusVal = true)]
        RLCStatus = DQ.RefLightControl.RLCBase + 3,

        [LexiconAttribute(CmdVal = true)]
        RLSLightIntensity = DQ.RefLightControl.RLCBase + 2,

        [LexiconAttribute(Cmd = true)]
        RLCControl = DQ.RefLightControl.RLCBase + 1,
    }

    public enum RefLightStates
    {
        RLSBase = 83954176,

        [LexiconAttribute(CmdVal = true, StatusVal = true)]
        RLSLightOn = DQ.RefLightStates.RLSBase + 1,

        [LexiconAttribute(CmdVal = true, StatusVal = true)]
        RLSLightOff = DQ.RefLightStates.RLSBase + 2,
    }
    
    public enum PMTSwitch
    {
        PMTSwitchBase = 83954688,

        [LexiconAttribute(Status = true, EnumeratedStatusVal = true)]
        PMTSwitchStatus = DQ.PMTSwitch.PMTSwitchBase + 2,

        [LexiconAttribute(Cmd = true)]
        PMTSwitchControl = DQ.PMTSwitch.PMTSwitchBase + 1,

        [LexiconAttribute(Status = true)]
        MaxPMTCounts = DQ.PMTSwitch.PMTSwitchBase + 3,
    }
    
    public enum PMTSwitchPositions
    {
        PMTSPBase = 83954944,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        PMTSwitchOn = DQ.PMTSwitchPositions.PMTSPBase + 1,

        [LexiconAttribute(StatusVal = true, CmdVal = true)]
        PMTSwitchOff = DQ.PMTSwitchPositions.PMTSPBase + 2,
    }

    public enum ScanParams
    {
        SPBase = 83956224,

        [LexiconAttribute(Cmd = true)]
        NumScanLines = DQ.ScanParams.SPBase + 1,

        [LexiconAttribute(Cmd = true)]
        NumPixelsPerLine = DQ.ScanParams.SPBase + 2,
    }
    
    public enum LineDataBufferControl
    {
        BufferControlBase = 83956480,

        [LexiconAttribute(Status = true)]
        FirstLineNumber = DQ.LineDataBufferControl.BufferControlBase + 1,

        [LexiconAttribute(Status = true)]
        LastLineNumber = DQ.LineDataBufferControl.BufferControlBase + 2,

        [LexiconAttribute(Cmd = true)]
        SendLine = DQ.LineDataBufferControl.BufferControlBase + 3,

        /// <summary>
        /// BufferControlBaseBits sits at base + 129, so the six bit-field entries after it take
        /// base + 130 to base + 135. This keeps them apart from the plain entries at base + 1 to
        /// base + 3.
        /// </summary>
        BufferControlBaseBits = DQ.LineDataBufferControl.BufferControlBase + 129,

        /// <summary>
        /// SDBlocks and SDSkips cover bits 31:16 and 15:0, and the four SD entries after them cover
        /// 31:24, 23:16, 15:8 and 7:0. Each group therefore spans 32 bits with no gap or overlap.
        /// DisplayFormat is a .NET composite format string, so a value of 12 gives "12 blks".
        /// </summary>
        [LexiconAttribute(Status = true, Packing = LexiconAttribute.PackingType.UInt16, Bits = "31:16", DisplayFormat = "{0} blks")]
        SDBlocks = DQ.LineDataBufferControl.BufferControlBaseBits + 1,
        
        [LexiconAttribute(Status = true, Packing = LexiconAttribute.PackingType.UInt16, Bits = "15:0", DisplayFormat = "{0} cts")]
        SDSkips = DQ.LineDataBufferControl.BufferControlBaseBits + 2,

        [LexiconAttribute(Status = true, Packing = LexiconAttribute.PackingType.UInt16, Bits = "31:24", DisplayFormat = "{0} blk")]
        SDLastGood = DQ.LineDataBufferControl.BufferControlBaseBits + 3,

        [LexiconAttribute(Status = true, Packing = LexiconAttribute.PackingType.UInt16, Bits = "23:16", DisplayFormat = "{0} blk")]
        SDBad0 = DQ.LineDataBufferControl.BufferControlBaseBits + 4,
        
        [LexiconAttribute(Status = true, Packing = LexiconAttribute.PackingType.UInt16, Bits = "15:8", DisplayFormat = "{0} blk")]
        SDBad1 = DQ.LineDataBufferControl.BufferControlBaseBits + 5,

        [LexiconAttribute(Status = true, Packing = LexiconAttribute.PackingType.UInt16, Bits = "7:0", DisplayFormat = "{0} blk")]
        SDBad2 = DQ.LineDataBufferControl.BufferControlBaseBits + 6,
    }
}
