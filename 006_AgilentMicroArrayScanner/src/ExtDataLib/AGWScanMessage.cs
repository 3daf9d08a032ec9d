/*
 * Holds one scan message as a log level, a numeric message id and its text.
 */
using static Agilent.MicroArrayScanner.UtilLib.LogMsg;

namespace Agilent.MicroArrayScanner.ExtDataLib
{
    public class AGWScanMessage
    {
        public LogLevel Status { get; set; }
        public int MessageID { get; set; }
        public string MessageText { get; set; }
    }
}
