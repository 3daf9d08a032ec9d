/*
 * Gives the instrument connection's lexicon codes, its IP address and TCP port, as int constants
 * for configuration lookups.
 */
using AppCfgLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.AppConfig;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public partial class HostConfigClass
    {
        /// <summary>
        /// Application configuration keys of the instrument connection.
        /// </summary>
        public static class HostConfigParams
        {
            /// <summary>
            /// The casts turn lexicon enum values into int constants.
            /// </summary>
            public const int DSP_HOST = (int)AppCfgLex.Addresses.IPAddress;
            public const int DSP_PORT = (int)AppCfgLex.Addresses.TCPPort;
        }
    }
}
