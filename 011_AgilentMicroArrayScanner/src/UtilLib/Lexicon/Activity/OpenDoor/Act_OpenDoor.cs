using System;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.OpenDoor
{
    /// <summary>
    /// PC line reference for Activity.OpenDoor
    /// </summary>
    public enum PC
    {
        /// <summary>
        /// OpenDoor errors, nominals and info sit under 0x90E00, 0x90E01 and 0x90E02.
        /// </summary>
        PCErrs                = 0x90E00,
        PCNominals            = 0x90E01,
        PCInfo                = 0x90E02
        }

    /// <summary>
    /// Enum for error codes in Activity.OpenDoor
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// The arm, cassette and door position errors use indices 1 to 3. ReadBarcodes uses the
        /// same names and order, but its codes are distinct.
        /// </summary>
        ErrsBase = 0x90E0000,
        [LexiconAttribute(HostError = true)]
        IllegalLoaderArmPos = 0x90E0001,
        [LexiconAttribute(HostError = true)]
        IllegalCassettePos = 0x90E0002,
        [LexiconAttribute(HostError = true)]
        IllegalDoorPos = 0x90E0003,
        [LexiconAttribute(HostError = true)]
        FailedToDeactivateSensor = 0x90E0004,
        [LexiconAttribute(HostError = true)]
        Error = 0x90E0005
        }

    /// <summary>
    /// Enum for info messages in Activity.OpenDoor
    /// </summary>
    public enum Info
    {
        InfoBase = 0x90E0200,
        [LexiconAttribute(Info = true)]
        OpeningDoor = 0x90E0201
        }

    /// <summary>
    /// Enum for string-type nominals for Activities
    /// </summary>
    public enum Nominals
    {
        /// <summary>
        /// The string offset 0xC0 of PCNominals 0x90E01 gives 0x90E01C0.
        /// </summary>
        NominalsStringBase = 0x90E01C0,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DoOpenDoor = 0x90E01C1
        }
    }
