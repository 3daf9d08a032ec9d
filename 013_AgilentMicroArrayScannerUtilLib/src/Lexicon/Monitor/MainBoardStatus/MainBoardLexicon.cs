/*
 * Declares the main controller board's status monitors as enum members, one per reported field.
 * Each member's Lexicon attribute says how to pull the field out of a 32-bit word (a high:low Bits
 * range and a Packing) and how to show it (DisplayFormat, DisplayScale, DisplayOffset). Members
 * take consecutive values after MonitorsBase. Consecutive members split one word between them: a
 * "31:16" field is followed by a "15:0" field, and later groups cut bits 31 to 0 into smaller
 * pieces. The PC enum holds a single separate constant.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.MainBoardStatus
{
    public enum PC
    {
        PCMainBoardStatusMonitors = 8356097
    }
    /// <summary>
    /// Enumerates monitors that report the state of
    /// the main controller board.
    /// </summary>
    public enum MainBoardStatusMonitors
    {
        //
        // Don't change the value of this enum: it is used in firmware
        // to construct SPC commands.
        //
        MonitorsBase = 2139160961,

        /// <summary>
        /// Main_V5 is MonitorsBase + 1 = 2139160962, and each later member adds one, up to
        /// Main_PSDLink at base + 19 = 2139160980. Inserting, removing or reordering a member
        /// shifts the value of every member after it.
        /// </summary>
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 8.10089111328125e-05,
                 DisplayOffset = 0.0)]
        Main_V5,
        
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 7.62939453125e-05,
                 DisplayOffset = 0.0)]
        Main_Gnd,
        
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 0.000275115966796875,
                 DisplayOffset = 0.0)]
        Main_V15a,

        /// <summary>
        /// This is the only member in this enum with a negative DisplayScale.
        /// </summary>
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = -0.000292236328125,
                 DisplayOffset = 0.0)]
        Main_VN15a,

        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 7.62939453125e-05,
                 DisplayOffset = 0.0)]
        Main_Ref2_5,

        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 7.62939453125e-05,
                 DisplayOffset = 0.0)]
        Main_Ref3_3,

        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:16",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 7.62939453125e-05,
                 DisplayOffset = 0.0)]
        Main_V3_5,

        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "15:0",
                 DisplayFormat = "{0:F2} V",
                 DisplayScale = 7.62939453125e-05,
                 DisplayOffset = 0.0)]
        Main_V1_2,

        /// <summary>
        /// Main_Status (31:16) and Main_Temp (15:0) share one word. Null-packed members carry no
        /// Status flag and no scale; in this enum that holds for Main_Status, Main_Flags,
        /// Main_FirmwareRevision and Main_LinkErrors.
        /// </summary>
        [Lexicon(Packing = LexiconAttribute.PackingType.Null,
                 Bits = "31:16"
        )]
        Main_Status,

        /// <summary>
        /// StartingBit is set to 15, the top of its "15:0" range. Main_FPGARevision and
        /// Main_LaserLink do the same with 7 and 3, while the other members leave StartingBit
        /// unset.
        /// </summary>
        [Lexicon(Status = true,
           Packing = LexiconAttribute.PackingType.UInt16,
           StartingBit = 15,
           Bits = "15:0",
           DisplayFormat = "{0:F2} deg. C",
           DisplayScale = 0.00390625,
           DisplayOffset = 0.0
        )]
        Main_Temp,

        /// <summary>
        /// Main_HardwareRevision takes the top four bits, 31:28, and Main_Flags takes the remaining
        /// 27:0 of the same word.
        /// </summary>
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 Bits = "31:28",
                 DisplayFormat = "{0}"
        )]
        Main_HardwareRevision,
        
        [Lexicon(Packing = LexiconAttribute.PackingType.Null,
                 Bits = "27:0"
        )]
        Main_Flags,

        /// <summary>
        /// Main_FirmwareRevision (31:8) and Main_FPGARevision (7:0) split one word.
        /// </summary>
        [Lexicon(Packing = LexiconAttribute.PackingType.Null,
                 Bits = "31:8",
                 DisplayFormat = "{0}"
        )]
        Main_FirmwareRevision,
        
        [Lexicon(Status = true,
                 Packing = LexiconAttribute.PackingType.UInt16,
                 StartingBit = 7,
                 Bits = "7:0",
                 DisplayFormat = "{0}"
        )]
        Main_FPGARevision,

        [Lexicon(Packing = LexiconAttribute.PackingType.Null,
                 Bits = "31:4"
        )]
        Main_LinkErrors,

        /// <summary>
        /// Main_LinkErrors (31:4) and the four one-bit link members, bits 3 down to 0, fill one
        /// word. The .NET format has three sections (positive;negative;zero), so a set bit (1)
        /// shows as "Error", a clear bit (0) shows as "OK", and "n/a" appears only for a negative
        /// value.
        /// </summary>
        [Lexicon(
            Status = true,
            Packing = LexiconAttribute.PackingType.UInt16,
            Bits = "3:3",
            StartingBit = 3,
            DisplayFormat = "{0:Error;n/a;OK}"
        )]
        Main_LaserLink,
        
        [Lexicon(
            Status = true,
            Packing = LexiconAttribute.PackingType.UInt16,
            Bits = "2:2", 
            DisplayFormat = "{0:Error;n/a;OK}"
        )]
        Main_MotorLink,
        
        [Lexicon(
            Status = true,
            Packing = LexiconAttribute.PackingType.UInt16,
            Bits = "1:1", 
            DisplayFormat = "{0:Error;n/a;OK}"
        )]
        Main_LoaderLink,

        [Lexicon(
            Status = true,
            Packing = LexiconAttribute.PackingType.UInt16,
            Bits = "0:0", 
            DisplayFormat = "{0:Error;n/a;OK}"
        )]
        Main_PSDLink,
    }
}
