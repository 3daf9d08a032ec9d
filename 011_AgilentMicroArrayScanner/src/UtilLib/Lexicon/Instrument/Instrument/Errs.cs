/*
 * Instrument error codes offset from HostErrorCodesBase. Every member except the base is marked
 * HostError = true on the Lexicon attribute.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Instrument.Instrument //Errs
{
    public enum Errs
    {
        /// <summary>
        /// Errors sit 0x100 above the instrument info block at 0x01010100, which bounds offsets to
        /// 0xFF.
        /// </summary>
        HostErrorCodesBase = 0x01010200,
        [Lexicon(HostError = true)]
        ShutDownFailed = HostErrorCodesBase + 0x01,
        [Lexicon(HostError = true)]
        LockUnloadedSubSysFailed = HostErrorCodesBase + 0x02,
        [Lexicon(HostError = true)]
        ConnectFailed = HostErrorCodesBase + 0x03,
        [Lexicon(HostError = true)]
        SaveStateSnapshotFailed = HostErrorCodesBase + 0x04,
        [Lexicon(HostError = true)]
        ResetPMTCalibErrFlagFailed = HostErrorCodesBase + 0x05,
        [Lexicon(HostError = true)]
        BoardsNotDetected = HostErrorCodesBase + 0x06,
    };
}
