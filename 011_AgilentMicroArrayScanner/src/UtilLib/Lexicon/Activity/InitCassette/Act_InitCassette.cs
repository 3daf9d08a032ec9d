using System;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.InitCassette
{
    /// <summary>
    /// PC line reference for Activity.InitCassette
    /// </summary>
    public enum PC
    {
        /// <summary>
        /// The error range starts at offset 0x00 of PCErrs 0x90800. The first code is therefore
        /// 0x9080001.
        /// </summary>
        PCErrs                = 0x90800,
        PCInfo                = 0x90801
        }

    /// <summary>
    /// Enum for error codes in Activity.InitCassette
    /// </summary>
    public enum Errs
    {
        /// <summary>
        /// The base has index 0 and is not flagged. Only the entries after it are host errors.
        /// </summary>
        ErrsBase = 0x9080000,
        [LexiconAttribute(HostError = true)]
        IllegalLoaderArmPos = 0x9080001
        }

    /// <summary>
    /// Enum for info messages in Activity.InitCassette
    /// </summary>
    public enum Info
    {
        InfoBase = 0x9080100,
        [LexiconAttribute(Info = true)]
        InitCassette = 0x9080101
        }
    }
