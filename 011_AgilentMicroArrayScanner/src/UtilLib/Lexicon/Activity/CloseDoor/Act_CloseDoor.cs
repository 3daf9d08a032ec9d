using System;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.CloseDoor
{
    /// <summary>
    /// PC line reference for Activity.CloseDoor (laid out like Activity.OpenDoor)
    /// </summary>
    public enum PC
    {
        PCErrs                = 0x90F00,
        PCNominals            = 0x90F01,
        PCInfo                = 0x90F02
        }

    /// <summary>
    /// Enum for error codes in Activity.CloseDoor
    /// </summary>
    public enum Errs
    {
        ErrsBase = 0x90F0000,
        [LexiconAttribute(HostError = true)]
        IllegalLoaderArmPos = 0x90F0001,
        [LexiconAttribute(HostError = true)]
        IllegalDoorPos = 0x90F0002,
        [LexiconAttribute(HostError = true)]
        IllegalCassettePos = 0x90F0003,
        [LexiconAttribute(HostError = true)]
        FailedToActivateSensor = 0x90F0004
        }

    /// <summary>
    /// Enum for info messages in Activity.CloseDoor
    /// </summary>
    public enum Info
    {
        InfoBase = 0x90F0200,
        [LexiconAttribute(Info = true)]
        ClosingDoor = 0x90F0201
        }

    /// <summary>
    /// Enum for string-type nominals for Activity.CloseDoor
    /// </summary>
    public enum Nominals
    {
        NominalsStringBase = 0x90F01C0,
        [LexiconAttribute(Flash = LexiconAttribute.FlashLevel.VeryHigh)]
        DoCloseDoor = 0x90F01C1
        }
    }
