/*
 * Describes the PMT board's status monitors. Each enum member after MonitorsBase names one field,
 * and its Lexicon attribute gives the field's bit range within a 32-bit word, its packing, and how
 * to format and scale it for display. Consecutive members share a word, pairing "31:16" with
 * "15:0" and ending with PMT_Flags (31:4) and PMT_HardwareRevision (3:0). Several names repeat
 * those of the PMT board monitor enum, but the two enums differ in base, scales and Status flags.
 * The PC enum holds a single constant.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.PMTBoardStatus
{
    public enum PC
    {
        PCPMTBoardStatusMonitors = 8356353
    }

    public enum PMTBoardStatusMonitors
    {
        //
        // Don't change the value of this enum: it is used in firmware
        // to construct SPC commands.
        //
        MonitorsBase = 2139226497,

        /// <summary>
        /// PMT_V5a is MonitorsBase + 1 = 2139226498 and PMT_HardwareRevision is base + 14 =
        /// 2139226511. Members are numbered by position, so changing their order changes these
        /// values.
        /// </summary>
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 8.10089111328125e-05,
                 DisplayOffset = 0.0)]
        PMT_V5a,
 
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.00029541015625,
                 DisplayOffset = 0.0)]
        PMT_V15Pmt,
 
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.00029547119140625,
                 DisplayOffset = 0.0)]
        PMT_V15a,
       
         [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 7.62939453125e-05,
                 DisplayOffset = 0.0)]
        PMT_V3_5d,
 
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 7.62939453125e-05,
                 DisplayOffset = 0.0)]
        PMT_V1_8a,

        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 7.62939453125e-05,
                 DisplayOffset = 0.0)]
        PMT_V1_8d,
 
       [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 7.62939453125e-05,
                 DisplayOffset = 0.0)]
        PMT_PMTCtrlRed,

        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.01271514892578125,
                 DisplayOffset = 0.0)]
        PMT_PMTFeedbackRed,
 
       [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 7.62939453125e-05,
                 DisplayOffset = 0.0)]
        PMT_PMTCtrlGreen,
        
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.01271514892578125,
                 DisplayOffset = 0.0)]
        PMT_PMTFeedbackGreen,

        /// <summary>
        /// PMT_Temperature (base + 11 = 2139226508) is the only member here with a nonzero
        /// DisplayOffset, 22380.8. It shares its word with PMT_CalLightControl in bits 15:0.
        /// </summary>
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} deg. C",
                 DisplayScale = 0.0030517578125,
                 DisplayOffset = 22380.8
        )]
        PMT_Temperature,
        
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} %",
                 DisplayScale = 0.00152587890625,
                 DisplayOffset = 0.0)]
        PMT_CalLightControl,

         /// <summary>
         /// PMT_Flags is Null-packed and has no Status flag, so in this final word only the 3:0
         /// field below is marked Status.
         /// </summary>
         [Lexicon(
            Packing = LexiconAttribute.PackingType.Null,
            Bits = "31:4"
        )]
        PMT_Flags,

         /// <summary>
         /// StartingBit equals the top of the "3:0" range, as in the other monitor enums that set
         /// it.
         /// </summary>
         [Lexicon(
            Status = true,
            Packing = LexiconAttribute.PackingType.UInt16,
            Bits = "3:0",
            StartingBit = 3,
            DisplayFormat = "{0}"
        )]
        PMT_HardwareRevision,
        
    }
}
