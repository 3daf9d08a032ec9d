using System.Collections.Generic;

namespace Agilent.MicroArrayScanner.ExtDataLib
{
    /// <summary>
    /// The results of one scan as SendResults passes them to the external data link: the files
    /// the scan wrote, its attributes and the messages logged while it ran.
    /// </summary>
    public class ScanResults
    {
        public List<string> Files { get; set; }
        public List<AGWScanAttribute> Attributes { get; set; }
        public List<AGWScanMessage> Messages { get; set; }

        public ScanResults()
        {
            Files = new List<string>();
            Attributes = new List<AGWScanAttribute>();
            Messages = new List<AGWScanMessage>();
        }
    }
}
