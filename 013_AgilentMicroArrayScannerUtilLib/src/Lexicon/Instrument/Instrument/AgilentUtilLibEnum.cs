/*
 * Defines numeric codes for instrument identification. PC lists group codes starting at 0x10100,
 * and Identification numbers its members upward from IDBase, each marked as preserved at the Mfg
 * flash level.
 */
using System.Xml.Serialization;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument
{
    public enum PC
    {
        PCIdentification = 0x10100,
        PCInfoCodes,
        PCHostErrorCodes
    }

    public enum Identification
    {
        /// <summary>
        /// SerialNumber, ScannerMake and ScannerModel follow as 0x010100C1, 0x010100C2 and
        /// 0x010100C3.
        /// </summary>
        IDBase = 0x010100C0,

        [LexiconAttribute(Preserve=true, Flash=LexiconAttribute.FlashLevel.Mfg)]
        SerialNumber,
        
        [LexiconAttribute(Preserve = true, Flash = LexiconAttribute.FlashLevel.Mfg)]
        ScannerMake,
        
        [LexiconAttribute(Preserve = true, Flash = LexiconAttribute.FlashLevel.Mfg)]
        ScannerModel
    }
    
}
