namespace Agilent.MicroArrayScanner.DataProcLib
{
    /// <summary>
    /// The acquisition values of one image channel
    /// </summary>
    public class ChannelProperties
    {
        /// <summary>
        /// The channel (0 red, 1 green)
        /// </summary>
        public uint channel { get; set; }
        public double DarkOffsetAverage { get; set; }
        public double DarkOffsetStDev { get; set; }
        public double DarkOffsetMedian { get; set; }
        public uint DarkOffsetNumCounts { get; set; }
        public double Sensitivity { get; set; }
        public double LaserPower { get; set; }
        public double PMTVoltage { get; set; }
        /// <summary>
        /// The pixel value at which the channel saturates
        /// </summary>
        public uint SaturationValue { get; set; }
    }
}
