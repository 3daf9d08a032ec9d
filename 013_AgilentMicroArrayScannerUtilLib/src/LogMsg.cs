using System;
using System.Linq;

namespace Agilent.MicroArrayScanner.UtilLib
{
    /// <summary>
    /// Defines all log messages - generally one for each of the RED interfaces (i.e. each state transition)
    /// The string should have some parameters to present actual data values for event origin, data, & sequence
    /// These message ID parameters can be LUT in the messaging log (Lexicon)
    /// </summary>
    public partial class LogMsg
    {
        /// <summary>
        /// Defines the levels for each log message 
        /// </summary>
        public enum LogLevel
        {
            /// <summary>
            /// Enum order sets the underlying values (LogControl is 0, Hidden is 6), so reordering
            /// members changes any comparison or stored value based on them.
            /// </summary>
            LogControl, /// The highest level, controlling execution and value updates of all messaging logs.
            Error,      ///Used for all errors
            Warning,    ///Used for all warnings
            Info,       ///Used for general information
            Debug,      ///Used for developers to debug code
            All,        ///Show All messages
            Hidden,     ///Must not be Displayed. Only use for writing to hidden log file
            Log = Info,         ///General log entry, shown with the information messages
            Trace = Debug,      ///Tracing of internal steps, shown with the debug messages
            Detailed = All,     ///Detailed tracing, shown only when all messages are logged
        }

        /// <summary>
        ///     Each log message is further categorized by its scope
        ///     The scope is used internally to generate the byte code
        /// </summary>
        public enum LogScope
        {
            /// <summary>
            /// Member order sets the numeric scope values, so new scopes belong at the end.
            /// </summary>
            Utilities,  /// Messages about internal operations in the UtilLib
            Comm,       /// Messages about internal operations in the CommLib
            Subsystem,  /// Messages from subsystem controllers (e.g. laser controller, motors, etc.)
            Instrument, /// Messages from the system class
            Activity,   /// Messages about activity resets and time-out
            Workflow,   /// Messages about starting/completing a workflow (e.g. Scan, Initialize, etc.)
            Script,     /// Messages from the Red Interpreter
            State,      /// Messages about moving to and from states
            UI,         /// Messages from the UI when the user selects something
            MethodScope,/// Messages about the steps inside one method (e.g. an instrument activity)
            Library,    /// Messages from a library class (e.g. a subsystem library)
            PC,         /// Messages about the host PC side of the communication
            Local,      /// Messages local to one class (e.g. command and atom handling)
        } 

        /// <summary>
        /// Chooses the log a message is written to; only non-SysLog renderings get a localized
        /// string.
        /// </summary>
        public enum LogRendering
        {
            SysLog,     /// Logging for Syslog
            UserLog,    /// Logging for User Log
            UserView = UserLog,     /// Shown to the user (user log pane)
            MessageBox = UserLog, ExceptionDialogNoRethrow = UserLog, Dialog = UserLog,    /// Shown to the user (user log pane)
            StatusBar,  /// Shown to the user and in the status bar
            CondensedMultilineText, /// Shown to the user as a condensed line of a multi-line text
            ScanLog     /// Logging for Scan Log
        }

        #region Public Properties 
        /// <summary>
        /// The importance or urgency of the log - on READ access only
        /// </summary>
        public LogLevel Level { get; private set; }

        /// <summary>
        /// The source of the log (e.g. subsystem or UI) - on READ access only
        /// </summary>
        public LogScope Scope { get; private set; }

        /// <summary>
        /// A number for the bytecode lexicon lookup of origins, data, etc (each detected message has one or more data fields that have sequence numbers & requires LUT) - on READ access only
        /// </summary>
        public int ByteCode { get; private set; }

        /// <summary>
        /// The message that will be dsiplayed or recorded - on READ access only
        /// </summary>
        public String Message { get; private set; }

        /// <summary>
        /// The message that will be dsiplayed or recorded and localized with a resource .dll localized for a specific language - on READ access only
        /// </summary>
        public String LocalizedMessage { get; set; }

        /// <summary>
        /// Indicates how this LogEvent should be handled during logging - on READ access only
        /// </summary>
        public LogRendering Rendering { get; private set; }
        #endregion Public Properties

        #region Public Constructors
        /// <summary>
        /// Sets the scope and the level
        /// </summary>
        /// <param name="level"></param>
        /// <param name="scope"></param>
        /// <param name="byteCode"></param>
        /// <param name="message"></param>
        public LogMsg(LogLevel level, LogScope scope, int byteCode, string message)
        {
            // Level, scope and byte code are fixed after construction; only LocalizedMessage can
            // be changed later, by GetLocalizedStrings.
            this.Level = level;
            this.Scope = scope;
            this.ByteCode = byteCode;
            this.Message = message;
            // This overload leaves LocalizedMessage empty rather than null, and SysLog messages
            // are never localized by GetLocalizedStrings, so they keep this empty value.
            this.LocalizedMessage = "";
            // Messages built without an explicit rendering always go to the system log, which also
            // keeps them out of localization.
            this.Rendering = LogRendering.SysLog;
        }

        /// <summary>
        /// Constructor that includes RenderingLevel parameter that defaults to .SysLog.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="scope"></param>
        /// <param name="byteCode"></param>
        /// <param name="message"></param>
        /// <param name="renderingLevel"></param>
        public LogMsg(LogLevel level, LogScope scope, int byteCode, string message, LogRendering renderingLevel)
        {
            this.Level = level;
            this.Scope = scope;
            this.ByteCode = byteCode;
            this.Message = message;
            // Here LocalizedMessage starts as null, unlike the other constructor; it stays null
            // for a SysLog rendering, so readers must handle both null and empty.
            this.LocalizedMessage = null;
            this.Rendering = renderingLevel;
        }
        #endregion Public Constructors
    }
}
