/*
 * Describes one lexicon item by its byte code, names and parameter type, and holds its
 * LexiconAttribute.
 */
using System;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon
{
    public class LexiconEntry
    {
        public enum ParamTypes
        {
            Int = 0,
            Float = 1,
            BitField = 2,
            String = 3,
        };
        

        public int ByteCode;
        public string FQName;
        public string Name;
        public string ClassName;
        public string SubSystemName;
        public string ParamClass;
        public string ParamName;
        public ParamTypes ParamType;
        public LexiconAttribute Attr;
 
        /// <summary>
        /// Indexed by the ParamTypes value, so its order must match the enum values 0 to 3.
        /// </summary>
        private string[] strParamTypes = new string[]{
                 "Int",
                 "Float",
                 "BitField",
                 "String",
        };

        public string ParamTypeName
        {
            get
            {
                return strParamTypes[(int)this.ParamType];
            }
        }
 
         /// <summary>
         /// Keeps FQName from the first dot onward, dot included: A.B.C gives .B.C. A name without
         /// a dot makes Substring throw.
         /// </summary>
         public string PQName
        {
            get
            {
                return FQName.Substring(FQName.IndexOf('.'));
            }
        }
   }
}
