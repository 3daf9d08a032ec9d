/*
 * Holds the settings for scanning one slide: an on/off flag for each step of the activity sequence
 * plus numeric limits and tolerances. Every member is a plain auto-property with no checks, so
 * unset values stay at their type defaults (false, 0). ToString hands the whole object to a shared
 * utility to produce its text form.
 */
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.SystemLib
{
    // SCANACTIVITIES PARAMETERS CLASS
    /// <summary>
    /// This class holds the parameters for the scanning of a specific slide.
    /// </summary>
    public class ScanActivitiesParamsClass
    {
        // flags control each step in activity sequence enabled/not.
        public bool DoLoadSlide { get; set; }
        public bool DoFindFocus { get; set; }
        public bool DoScanSlide { get; set; }
        public bool DoEjectSlide { get; set; }
        public bool DoFeedForward { get; set; }
        /// <summary>
        /// StartIndex and StopIndex are not checked against each other here, so any rule about
        /// their order is left to the code that reads them.
        /// </summary>
        public int StartIndex { get; set; }
        public int StopIndex { get; set; }
        public double FrontSurfaceMinPos { get; set; }
        public double PercentMaxPeakOne { get; set; }
        public double PercentMaxPeakTwo { get; set; }
        public double PercentMaxAFPosition { get; set; }
        public double SlideThicknessLowerLimit { get; set; }
        public double SlideThicknessUpperLimit { get; set; }
        public int FirstArraySize { get; set; }
        public int MinNumPointsLinearFit { get; set; }
        /// <summary>
        /// Each expected value below has its own error and warning tolerance; nothing here makes
        /// one wider than the other.
        /// </summary>
        public double FrontSideExpectedAFValue { get; set; }
        public double FrontSideAFPositionErrorTolerance { get; set; }
        public double FrontSideAFPositionWarningTolerance { get; set; }
        public double BackSideExpectedAFValue { get; set; }
        public double BackSideAFPositionErrorTolerance { get; set; }
        public double BackSideAFPositionWarningTolerance { get; set; }
        public double SlopeExpectedValue { get; set; }
        public double SlopeWarningTolerance { get; set; }
        public double SlopeErrorTolerance { get; set; }
        public double MaxPositionError { get; set; }
        public double MaxValueOffset { get; set; }
        public double MaxValueStdDevOffset { get; set; }
        public double MaxValuePSDMin { get; set; }
        public double MinValuePSDMax { get; set; }
        public double MaxSlideSlope { get; set; }
        public double MinSlideSlope { get; set; }
        public double MinNumPointsSlopeFit { get; set; }
        public int NumSkippedCycles { get; set; }
        public double GlassReflectionIndex { get; set; }
	    public int fftN { get; set; }

        public override string ToString()
        {
            return Utils.ParameterObjectToString(this);
        }
    }
}
