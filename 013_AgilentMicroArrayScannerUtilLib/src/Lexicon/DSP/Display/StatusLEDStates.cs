/*
 * Lists the CmdVal values for a status LED state; each is 0x7e040300 plus 1 to 4, and the base
 * member has no attribute and only anchors the numbering.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.Display
{
    /// <summary>
    /// Generated enumeration of Status LED states.
    /// </summary>
    public enum StatusLEDStates
    {
        LEDStatusStatesBase = 0x7e040300,
        [Lexicon(CmdVal = true)]    OffLedState = 0x7e040301,
        [Lexicon(CmdVal = true)]    ErrorLedState = 0x7e040302,
        [Lexicon(CmdVal = true)]    InitializingLedState = 0x7e040303,
        [Lexicon(CmdVal = true)]    ScanningLedState = 0x7e040304,
    }
}
