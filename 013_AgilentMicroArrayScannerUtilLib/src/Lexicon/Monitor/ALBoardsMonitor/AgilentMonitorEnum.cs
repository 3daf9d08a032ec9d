/*
 * Describes the auto-loader board monitor readings as numeric codes whose LexiconAttribute
 * metadata gives bit packing, display scale and format. ALBoards members count up from their base.
 * Most are 16-bit fields that alternate between the upper and lower halves of a 32-bit value, and
 * a final bit field spans all 32 bits. A separate enum holds an enumerated status code for board
 * detection.
 */
using System;
using System.Xml.Serialization;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.ALBoardsMonitor
{
    public enum PC
    {
        /// <summary>
        /// Equals ALBoardsBase shifted right by eight bits.
        /// </summary>
        PCALBoardsMonitor = 0x7F0401,
    }

    public enum ALBoards
    {
        /// <summary>
        /// AL_GndA6 gets 0x7F040182 and AL_Flags gets 0x7F04018E; reordering members changes the
        /// code of every member after the move.
        /// </summary>
        ALBoardsBase = 0x7F040181,
        
        /// <summary>
        /// 5.0/4096 is about 0.00122 per count: a count of 2048 times this gives 2.5, which {0:F2}
        /// V prints as 2.50 V.
        /// </summary>
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.UInt16, Bits = "31:16", DisplayOffset = 0.0, DisplayScale = 5.0 / 4096, DisplayFormat = "{0:F2} V")]
        AL_GndA6,
        
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.UInt16, Bits = "15:0", DisplayOffset = 0.0, DisplayScale = 5.0 / 4096, DisplayFormat = "{0:F2} V")]
        AL_GndB6,
        
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.UInt16, Bits = "31:16", DisplayOffset = 0.0, DisplayScale = 5.0 / 4096, DisplayFormat = "{0:F2} V")]
        AL_GndA5,
        
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.UInt16, Bits = "15:0", DisplayOffset = 0.0, DisplayScale = 5.0 / 4096, DisplayFormat = "{0:F2} V")]
        AL_GndB5,
        
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.UInt16, Bits = "31:16", DisplayOffset = 0.0, DisplayScale = 5.0 / 4096, DisplayFormat = "{0:F2} V")]
        AL_DoorTemp,
        
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.UInt16, Bits = "15:0", DisplayOffset = 0.0, DisplayScale = 5.0 / 4096, DisplayFormat = "{0:F2} V")]
        AL_GndB4,
        
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.UInt16, Bits = "31:16", DisplayOffset = 0.0, DisplayScale = 5.0 / 4096, DisplayFormat = "{0:F2} V")]
        AL_CasTemp,
        
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.UInt16, Bits = "15:0", DisplayOffset = 0.0, DisplayScale = 5.0 / 4096, DisplayFormat = "{0:F2} V")]
        AL_ArmTemp,
        
        /// <summary>
        /// Only this channel uses 20.782/4096, so a count of 4095 gives about 20.78 V.
        /// </summary>
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.UInt16, Bits = "31:16", DisplayOffset = 0.0, DisplayScale = 20.782 / 4096, DisplayFormat = "{0:F2} V")]
        AL_V18ss,
        
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.UInt16, Bits = "15:0", DisplayOffset = 0.0, DisplayScale = 5.0 / 4096, DisplayFormat = "{0:F2} V")]
        AL_V3_3d,
        
        /// <summary>
        /// This member and AL_V5 use 5.7/4096, so a count of 4095 gives about 5.70 V.
        /// </summary>
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.UInt16, Bits = "31:16", DisplayOffset = 0.0, DisplayScale = 5.7 / 4096, DisplayFormat = "{0:F2} V")]
        AL_V5SensorLED,
        
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.UInt16, Bits = "15:0", DisplayOffset = 0.0, DisplayScale = 5.7 / 4096, DisplayFormat = "{0:F2} V")]
        AL_V5,

        /// <summary>
        /// Uses BitField packing over bits 31:0 and, unlike the channels above, sets no display
        /// scale or format.
        /// </summary>
        [LexiconAttribute(Packing = LexiconAttribute.PackingType.BitField, Bits = "31:0")]
        AL_Flags
    }
}

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.ALBoardsStatus
{
    public enum AL2BoardsStatusMonitors
    {
        /// <summary>
        /// AutoLoaderBoardDetect is 0x7F840002, outside the 0x7F0401xx range used by ALBoards.
        /// </summary>
        MonitorsBase2 = 0x7F840001,

        [LexiconAttribute(Status = true, EnumeratedStatusVal = true)]
        AutoLoaderBoardDetect
    }
}
