/*
 * Keeps one process-wide table of LogMsg objects keyed by byte code and fills in their localized
 * text. Add puts messages into the static Msgs dictionary, the indexer on the singleton reads them
 * back, and GetLocalizedStrings overwrites LocalizedMessage on the ones that are not SysLog. Msgs
 * is static, so the Instance indexer and the static methods share one table. GetLocalizedStrings
 * only sees messages added before it runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using System.Windows;
using System.Resources;
using System.Reflection;

namespace Agilent.MicroArrayScanner.UtilLib
{
    /// <summary>
    /// Stores all LogMsgs in a dictionary whose key is the bytecode
    /// </summary>
    public class LogMsgs
    {
        #region Singleton Stuff
        private static LogMsgs m_Instance = null;
        private static readonly object m_InstanceLock = new object();

        /// <summary>
        /// Singleton access to the logging utility library
        /// </summary>
        public static LogMsgs Instance
        {
            get
            {
                // The lock makes sure that only one LogMsgs is created, even when several threads
                // ask for Instance at the same time.
                lock (m_InstanceLock)
                {
                    if (m_Instance == null)
                    {
                        m_Instance = new LogMsgs();
                    }
                    return m_Instance;
                }
            }
        }
        #endregion Singleton Stuff

        public LogMsg this[int byteCode]
        {
            get
            {
                if (Msgs.ContainsKey(byteCode) == false)
                {
                    // The exception names the missing entry by the lexicon's FQName for that code,
                    // not by the raw number.
                    throw new ApplicationException(String.Format("LogMsg bytecode dictionary does not contain an entry for lexicon entry {0}", ScannerLexicon.Instance[byteCode].FQName));
                }
                else
                {
                    return Msgs[byteCode];
                }
            }
        }

        public static Dictionary<int, LogMsg> Msgs = new Dictionary<int, LogMsg>();

        public static void Add(LogMsg logMsg)
        {
            // A second message with the same byte code makes Dictionary.Add throw
            // ArgumentException, so each code can be registered only once.
            Msgs.Add(logMsg.ByteCode, logMsg);
        }

        public static void GetLocalizedStrings()
        {
            ResourceManager rm = new ResourceManager("UtilLib.Localization.LocalizedLogMessages", Assembly.GetExecutingAssembly());

            foreach (LogMsg lm in Msgs.Values)
            {
                // Messages built with the four-argument constructor are SysLog and keep their
                // empty LocalizedMessage.
                if (lm.Rendering != LogMsg.LogRendering.SysLog)
                {
                    // The resource key is the lexicon's FQName for the byte code; a message
                    // without a resource keeps its own text.
                    lm.LocalizedMessage = rm.GetString(ScannerLexicon.Instance[lm.ByteCode].FQName) ?? lm.Message;
                }
            }
        }
    }
}
