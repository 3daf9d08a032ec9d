using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.SystemLib
{
    // CALIBRATION ACTIVITIES PARAMETERS CLASS
    /// <summary>
    /// This class holds the parameters for the calibration of the ADC and the PMT.
    /// </summary>
    public class CalibActivitiesParamsClass
    {
        // flag controls step in activity sequence enabled/not.
        public bool DoADCCal { get; set; }
        /// <summary>
        /// Each Do flag enables one step of the calibration sequence, so a false flag skips that
        /// step.
        /// </summary>
        public bool DoPMTCal { get; set; }
        public double OffsetNominalValue { get; set; }
        /// <summary>
        /// Offset and gain ratio take relative tolerances, while the dark values below take plain
        /// tolerances.
        /// </summary>
        public double OffsetRelToleranceError { get; set; }
        public double OffsetRelToleranceWarning { get; set; }
        public double GainRatioNominalValue { get; set; }
        public double GainRatioRelToleranceError { get; set; }
        public double GainRatioRelToleranceWarning { get; set; }

        public double DarkOffsetNominalValue { get; set; }
        public double DarkOffsetToleranceError { get; set; }
        public double DarkOffsetToleranceWarning { get; set; }
        public double DarkNoiseNominalValue { get; set; }
        public double DarkNoiseToleranceError { get; set; }
        public double DarkNoiseToleranceWarning { get; set; }

        /// <summary>
        /// Iteration cap and step limit for PMT calibration, which bound its repeated adjustment.
        /// </summary>
        public int MaxPMTIterations { get; set; }
        public double MaxPMTDelta { get; set; }

        /// <summary>
        /// ToString delegates to a shared formatter, so parameter logs follow its format.
        /// </summary>
        public override string ToString()
        {
            return Utils.ParameterObjectToString(this);
        }
    }
}
