using System;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.InitDoor
{
    /// <summary>
    /// PC line reference for Activity.InitDoor
    /// </summary>
    public enum PC
    {
        /// <summary>
        /// This follows the InitCassette layout, with errors under 0x90700 and info under 0x90701.
        /// </summary>
        PCErrs                = 0x90700,
        PCInfo                = 0x90701
        }

    /// <summary>
    /// Enum for error codes in Activity.InitDoor
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// The base is PCErrs 0x90700 shifted left by 8.
        /// </summary>
        ErrsBase = 0x9070000,
        [LexiconAttribute(HostError = true)]
        IllegalDoorPos = 0x9070001
        }

    /// <summary>
    /// Enum for info messages in Activity.InitDoor
    /// </summary>
    public enum Info
    {
        InfoBase = 0x9070100,
        [LexiconAttribute(Info = true)]
        InitDoor = 0x9070101
        }
    }
