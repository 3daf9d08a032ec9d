/*
 * Instrument informational codes offset from InfoCodesBase. Every member except the base is tagged
 * Info = true.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument //Info
{
    public enum Info
    {
        InfoCodesBase = 0x01010100,
        [Lexicon(Info = true)]
        ConnectedToInstrument = InfoCodesBase + 0x01,
        [Lexicon(Info = true)]
        InstrumentIdentity = InfoCodesBase + 0x02,
        [Lexicon(Info = true)]
        SaveStateSnapshot = InfoCodesBase + 0x03,
        [Lexicon(Info = true)]
        ResetPMTCalibErrFlag = InfoCodesBase + 0x04,
        [Lexicon(Info = true)]
        DriverBoardHWRevInfo = InfoCodesBase + 0x05,
    };
}
