/*
 * Holds the target positions, move-completion tolerance and settling time, and sensor settings for
 * one move as plain settable properties, with no checks on their values.
 */
namespace Agilent.MicroArrayScanner.UtilLib
{
    /// <summary>
    /// MoveParam record
    /// </summary>
    public class MoveParamsClass
    {
        public double TargetPosition { get; set; }
        public double TargetPSDPosition { get; set; }

        public double MoveCompletionTolerance { get; set; }
        public double MoveCompletionSettlingTime { get; set; }

        public uint SensorByteCode { get; set; }
        public int SensorDirection { get; set; }
        public int SensorState { get; set; }

        #region other methods

        public override string ToString()
        {
            // The text form comes entirely from Utils.ParameterObjectToString, which is given this
            // instance.
            return Utils.ParameterObjectToString(this);
        }

        #endregion
    }
}
