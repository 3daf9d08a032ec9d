/*
 * Declares the host hashing error identifiers, HashFile and ParseMD5File, at offsets 1 and 2 from
 * base 202506240; both are flagged HostError.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Crypt
{
    using HEC = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.Crypt;

    public enum PC
    {
        PCErrs = 791040,
    }

    public enum Errs
    {
        ErrorCodesBase = 202506240,

        [LexiconAttribute(HostError = true)]
        HashFile = HEC.Errs.ErrorCodesBase + 1,

        
        [LexiconAttribute(HostError = true)]
        ParseMD5File = HEC.Errs.ErrorCodesBase + 2,
    }
}
