/*
 * Builds one shared table of scanner byte codes and dotted names by reading enum members from a
 * fixed list of assemblies through reflection, then answers lookups and filtered listings from
 * that table. The private constructor fills two dictionaries and two sorted lists, and the
 * Instance getter runs it under a lock on first use. The listing methods walk the sorted lists and
 * keep the entries whose LexiconAttribute flag matches the requested group. The hash methods join
 * the name and code of chosen entries in code order and pass the text to Crypt, so their result
 * changes whenever those entries change.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon
{
    public class ScannerLexicon
    {
        /// <summary>
        /// Chooses which LexiconAttribute flag the listing methods filter on; All skips filtering
        /// and is the only group that also returns entries without an attribute.
        /// </summary>
        public enum LexiconEntryGroup
        {
            All,            //All entry types
            Flash,
            Cmd,
            Status,         //defines a status for a subsystem
            StatusVal,      //defines the value of a status for a subsystem
            CmdVal,
            TraceChannel,   //defines a channel in traceLib
            TraceResult,    //defines a result in traceLib
            TraceTrigger,
            TraceTriggerError,
            Info,
            Warning,
            HostError,
            DSPError,
        }

        #region Constants

        // TypeMaskBits may be treated as a uint mask for determining 
        // the scanner param type if the data param value is concatenated 
        // with its scanner param type code.

        public const int TypeMaskBits = 0xC0;   // two bits to set the type of parameter; make non-zero to invent new types
        /// <summary>
        /// These are compared with ByteCode &amp; TypeMaskBits: 0x10045 &amp; 0xC0 = 0x40 makes the
        /// constructor type the entry Float, while 0x10005 &amp; 0xC0 = 0 falls through to Int.
        /// </summary>
        public const int IntMask      = 0x00;
        public const int FloatMask    = 0x40;
        public const int BitFieldMask = 0x80;
        /// <summary>
        /// A code with both bits set, such as 0x100C0, is typed String.
        /// </summary>
        public const int StringMask   = 0xC0;
        #endregion

        #region Public Methods and Properties

        /// <summary>
        /// The ScannerLexicon class is implemented as a singleton.  Only one instance
        /// of it will ever be created, ensuring only one copy of its dictionaries
        /// and names will ever be created.
        /// </summary>
        public static ScannerLexicon Instance
        {
            // The lock keeps two threads from building separate instances on first access. The
            // constructor runs inside it, so the first caller pays for the reflection and receives
            // any exception; m_Instance is set only after construction succeeds, so a failed build
            // is tried again on the next access.
            get
            {
                lock ( ScannerLexicon.m_InstanceLock )
                {
                    if ( m_Instance == null )
                    {
                        m_Instance = new ScannerLexicon();
                    }

                    return m_Instance;
                }
            }
        }

        /// <summary>
        /// Lets callers test for a code before using the int indexer, which throws on unknown
        /// codes.
        /// </summary>
        public bool ContainsByteCode(int byteCode)
        {
            return m_EntriesByByteCode.ContainsKey(byteCode);
        }

        /// <summary>
        /// Matching is exact and case-sensitive, using the dictionary's default string comparer.
        /// </summary>
        public bool ContainsFQName(String FQName)
        {
            return m_EntriesByFQName.ContainsKey(FQName);
        }

        /// <summary>
        /// Indexes into ByteCode dictionary and gets LexiconEntry
        /// </summary>
        public LexiconEntry this[int byteCode]
        {
            get
            {
                // An unknown code raises ApplicationException with the code printed in decimal,
                // not the dictionary's KeyNotFoundException.
                if ( !m_EntriesByByteCode.ContainsKey( byteCode ) )
				{
                    throw new ApplicationException(string.Format("Scanner lexicon does not contain an entry for bytecode '{0}'.", byteCode));
				}

                return m_EntriesByByteCode[ byteCode ];
            }
        }

        /// <summary>
        /// Indexes into FQName dictionary and gets LexiconEntry
        /// </summary>
        public LexiconEntry this[String FQName]
        {
            get
            {
                // An unknown name raises ApplicationException; test with ContainsFQName first to
                // avoid it.
                if ( !m_EntriesByFQName.ContainsKey( FQName ) )
                {
                    throw new ApplicationException( String.Format(
                        "Scanner lexicon does not contain an entry for fully-qualified name '{0}'.", FQName ) );
                }

                return m_EntriesByFQName[ FQName ];
            }
        }
        #endregion

        #region Private Members
        // Use instance of a dictionary to allow lookup by ByteCode
        private Dictionary<int, LexiconEntry> m_EntriesByByteCode = new Dictionary<int, LexiconEntry>();

        // Use instance of a dictionary to allow lookup by FQName
        private Dictionary<string, LexiconEntry> m_EntriesByFQName = new Dictionary<string, LexiconEntry>();

        // Enable retreival without duplication overhead as well
        private List<int>    m_AllByteCodes = new List<int>();  
        /// <summary>
        /// Both lists are sorted at the end of the constructor: codes numerically, names by the
        /// default culture-aware string order. The listing and hash methods iterate these lists, so
        /// their output order does not depend on the order reflection returned the types in.
        /// </summary>
        private List<String> m_AllFQNames   = new List<String>();

        /// <summary>
        /// Set once by the Instance getter; m_InstanceLock guards both the null test and the
        /// assignment.
        /// </summary>
        private static ScannerLexicon m_Instance = null;
        private static readonly Object m_InstanceLock = new Object();
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// The constructor is private to prevent other instances from being created.
        /// 
        /// The constructor will use reflection to get all enum types and
        /// automatically add all of them to the Lexicon.
        /// </summary>
        private ScannerLexicon()
        {
            // libName is this class's namespace, "Agilent.MicroArrayScanner.UtilLib.Lexicon"; only
            // enums whose full names start with it are read, and it is cut off the front of each
            // entry name.
            string c = GetType().FullName;
            string libName = c.Substring(0, c.LastIndexOf('.'));

            //go through all the lexicon enumerators in the listed libraries

            Assembly[] libs = new Assembly[] {
                    AppDomain.CurrentDomain.Load("SubSysLib")  ,
                    AppDomain.CurrentDomain.Load("UILib")      ,
                    AppDomain.CurrentDomain.Load("LogLib")     ,
                    AppDomain.CurrentDomain.Load("SystemLib")  ,
                    AppDomain.CurrentDomain.Load("UtilLib")    ,
                    AppDomain.CurrentDomain.Load("CommLib")    ,
                    AppDomain.CurrentDomain.Load("ExtDataLib") };

            // The seven assemblies were loaded by simple name in the array above; AppDomain.Load
            // throws if any cannot be resolved, so construction fails before any entry is read.
            // Enums are then read library by library in that order.
            foreach(Assembly lib in libs)
            {
                // A library whose other types cannot all be loaded (a WPF library where WPF does
                // not run) still gives the types that did load, its lexicon enums among them.
                Type[] types;
                try { types = lib.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types; }

                foreach (Type tp in types)
                {
                    // Null items come from ex.Types for types that failed to load. The three named
                    // enums are excluded so their members never become lexicon entries, even
                    // though they sit under the same namespace prefix.
                    if (tp != null && tp.FullName.StartsWith(libName) && tp.IsEnum &&
                        tp != typeof(LexiconEntry.ParamTypes) &&
                        tp != typeof(LexiconAttribute.FlashLevel) &&
                        tp != typeof(LexiconEntryGroup))
                    {
                        // If two members of one enum share a value, ToString gives the same name
                        // for both, so the FQName check below throws.
                        foreach (Object obj in Enum.GetValues(tp))
                        {
                            // Only values of 0x10000 and above become entries, which keeps the
                            // upper 16 bits non-zero; ByteCodesBySubSystem reads those bits as the
                            // subsystem number. The (int) casts need each such enum to have int as
                            // its underlying type, since unboxing to another type throws
                            // InvalidCastException.
                            if (((int)obj) >= 0x10000)
                            {
                                LexiconEntry item = new LexiconEntry();

                                item.ByteCode = ((int)obj);
                                item.FQName = (tp.FullName + "." + obj.ToString()).Substring(libName.Length + 1);
                                item.Name = obj.ToString();
                                string[] parts = item.FQName.Split('.');
                                item.ClassName = parts[0];
                                item.SubSystemName = parts[1];

                                // parts[1] always exists because FQName holds at least the enum
                                // name and the member name; a third and fourth part are optional,
                                // and any further parts are ignored.
                                if (parts.Length > 2)
                                {
                                    item.ParamClass = parts[2];
                                }

                                if (parts.Length > 3)
                                {
                                    item.ParamName = parts[3];
                                }


                                // Bits 6 and 7 of the code pick the type: 0x10085 & 0xC0 = 0x80
                                // gives BitField, and 0x100C0 & 0xC0 = 0xC0 gives String.
                                if ((item.ByteCode & TypeMaskBits) == FloatMask)
                                {
                                    item.ParamType = LexiconEntry.ParamTypes.Float;
                                }
                                else if ((item.ByteCode & TypeMaskBits) == BitFieldMask)
                                {
                                    item.ParamType = LexiconEntry.ParamTypes.BitField;
                                }
                                else if ((item.ByteCode & TypeMaskBits) == StringMask)
                                {
                                    item.ParamType = LexiconEntry.ParamTypes.String;
                                }
                                else
                                {
                                    item.ParamType = LexiconEntry.ParamTypes.Int;
                                }

                                // Only the first LexiconAttribute declared directly on the member
                                // is kept; a member without one has no Attr and appears only in
                                // All listings and in no hash.
                                var attributes = (LexiconAttribute[])tp.GetField(obj.ToString()).GetCustomAttributes(typeof(LexiconAttribute), false);

                                if ( attributes.Length > 0 )
                                {
                                    item.Attr = attributes[ 0 ];
                                }

                                // Names must be unique across all seven assemblies; this check
                                // gives a readable message in place of the dictionary's own
                                // exception.
                                if (m_EntriesByFQName.ContainsKey(item.FQName))
                                {
                                    throw new ApplicationException(String.Format("Dictionary FQName '{0}' has already been used.", item.FQName));
                                }

                                m_EntriesByFQName.Add(item.FQName, item);

                                // Codes must also be unique across all assemblies; the message
                                // prints the code as eight hex digits, e.g. 00010045, along with
                                // both clashing names. Any throw here leaves m_Instance null
                                // because the constructor never returns.
                                if ( m_EntriesByByteCode.ContainsKey( item.ByteCode ) )
                                {
                                    throw new ApplicationException( String.Format(
                                        "Dictionary ByteCode {0:X8} for FQName '{1}' has already been assigned to FQName '{2}'.",
                                        item.ByteCode,
                                        item.FQName,
                                        m_EntriesByByteCode[ item.ByteCode ].FQName ) );
                                }

                                m_EntriesByByteCode.Add( item.ByteCode, item );

                                m_AllByteCodes.Add(item.ByteCode);
                                m_AllFQNames.Add(item.FQName);
                            }
                        }
                    }
                }
            }

            // Sorting after all additions gives ascending codes, e.g. 0x10041 before 0x20003,
            // whatever order the assemblies and types were read in.
            m_AllByteCodes.Sort();
            m_AllFQNames.Sort();
        }
        #endregion

        #region Public Enumerated Constants

        /// <summary>
        /// Returns, in ascending order, the codes whose upper 16 bits equal subSystem, so subSystem
        /// 3 matches 0x30000 through 0x3FFFF. Since every code is at least 0x10000, a subSystem of
        /// 0 or below returns an empty list.
        /// </summary>
        public List<Int32> ByteCodesBySubSystem(LexiconEntryGroup entryType, int subSystem)
        {
            List<Int32> ret = new List<Int32>();
            foreach (Int32 key in m_AllByteCodes)
            {
                // Shifting drops the low 16 bits, e.g. 0x30041 >> 16 = 3.
                if (key >> 16 == subSystem)
                {
                    if (entryType == LexiconEntryGroup.All)
                    {
                        ret.Add(key);
                    }
                    else
                    {
                        LexiconEntry item = m_EntriesByByteCode[key];
                        // Entries without a LexiconAttribute never match a specific group.
                        if (item.Attr != null)
                        {
                            switch (entryType)
                            {
                                case LexiconEntryGroup.Cmd:
                                    if (item.Attr.Cmd)ret.Add(key);
                                    break;
                                case LexiconEntryGroup.Flash:
                                    // Flash matches any level whose numeric value is above
                                    // FlashLevel.None.
                                    if (item.Attr.Flash > LexiconAttribute.FlashLevel.None) ret.Add(key);
                                    break;
                                case LexiconEntryGroup.Status:
                                    if (item.Attr.Status)ret.Add(key);
                                    break;
                                case LexiconEntryGroup.StatusVal:
                                    if (item.Attr.StatusVal)ret.Add(key);
                                    break;
                                case LexiconEntryGroup.CmdVal:
                                    if (item.Attr.CmdVal)ret.Add(key);
                                    break;
                                case LexiconEntryGroup.TraceChannel:
                                    if (item.Attr.TraceChannel)ret.Add(key);
                                    break;
                                case LexiconEntryGroup.TraceResult:
                                    if (item.Attr.TraceResult)ret.Add(key);
                                    break;
                                case LexiconEntryGroup.TraceTrigger:
                                    if (item.Attr.TraceTrigger)ret.Add(key);
                                    break;
                                case LexiconEntryGroup.TraceTriggerError:
                                    if (item.Attr.TraceTriggerError)ret.Add(key);
                                    break;
                                case LexiconEntryGroup.Info:
                                    if (item.Attr.Info)ret.Add(key);
                                    break;
                                case LexiconEntryGroup.Warning:
                                    if (item.Attr.Warning)ret.Add(key);
                                    break;
                                case LexiconEntryGroup.HostError:
                                    if (item.Attr.HostError) ret.Add(key);
                                    break;
                                case LexiconEntryGroup.DSPError:
                                    if (item.Attr.DSPError)ret.Add(key);
                                    break;
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Applies the same group filter as ByteCodesBySubSystem to every code, in ascending code
        /// order; each call returns a new list.
        /// </summary>
        public List<Int32> ByteCodes(LexiconEntryGroup entryType)
        {
            List<Int32> ret = new List<Int32>();
            foreach (Int32 key in m_AllByteCodes)
            {
                if (entryType == LexiconEntryGroup.All)
                {
                    ret.Add(key);
                }
                else
                {
                    LexiconEntry item = m_EntriesByByteCode[key];
                    if (item.Attr != null)
                    {
                        switch (entryType)
                        {
                            case LexiconEntryGroup.Cmd:
                                if (item.Attr.Cmd)ret.Add(key);
                                break;
                            case LexiconEntryGroup.Flash:
                                if (item.Attr.Flash > LexiconAttribute.FlashLevel.None) ret.Add(key);
                                break;
                            case LexiconEntryGroup.Status:
                                if (item.Attr.Status)ret.Add(key);
                                break;
                            case LexiconEntryGroup.StatusVal:
                                if (item.Attr.StatusVal)ret.Add(key);
                                break;
                            case LexiconEntryGroup.CmdVal:
                                if (item.Attr.CmdVal)ret.Add(key);
                                break;
                            case LexiconEntryGroup.TraceChannel:
                                if (item.Attr.TraceChannel)ret.Add(key);
                                break;
                            case LexiconEntryGroup.TraceResult:
                                if (item.Attr.TraceResult)ret.Add(key);
                                break;
                            case LexiconEntryGroup.TraceTrigger:
                                if (item.Attr.TraceTrigger)ret.Add(key);
                                break;
                            case LexiconEntryGroup.TraceTriggerError:
                                if (item.Attr.TraceTriggerError)ret.Add(key);
                                break;
                            case LexiconEntryGroup.Info:
                                if (item.Attr.Info)ret.Add(key);
                                break;
                            case LexiconEntryGroup.Warning:
                                if (item.Attr.Warning)ret.Add(key);
                                break;
                            case LexiconEntryGroup.HostError:
                                if (item.Attr.HostError) ret.Add(key);
                                break;
                            case LexiconEntryGroup.DSPError:
                                if (item.Attr.DSPError)ret.Add(key);
                                break;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Applies the same group filter to names and returns them in the sorted order of
        /// m_AllFQNames.
        /// </summary>
        public List<String> FQNames(LexiconEntryGroup entryType)
        {
            List<String> ret = new List<String>();
            foreach (String key in m_AllFQNames)
            {
                if (entryType == LexiconEntryGroup.All)
                {
                    ret.Add(key);
                }
                else
                {
                    LexiconEntry item = m_EntriesByFQName[key];
                    if (item.Attr != null)
                    {
                        switch (entryType)
                        {
                            case LexiconEntryGroup.Cmd:
                                if (item.Attr.Cmd)ret.Add(key);
                                break;
                            case LexiconEntryGroup.Flash:
                                if (item.Attr.Flash > LexiconAttribute.FlashLevel.None) ret.Add(key);
                                break;
                            case LexiconEntryGroup.Status:
                                if (item.Attr.Status)ret.Add(key);
                                break;
                            case LexiconEntryGroup.StatusVal:
                                if (item.Attr.StatusVal)ret.Add(key);
                                break;
                            case LexiconEntryGroup.CmdVal:
                                if (item.Attr.CmdVal)ret.Add(key);
                                break;
                            case LexiconEntryGroup.TraceChannel:
                                if (item.Attr.TraceChannel)ret.Add(key);
                                break;
                            case LexiconEntryGroup.TraceResult:
                                if (item.Attr.TraceResult)ret.Add(key);
                                break;
                            case LexiconEntryGroup.TraceTrigger:
                                if (item.Attr.TraceTrigger)ret.Add(key);
                                break;
                            case LexiconEntryGroup.TraceTriggerError:
                                if (item.Attr.TraceTriggerError)ret.Add(key);
                                break;
                            case LexiconEntryGroup.Info:
                                if (item.Attr.Info)ret.Add(key);
                                break;
                            case LexiconEntryGroup.Warning:
                                if (item.Attr.Warning)ret.Add(key);
                                break;
                            case LexiconEntryGroup.HostError:
                                if (item.Attr.HostError)ret.Add(key);
                                break;
                            case LexiconEntryGroup.DSPError:
                                if (item.Attr.DSPError)ret.Add(key);
                                break;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Joins the FQName and decimal ByteCode of each entry flagged Cmd or Status, in ascending
        /// code order with no separator, e.g. "Host.ScanConfig.X.Y65601" for code 0x10041, and
        /// reduces the text with Crypt.MD5HashInt. Renaming, renumbering or reflagging any such
        /// entry changes the result.
        /// </summary>
        public Int32 DSPLexiconVersion()
        {
            StringBuilder hashMe = new StringBuilder();
            foreach (Int32 key in m_AllByteCodes)
            {
                LexiconEntry item = m_EntriesByByteCode[key];
                if (item.Attr != null)
                {
                    if (item.Attr.Cmd | item.Attr.Status)
                    {
                        hashMe.Append(item.FQName + item.ByteCode.ToString());
                    }
                }
            }
            return Crypt.MD5HashInt(hashMe.ToString());
        }

        /// <summary>
        /// Builds the same input text as DSPLexiconVersion and passes it to Crypt.MD5Hash; the two
        /// select the same entries, so both describe the same set.
        /// </summary>
        public string DSPLexiconHash()
        {
            StringBuilder hashMe = new StringBuilder();
            foreach (Int32 key in m_AllByteCodes)
            {
                LexiconEntry item = m_EntriesByByteCode[key];
                if (item.Attr != null)
                {
                    if (item.Attr.Cmd | item.Attr.Status)
                    {
                        hashMe.Append(item.FQName + item.ByteCode.ToString());
                    }
                }
            }
            return Crypt.MD5Hash(hashMe.ToString());
        }

        /// <summary>
        /// Same scheme as DSPLexiconVersion, but selects entries flagged BoardMonitor.
        /// </summary>
        public Int32 FPGALexiconVersion()
        {
            StringBuilder hashMe = new StringBuilder();
            foreach (Int32 key in m_AllByteCodes)
            {
                LexiconEntry item = m_EntriesByByteCode[key];
                if (item.Attr != null)
                {
                    if (item.Attr.BoardMonitor)
                    {
                        hashMe.Append(item.FQName + item.ByteCode.ToString());
                    }
                }
            }
            return Crypt.MD5HashInt(hashMe.ToString());
        }

        /// <summary>
        /// Same input text as FPGALexiconVersion, passed to Crypt.MD5Hash.
        /// </summary>
        public string FPGALexiconHash()
        {
            StringBuilder hashMe = new StringBuilder();
            foreach (Int32 key in m_AllByteCodes)
            {
                LexiconEntry item = m_EntriesByByteCode[key];
                if (item.Attr != null)
                {
                    if (item.Attr.BoardMonitor)
                    {
                        hashMe.Append(item.FQName + item.ByteCode.ToString());
                    }
                }
            }
            return Crypt.MD5Hash(hashMe.ToString());
        }

        /// <summary>
        /// 
        /// Get the subsystem name based on the byteCode.
        /// 
        /// If the byteCode is not in the table, returns and empty string (not null).
        /// 
        /// </summary>
        public string GetSubSystemName(int byteCode)
        {
            // Tests membership first, so an unknown code returns an empty string instead of
            // reaching the throwing lookup.
            if( !ContainsByteCode( byteCode ) )
            {
                return string.Empty;
            }
            else
            {
                return m_EntriesByByteCode[byteCode].SubSystemName;
            }
        }
        #endregion
    }
}
