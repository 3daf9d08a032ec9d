/*
 * Numbers the error codes for failed laser power scaling-factor calculations. The members after
 * ErrorBase count up from 167904001 to 167904004.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity.CalibLaserPDWiz
{
    public enum Errs
    {
        ErrorBase = 167904000,

        FailedToCalAllLPScalingFactors,
        FailedToCalLPDACScalingFactors,
        FailedToCalLPADCExtScalingFactors,
        FailedToCalLPADCIntScalingFactors
    }
}
