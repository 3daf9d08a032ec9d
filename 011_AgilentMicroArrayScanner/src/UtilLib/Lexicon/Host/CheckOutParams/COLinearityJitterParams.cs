/*
 * Gives each linearity-and-jitter check-out parameter a fixed integer code. The codes fall into
 * string, float and int blocks, and each block counts up from its own base constant. Every member
 * except the three base markers carries the Lexicon attribute with the IndividualCheckOutResults
 * flash level.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.CheckOutParams
{
    public enum COLinearityJitterParams
    {
        //************************ Strings ************************

        LinearityJitterStringBase = 0x0C1305C0,

        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        Protocol = LinearityJitterStringBase + 1,

        //************************ Floats *************************

        LinearityJitterBase = 0x0C130540,

        /// <summary>
        /// This attribute applies to vlStartX. The comment line between them does not change that,
        /// so keep each attribute directly above its own member.
        /// </summary>
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        // Scan time parameters
        vlStartX = LinearityJitterBase + 1,         //mm
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        vlStartY = LinearityJitterBase + 2,         //mm
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        vlSizeX = LinearityJitterBase + 3,          //mm
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        vlSizeY = LinearityJitterBase + 4,          //mm			
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        hlStartX = LinearityJitterBase + 5,         //mm		
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        hlStartY = LinearityJitterBase + 6,         //mm
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        hlSizeX = LinearityJitterBase + 7,          //mm
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        hlSizeY = LinearityJitterBase + 8,          //mm

        /// <summary>
        /// The spec values and BarSize continue the float offsets after the eight region entries,
        /// so LinearitySpec is 0x0C130549.
        /// </summary>
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        LinearitySpec = LinearityJitterBase + 9,     //microns
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        JitterSpec = LinearityJitterBase + 10,        //microns
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        BarSize = LinearityJitterBase + 11,         //microns

        //************************ Ints ************************
        LinearityJitterIntBase = 0x0C130500,

        /// <summary>
        /// The int block starts 0x40 below the float base, which leaves offsets 1 to 0x3F. C#
        /// accepts duplicate enum values without complaint, so going past that range would silently
        /// alias a float code.
        /// </summary>
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        SlotNum = LinearityJitterIntBase + 1,
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        HLSlopeRemovedSpec = LinearityJitterIntBase + 2,
    };
}
