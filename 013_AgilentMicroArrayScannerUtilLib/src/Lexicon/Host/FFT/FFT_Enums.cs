/*
 * Gives the host FFT component one PC group code and a single HostError identifier, MathNetError.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.FFT
{
    using HEC = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.FFT;

    public enum PC
    {
        PCErrs = 790272,
    }

    public enum Errs
    {
        ErrorCodesBase = 202309632,

        [LexiconAttribute(HostError = true)]
        MathNetError = HEC.Errs.ErrorCodesBase + 1,
    }
}
