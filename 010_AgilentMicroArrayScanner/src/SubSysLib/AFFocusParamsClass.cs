using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    /// <summary>
    /// Container for parameters required for focusing the AF module.
    /// </summary>
    public class AFFocusParamsClass
    {
        /// <summary>
        /// These are plain settable values with no range checks.
        /// </summary>
        public double PSDSlope { get; set; }
        public double PSDIntercept { get; set; }
        public double PSDLowOffset { get; set; }
        public double PSDHighOffset { get; set; }
        public double PSDThreshold { get; set; }
        public double RampTime { get; set; }
        public double PSDTargetPosition { get; set; }
        public double BestFocusPSDValue { get; set; }

        /// <summary>
        /// Construct a string of this object's properties and their values.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The text comes from the shared parameter formatter, so adding a property changes the
            // output.
            return Utils.ParameterObjectToString(this);
        }
    }

    /// <summary>
    /// Container for properties for trace available in AF Focus Tests.
    /// </summary>
    public class AFFocusTraceParamsClass
    {
        /// <summary>
        /// Bounds of the trace. Nothing here enforces that LowPosition is below HighPosition.
        /// </summary>
        public double LowPosition { get; set; }
        public double HighPosition { get; set; }
    }
}
