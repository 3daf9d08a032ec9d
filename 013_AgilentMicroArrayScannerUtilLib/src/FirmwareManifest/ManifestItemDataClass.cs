/*
 * Holds one manifest row as the strings written to or read from the CSV, and parses time and size
 * only on demand. Every field starts as "NA". Time returns DateTime.MinValue and Size returns 0
 * when parsing fails, "NA" included.
 */
using System;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.FirmwareManifest
{
    public class ManifestItemDataClass
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string TimeString { get; set; }
        public string SizeString { get; set; }
        public string Hash { get; set; }

        /// <summary>
        /// Parsed with the current culture, as DateTime.ToString wrote it, so a manifest read under
        /// another culture may parse differently or fall back to MinValue.
        /// </summary>
        public DateTime Time
        {
            get
            {
                try
                {
                    return DateTime.Parse(TimeString);
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }
        }

        public long Size
        {
            get
            {
                try
                {
                    return (long.Parse(SizeString));
                }
                catch
                {
                    return 0;
                }
            }
        }

        public ManifestItemDataClass()
        {
            Name = "NA";
            Version = "NA";
            TimeString = "NA";
            SizeString = "NA";
            Hash = "NA";
        }
    }
}
