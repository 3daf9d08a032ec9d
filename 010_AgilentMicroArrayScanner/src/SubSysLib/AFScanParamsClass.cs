using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    /// <summary>
    /// Container for Scan Parameters AutoFocus module.
    /// </summary>
    public class AFScanParamsClass
    {
        /// <summary>
        /// Held as an int flag rather than a bool.
        /// </summary>
        public int IsDepthScan { get; set; }

        /// <summary>
        /// Construct a string of this object's properties and their values.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Utils.ParameterObjectToString(this);
        }
    }

    /// <summary>
    /// Container for depthscan paramaters in AF module.
    /// </summary>
    public class AFDepthScanParamsClass
    {
        /// <summary>
        /// Nothing here checks these against each other, for example that Start, Stop and Inc agree
        /// with the number of lines.
        /// </summary>
        public int DepthScanLines { get; set; }
        public double DepthScanInc { get; set; }
        public double DepthScanStart { get; set; }
        public double DepthScanStop { get; set; }

        /// <summary>
        /// Construct a string of this object's properties and their values.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Utils.ParameterObjectToString(this);
        }
    }
}
