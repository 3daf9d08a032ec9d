/*
 * Groups the six manifest rows, one per component, that VersionInfo writes and reads. The
 * constructor creates every item, so none is null and each starts with "NA" fields until a reader
 * fills the rows it finds.
 */
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;

namespace Agilent.MicroArrayScanner.UtilLib.FirmwareManifest
{
    public class ManifestFileDataClass
    {
        public ManifestItemDataClass ScanServer { get; protected set; }
        public ManifestItemDataClass Dsp { get; protected set; }
        public ManifestItemDataClass Fpga { get; protected set; }
        public ManifestItemDataClass UtilLib { get; protected set; }
        public ManifestItemDataClass DspLex { get; protected set; }
        public ManifestItemDataClass FpgaLex { get; protected set; }

        public ManifestFileDataClass()
        {
            ScanServer = new ManifestItemDataClass();
            Dsp = new ManifestItemDataClass();
            Fpga = new ManifestItemDataClass();
            UtilLib = new ManifestItemDataClass();
            DspLex = new ManifestItemDataClass();
            FpgaLex = new ManifestItemDataClass();
        }
   }

}
