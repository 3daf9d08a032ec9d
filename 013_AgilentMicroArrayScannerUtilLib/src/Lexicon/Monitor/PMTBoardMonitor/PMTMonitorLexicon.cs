/*
 * Lists the PMT board's monitor readings as enum members, each with a Lexicon attribute giving its
 * bit range, its 16-bit packing, and its display format and scale. Members alternate "31:16" and
 * "15:0", so each consecutive pair shares one 32-bit word. Each member's value is PMTBoardBase
 * plus its position. Unlike the status enums, no member here sets Status = true. The PC enum holds
 * one separate constant.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.PMTBoardMonitor
{
    public enum PC
    {
        PCPMTBoardMonitor = 8323585
    }

    public enum PMTBoard
    {
        //
        // Don't change the value of this enum: it is used in firmware
        // to construct SPC commands.
        //
        PMTBoardBase = 2130837889,

        /// <summary>
        /// PMT_V5a is PMTBoardBase + 1 = 2130837890, and the last member, PMT_CalLightFb, is base +
        /// 12 = 2130837901. Adding or reordering members shifts every later value.
        /// </summary>
        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.001296142578125,
                 DisplayOffset = 0.0)]
        PMT_V5a,

        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.0047265625,
                 DisplayOffset = 0.0)]
        PMT_V15pmt,

        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.0047275390625,
                 DisplayOffset = 0.0)]
        PMT_V15a,

        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.001220703125,
                 DisplayOffset = 0.0)]
        PMT_V3_3d,

        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                Bits = "31:16",
                DisplayFormat = "{0:F2} V",
                DisplayScale = 0.001220703125,
                DisplayOffset = 0.0)]
        PMT_V1_8a,

        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.001220703125,
                 DisplayOffset = 0.0)]
        PMT_V1_8d,

        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.001220703125,
                 DisplayOffset = 0.0)]
        PMT_PMTCtrlRed,

        /// <summary>
        /// PMT_PMTCtrlRed and PMT_PMTFeedbackRed share one word but carry different scales,
        /// 0.001220703125 and 0.20344970703125, so each half of the word is scaled on its own. The
        /// green pair below follows the same pattern.
        /// </summary>
        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.20344970703125,
                 DisplayOffset = 0.0)]
        PMT_PMTFeedbackRed,

        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.001220703125,
                 DisplayOffset = 0.0)]
        PMT_PMTCtrlGreen,
        
        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.20344970703125,
                 DisplayOffset = 0.0)]
        PMT_PMTFeedbackGreen,

        /// <summary>
        /// In "{0:F2} %" the percent sign sits outside the format item, so .NET appends it as
        /// literal text. A value of 37.5 shows as "37.50 %" and is not multiplied by 100, as the
        /// "%" specifier inside the braces would do.
        /// </summary>
        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} %",
                 DisplayScale = 0.0244140625,
                 DisplayOffset = 0.0)]
        PMT_CalLightControl,

        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} %",
                 DisplayScale = 0.0244140625,
                 DisplayOffset = 0.0)]
        PMT_CalLightFb,
    }
}
