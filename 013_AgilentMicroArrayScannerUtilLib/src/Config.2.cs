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
    }
}
