/*
 * Holds five numeric scan settings as plain settable properties, and turns them into text through
 * Utils.ParameterObjectToString.
 */
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.CommLib;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    public class SSScanParamsClass
    {
        public double NumScanLines { get; set; }
        public double IncrementDistance { get; set; }
        public double LowScanRegionEdge { get; set; }
        public double ScanVelocity { get; set; }
        public double ScanBaseVelocity { get; set; }

        /// <summary>
        /// The whole object is handed to the utility, which builds the text.
        /// </summary>
        public override string ToString()
        {
            return Agilent.MicroArrayScanner.UtilLib.Utils.ParameterObjectToString(this);
        }
    }
}
