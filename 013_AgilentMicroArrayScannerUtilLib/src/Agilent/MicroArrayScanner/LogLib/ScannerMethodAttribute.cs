using System;

namespace Agilent.MicroArrayScanner.LogLib
{
    /// <summary>
    /// Marks a static method for discovery by reflection. LogMsgBuilder = true marks a
    /// BuildLogMsgs() method that adds the log messages of its class to LogMsgs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class ScannerMethodAttribute : Attribute
    {
        public bool LogMsgBuilder { get; set; }
    }
}
