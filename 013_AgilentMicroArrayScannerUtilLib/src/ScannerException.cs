/*
 * Defines the exception types that report scanner errors by numeric message code. Building a
 * ScannerException or UnwindException from a code looks up the registered message text, fills in
 * the parameters and logs the message straight away. ScannerException.Log also appends the
 * lexicon's error-code name and the calling method, and writes a stack dump to the exception log.
 * Message joins the exception's own text with the text of every inner exception. For inner
 * ScannerExceptions it uses only the short message, so their own chains are not repeated.
 * ScannerHardwareException only passes the code through.
 */
using System;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib
{
      /// <summary>
      /// This is the exception class that must be used for 
      /// any Exception that is thrown from ANY Agilent code.
      /// </summary>
      public class ScannerException : ApplicationException
      {
            /// <summary>
            /// Holds the text of this exception alone, without any inner exceptions. Message builds
            /// on this field instead of the base message.
            /// </summary>
            string m_Message = null;

            /// <summary>
            /// The message code the exception was built from. It stays 0 for the constructors that
            /// take a plain string.
            /// </summary>
            public int ByteCode { get; private set; }

            public override string Message
            {
                  get
                  {
                        // Walks the whole inner chain. If the outer text is A, the inner
                        // ScannerException's is B, and B's inner exception's is C, the result is
                        // A, B and C separated by blank lines, because B adds only its
                        // ShortMessage and not its own joined Message.
                        string retStr = m_Message;

                        for (Exception ex = this.InnerException; ex != null; ex = ex.InnerException)
                        {
                              retStr += "\r\n\r\n";
                              // This is an exact type test, so a ScannerHardwareException or other
                              // subclass does not match here and its full joined Message is used.
                              if (ex.GetType().Equals(typeof(ScannerException)))
                                    retStr += ((ScannerException)ex).ShortMessage;
                              else
                                    retStr += ex.Message;
                        }
                        return retStr;
                  }
            }

            public string ShortMessage
            {
                  get
                  {
                        return m_Message;
                  }
            }

            /// <summary>
            /// The string constructors neither log nor set ByteCode.
            /// </summary>
            public ScannerException(string msg)
                  : base(msg)
            {
                  m_Message = msg;
            }

            /// <summary>
            /// The msg is kept as the Exception.Message and also stored in m_Message.
            /// This allows all the code to probe ScannerException.Message
            /// without needing to type check.
            /// </summary>
            /// <param name="msg"></param>
            /// <param name="ex"></param>
            public ScannerException(string msg, System.Exception ex)
                  : base(msg, ex)
            {
                  m_Message = msg;
            }

            public ScannerException(int byteCode, params object[] stringParams)
                  : base()
            {
                  // Logging happens inside the constructor, so an exception that is created but
                  // never thrown is still logged.
                  CreateMessage(byteCode, stringParams);
            }
            public ScannerException(int byteCode, Exception innerEx, params object[] stringParams)
                  : base("", innerEx)
            {
                  CreateMessage(byteCode, stringParams);
            }

            private void CreateMessage(int byteCode, params object[] stringParams)
            {
                  ByteCode = byteCode;
                  // The innermost inner exception, or null when there is none, is passed on for
                  // the exception log.
                  m_Message = Log(byteCode, this.InnerException == null ? null : this.GetBaseException(), stringParams);
            }

            public static string Log(int byteCode, Exception ex, params object[] stringParams)
            {
                  // The code and raw parameters go to the regular log first, whether or not the
                  // formatting below succeeds.
                  Logger.Instance.Log(byteCode, stringParams);

                  string exmsg;
                  LogMsg excpmsg = LogMsgs.Instance[byteCode];
                  try
                  {
                        // A placeholder index beyond the parameters passed makes string.Format
                        // throw. When that happens, the raw template is kept with a marker instead
                        // of losing the message.
                        exmsg = string.Format(excpmsg.Message, stringParams);
                  }
                  catch
                  {
                        exmsg = "(Message formatting failed) " + excpmsg.Message;
                  }
                  exmsg += "\r\n";
                  exmsg += "ErrorCode: " + ScannerLexicon.Instance[byteCode].FQName;

                  // which part throws the error
                  System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
                  // Frame indexes count from this method. Through a constructor, frame 0 is Log,
                  // frame 1 is CreateMessage and frame 2 is the constructor, so frame 3 is
                  // normally the method that created the exception. A derived constructor such as
                  // ScannerHardwareException's adds one level.
                  System.Diagnostics.StackFrame sf = st.GetFrame(3);
                  if (sf != null)
                  {
                        exmsg += "\r\n";
                        exmsg += "Thrown By: " + sf.GetMethod().DeclaringType.Name + "." + sf.GetMethod().Name;
                  }

                  System.Text.StringBuilder sb = new System.Text.StringBuilder();
                  sb.AppendLine();
                  sb.AppendLine("########################################################################################################################################################################################");
                  sb.AppendLine();
                  sb.AppendLine(DateTime.Now.ToString("yy-MM-dd HH:mm:ss.ff"));
                  sb.AppendLine(exmsg);
                  // Lists the stack from the constructor frame outward, skipping Log and
                  // CreateMessage.
                  for (int i = 2; i < st.FrameCount; i++)
                  {
                        System.Diagnostics.StackFrame stf = st.GetFrame(i);
                        sb.AppendLine("    " + stf.GetMethod().DeclaringType.Name + "." + stf.GetMethod().Name);
                  }
                  sb.AppendLine();
                  // ex is the innermost exception of the chain, not necessarily the direct inner
                  // one.
                  if (ex != null)
                  {
                        sb.AppendLine("InnerException:");
                        sb.AppendLine(ex.ToString());
                  }

                  // Without an inner exception ex is null, so the dump is written on construction.
                  if (ex == null || ex is ScannerException == false)
                  {
                        // The dump is skipped only when the innermost exception is itself a
                        // ScannerException.
                        Logger.Instance.LogException(sb.ToString());
                  }
                  // Only the formatted message, the code name and the thrower line are returned;
                  // the timestamp and stack listing stay in the dump.
                  return exmsg;
            }
      }

      // ********************************************************
      // SaveArea exceptions (to unwind the dll call stack for rollback Cassette updates)
      public class UnwindException : ApplicationException
      {
            string m_Message = null;

            public int ByteCode { get; private set; }

            /// <summary>
            /// Joins the inner chain the same way as ScannerException.Message.
            /// </summary>
            public override string Message
            {
                  get
                  {
                        string retStr = m_Message;

                        for (Exception ex = this.InnerException; ex != null; ex = ex.InnerException)
                        {
                              retStr += "\r\n\r\n";
                              if (ex.GetType().Equals(typeof(ScannerException)))
                                    retStr += ((ScannerException)ex).ShortMessage;
                              else
                                    retStr += ex.Message;
                        }
                        return retStr;
                  }
            }

            /// <summary>
            /// Uses the parameterless base constructor, so there is no inner exception.
            /// </summary>
            public UnwindException(int byteCode, params object[] stringParams)
            {
                  CreateMessage(byteCode, stringParams);
            }
            public UnwindException(int byteCode, Exception innerEx, params object[] stringParams)
                  : base("", innerEx)
            {
                  CreateMessage(byteCode, stringParams);
            }

            private void CreateMessage(int byteCode, params object[] stringParams)
            {
                  ByteCode = byteCode;
                  m_Message = Log(byteCode, stringParams);
            }

            /// <summary>
            /// Logs and formats like ScannerException.Log, but adds no error-code name and writes
            /// no stack dump.
            /// </summary>
            public static string Log(int byteCode, params object[] stringParams)
            {
                  Logger.Instance.Log(byteCode, stringParams);

                  string exmsg;
                  LogMsg excpmsg = LogMsgs.Instance[byteCode];
                  try
                  {
                        exmsg = string.Format(excpmsg.Message, stringParams);
                  }
                  catch
                  {
                        exmsg = "(Message formatting failed) " + excpmsg.Message;
                  }
                  return exmsg;
            }         
      }

    public class ScannerHardwareException : ScannerException
      {
            /// <summary>
            /// Passes straight to the ScannerException code constructor, so it logs and dumps the
            /// same way.
            /// </summary>
            public ScannerHardwareException(int byteCode, params object[] stringParams)
                  : base(byteCode, stringParams)
            {
            }
      }
}
