/*
 * Lists the PSD board's monitor readings as enum members numbered from PSDBoardBase. Each is
 * annotated with its bit range in a 32-bit word, its packing, and a display format and scale. Most
 * are 16-bit fields paired as "31:16" and "15:0", but one word is split three ways into
 * PSD_pot_NULL, PSD_pot_ready and PSD_pot_rd_data. No member sets Status. The PC enum holds one
 * separate constant.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.PSDBoardMonitor
{
    public enum PC
    {
        PCPSDBoardMonitor = 8323841
    }
    public enum PSDBoard
    {
        //
        // Don't change the value of this enum: it is used in firmware
        // to construct SPC commands.
        //
        PSDBoardBase = 2130903425,

        /// <summary>
        /// PSD_PD_green is PSDBoardBase + 1 = 2130903426, and PSD_VN5a is base + 11 = 2130903436.
        /// With the format "{0} cts", a value of 1234 shows as "1234 cts".
        /// </summary>
        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0} cts",
                 DisplayScale = 1,
                 DisplayOffset = 0.0)]
        PSD_PD_green,

        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0} cts",
                 DisplayScale = 1.0,
                 DisplayOffset = 0.0)]
        PSD_PD_red,
         [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0} cts",
                 DisplayScale = 1.0,
                 DisplayOffset = 0.0)]
        PSD_PSDHigh,

        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0} cts",
                 DisplayScale = 1.0,
                 DisplayOffset = 0.0)]
        PSD_PSDLow,


        /// <summary>
        /// Bits 31:17, 16:16 and 15:0 split one word among the three pot members. PSD_pot_ready is
        /// the only member in these enums packed as a single Bit.
        /// </summary>
        [Lexicon( Packing = LexiconAttribute.PackingType.Null,
                 Bits = "31:17",
                 DisplayFormat = "{0}",
                 DisplayScale = 0.0,
                 DisplayOffset = 0.0)]
        PSD_pot_NULL,

        [Lexicon(Packing = LexiconAttribute.PackingType.Bit,
                 Bits = "16:16",
                 DisplayFormat = "{0}",
                 DisplayScale = 0.0,
                 DisplayOffset = 0.0)]
        PSD_pot_ready,

        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0} cts",
                 DisplayScale = 1.0,
                 DisplayOffset = 0.0)]
        PSD_pot_rd_data,

        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.00129443359375,
                 DisplayOffset = 0.0)]
        PSD_V5a,

        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.001220703125,
                 DisplayOffset = 0.0)]
        PSD_V3_3d,

        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                Bits = "31:16",
                DisplayFormat = "{0:F2} V",
                DisplayScale = 0.00440185546875,
                DisplayOffset = 0.0)]
        PSD_V15a,


        /// <summary>
        /// This is the only negative DisplayScale in this enum.
        /// </summary>
        [Lexicon(Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = -0.0014794921875,
                 DisplayOffset = 0.0)]
        PSD_VN5a,
    }
}
