using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.StateMachines.StateInfo
{
    public enum Info
    {
        /// <summary>
        /// State info uses 0x100102xx, one block above the state errors.
        /// </summary>
        InfoBase = 0x10010200,
        // Indicates that the state has changed.
        StateChange = InfoBase + 0x01,
        // Indicates that the main state of the machine has changed.
        MainStateChange = InfoBase + 0x02,
        // Indicates that the stop immediate flag has been set.
        StopImmediateFlagSet = InfoBase + 0x03,
        // Indicates that the stop immediate flag has been cleared.
        StopImmediateFlagReset = InfoBase + 0x04,
        // Indicates that the stop after slide flag has been set.
        StopAfterSlideFlagSet = InfoBase + 0x05,
        // Indicates that the stop after slide flag is cleared.
        StopAfterSlideFlagReset = InfoBase + 0x06,
        /// <summary>
        /// Laser entries come after the six flag and state change codes, at offsets 0x07 to 0x09.
        /// </summary>
        LaserExtPowerMonitoring = InfoBase + 0x07,
        LaserTempBadReading = InfoBase + 0x08,
        /// <summary>
        /// A new entry takes offset 0x0A.
        /// </summary>
        TotalLaserTempBadReadings = InfoBase + 0x09,
    }
}
