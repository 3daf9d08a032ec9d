using System;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.General
{
    /// <summary>
    /// PC line reference for Activity.General
    /// </summary>
    public enum PC
    {
        /// <summary>
        /// Activity.General uses line references 0x902xx. No two activities share a PC value, which
        /// keeps their code ranges apart.
        /// </summary>
        PCErrors              = 0x90200,
        PCInfo                = 0x90201,
        PCNominals            = 0x90202
        }

    /// <summary>
    /// Enum for message codes for Activity.General.Information
    /// </summary>
    public enum Info
    {
        /// <summary>
        /// Begin, skip and end messages apply to activities in general, under PCInfo 0x90201.
        /// </summary>
        InfoBase = 0x9020100,
        [LexiconAttribute(Info = true)]
        BeginActivity = 0x9020101,
        [LexiconAttribute(Info = true)]
        SkipActivity = 0x9020102,
        [LexiconAttribute(Info = true)]
        EndActivity = 0x9020103
        }

    /// <summary>
    /// Enum for int-type nominals for Activities
    /// </summary>
    public enum Nominals
    {
        /// <summary>
        /// This is the integer half of PCNominals 0x90202. The one setting is flagged as stored at
        /// the VeryHigh flash level.
        /// </summary>
        NominalsIntBase = 0x9020200,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        ScanSlotOverheadTime = 0x9020201
        }
    }
