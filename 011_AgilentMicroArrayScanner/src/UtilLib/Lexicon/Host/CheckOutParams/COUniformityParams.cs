/*
 * Assigns fixed integer codes to the uniformity check-out parameters in string, float and int
 * blocks, each counted from its own base. The layout mirrors the linearity-and-jitter enum, with
 * every base exactly 0x100 lower.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.CheckOutParams
{
    public enum COUniformityParams
    {
        //************************ Strings ************************

        UniformityStringBase = 0x0C1304C0,

        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        Protocol = UniformityStringBase + 1,

        //************************ Floats *************************

        UniformityBase = 0x0C130440,

        /// <summary>
        /// The attribute belongs to EdgeX, not to the comment beneath it.
        /// </summary>
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        // Scan time parameters
        EdgeX = UniformityBase + 1,         //mm
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        EdgeY = UniformityBase + 2,         //mm
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        SizeX = UniformityBase + 3,          //mm
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        SizeY = UniformityBase + 4,          //mm			
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        OutlierPercentage = UniformityBase + 5,         //%		

        /// <summary>
        /// GlobalSpec and LocalSpec take float offsets 6 and 7, so GlobalSpec is 0x0C130446.
        /// </summary>
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        GlobalSpec = UniformityBase + 6,     //%
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        LocalSpec = UniformityBase + 7,        //%
        
        
        //************************ Ints ************************
        UniformityIntBase = 0x0C130400,

        /// <summary>
        /// SlotNum here is 0x0C130401, distinct from the same-named linearity-and-jitter member at
        /// 0x0C130501.
        /// </summary>
        [Lexicon(Flash = LexiconAttribute.FlashLevel.IndividualCheckOutResults)]
        SlotNum = UniformityIntBase + 1,
    };
}
