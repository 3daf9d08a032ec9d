/*
 * Saves and restores parameter objects as text files, using Util.Utils to convert an object to and
 * from its string form. Loading fills the object passed in rather than creating a new one.
 */
using Util = Agilent.MicroArrayScanner.UtilLib;

using System.Xml.Serialization;
using System.IO;

namespace Agilent.MicroArrayScanner.SubSysLib
{    
    public class ManageScanParams
    {
        public ManageScanParams()
        {
        }

        #region Methods which save/retrieve user configurable defaults
        public void SerializeObject(object sCls, string name)
        {            
            // Any existing file at the path is overwritten.
            StreamWriter sw = new StreamWriter(name);
            sw.Write(Util.Utils.ParameterObjectToString(sCls));
            sw.Close();
        }

        public void DeSerializeObject(object sCls, string FileName)
        {
            // A missing file, or text of one character or fewer, leaves the object unchanged.
            if (File.Exists(FileName))
            {
                StreamReader sr = new StreamReader(FileName);
                string TempStr = sr.ReadToEnd();
                sr.Close();

                if(TempStr!=null && TempStr.Length >1)
                    Util.Utils.ParameterObjectFromString(sCls, TempStr);
            }
        }
        #endregion
    }
}
