using SlowStageLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.SlowStage;
using FastStageLex = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor.FastStage;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public partial class Config
    {
        /// <summary>
        /// Instrument configuration keys read by Transform: the scanner datum is the datum position
        /// of the slow stage (X) and of the fast stage (Y).
        /// </summary>
        public enum ConfigParameter
        {
            ScannerDatumX = SlowStageLex.Positions.Datum,
            ScannerDatumY = FastStageLex.Positions.Datum,
        }

        /// <summary>
        /// Instrument configuration keys of the scan activities (read by the instrument when it is
        /// configured). The entries are in the SystemLib lexicon (Lexicon.Activity.*), so the byte
        /// codes stand here as numbers, each with its lexicon name.
        /// </summary>
        public static class AttrCode
        {
            public const int BackSideAFPositionErrorTolerance = 152306504;   // Activity.FindFocus.LinearFitParams.BackSideAFPositionErrorTolerance
            public const int BackSideAFPositionWarningTolerance = 152306505;   // Activity.FindFocus.LinearFitParams.BackSideAFPositionWarningTolerance
            public const int BackSideExpectedAFValue = 152306503;   // Activity.FindFocus.LinearFitParams.BackSideExpectedAFValue
            public const int DoFeedForward = 152372289;   // Activity.FeedForward.Nominals.DoFeedForward
            public const int DoFindFocus = 152307265;   // Activity.FindFocus.Nominals.DoFindFocus
            public const int DoLoadSlide = 152174913;   // Activity.LoadSlide.Nominals.DoLoadSlide
            public const int DoScanSlide = 152896577;   // Activity.ScanSlide.Nominals.DoScanSlide
            public const int FrontSideAFPositionErrorTolerance = 152306501;   // Activity.FindFocus.LinearFitParams.FrontSideAFPositionErrorTolerance
            public const int FrontSideAFPositionWarningTolerance = 152306502;   // Activity.FindFocus.LinearFitParams.FrontSideAFPositionWarningTolerance
            public const int FrontSideExpectedAFValue = 152306500;   // Activity.FindFocus.LinearFitParams.FrontSideExpectedAFValue
            public const int FrontSurfaceMinPos = 152307267;   // Activity.FindFocus.Nominals.FrontSurfaceMinPos
            public const int GlassReflectionIndex = 152307266;   // Activity.FindFocus.Nominals.GlassReflectionIndex
            public const int MaxPositionError = 152307009;   // Activity.FindFocus.DataQuality.MaxPositionError
            public const int MaxSlideSlope = 152372801;   // Activity.FeedForward.SlopeQuality.MaxSlideSlope
            public const int MaxValueOffset = 152307010;   // Activity.FindFocus.DataQuality.MaxValueOffset
            public const int MaxValuePSDMin = 152307012;   // Activity.FindFocus.DataQuality.MaxValuePSDMin
            public const int MaxValueStdDevOffset = 152307011;   // Activity.FindFocus.DataQuality.MaxValueStdDevOffset
            public const int MinNumPointsLinearFit = 152306433;   // Activity.FindFocus.LinearFitParams.MinNumPointsLinearFit
            public const int MinNumPointsSlopeFit = 152372737;   // Activity.FeedForward.SlopeQuality.MinNumPointsSlopeFit
            public const int MinSlideSlope = 152372802;   // Activity.FeedForward.SlopeQuality.MinSlideSlope
            public const int MinValuePSDMax = 152307013;   // Activity.FindFocus.DataQuality.MinValuePSDMax
            public const int PercentMaxAFPosition = 152306499;   // Activity.FindFocus.LinearFitParams.PercentMaxAFPosition
            public const int PercentMaxPeakOne = 152306497;   // Activity.FindFocus.LinearFitParams.PercentMaxPeakOne
            public const int PercentMaxPeakTwo = 152306498;   // Activity.FindFocus.LinearFitParams.PercentMaxPeakTwo
            public const int SlideThicknessLowerLimit = 152306753;   // Activity.FindFocus.SlideThicknessLimits.LowerLimit
            public const int SlideThicknessUpperLimit = 152306754;   // Activity.FindFocus.SlideThicknessLimits.UpperLimit
            public const int SlopeErrorTolerance = 152306507;   // Activity.FindFocus.LinearFitParams.SlopeErrorTolerance
            public const int SlopeWarningTolerance = 152306508;   // Activity.FindFocus.LinearFitParams.SlopeWarningTolerance
            public const int fftN = 152372225;   // Activity.FeedForward.Nominals.fftN
        }
    }
}
