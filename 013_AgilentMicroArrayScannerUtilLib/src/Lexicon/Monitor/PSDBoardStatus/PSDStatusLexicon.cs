/*
 * Declares the PSD board's status fields in PSDBoardStatusMonitors, numbered from MonitorsBase and
 * annotated like the other monitor enums with bit range, packing and display settings. A second
 * enum, PSD2BoardStatusMonitors, has its own base and one enumerated status member. Constants for
 * the two groups sit in PC and SPC.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.PSDBoardStatus
{
    public enum PC
    {
        PCPSDBoardStatusMonitors = 8356610
    }

    public enum PSDBoardStatusMonitors
    {
        //
       // Don't change the value of this enum: it is used in firmware
        // to construct SPC commands.
        //
        MonitorsBase = 2139292289,


        /// <summary>
        /// PSD_V5a is MonitorsBase + 1 = 2139292290, and PSD_FirmwareID is base + 7 = 2139292296.
        /// </summary>
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.00025888671875,
                 DisplayOffset = 0.0)]
        PSD_V5a,
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.000244140625,
                 DisplayOffset = 0.0)]
        PSD_V3_5d,
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.0011004638671875,
                 DisplayOffset = 0.0)]
        PSD_V15a,
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = -0.000369873046875,
                 DisplayOffset = 0.0)]
        PSD_VN5a,
        /// <summary>
        /// PSD_Flags (31:7), PSD_HardwareRevision (6:4) and PSD_FirmwareID (3:0) divide the last
        /// word, and only the latter two are flagged Status.
        /// </summary>
        [Lexicon(
            Packing = LexiconAttribute.PackingType.Null,
            Bits = "31:7"
        )]
        PSD_Flags,
        [Lexicon(
            Status = true,
            Packing = LexiconAttribute.PackingType.UInt16,
            Bits = "6:4",
            StartingBit = 6,
            DisplayFormat = "{0}"
        )]
        PSD_HardwareRevision,
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "3:0",
                 DisplayFormat = "{0}"
        )]
        PSD_FirmwareID,
    }

    public enum PSD2BoardStatusMonitors
    {
        //
        // Don't change the value of this enum: it is used in firmware
        // to construct SPC commands.
        //
        MonitorsBase2 = 2139291649,

        /// <summary>
        /// PSDBoardDetect is MonitorsBase2 + 1 = 2139291650. It gives no bits, packing or format,
        /// only Status and EnumeratedStatusVal.
        /// </summary>
        [Lexicon(Status = true,
                 EnumeratedStatusVal = true)]
        PSDBoardDetect
    }

    public enum SPC
    {
        PC2PSDBoardStatusMonitors = 8356608
    }

}
