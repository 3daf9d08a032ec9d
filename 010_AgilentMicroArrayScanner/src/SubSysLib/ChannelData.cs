/*
 * Holds the scaled samples of one acquisition channel and reduces them to summary statistics. Add
 * scales each raw value by the shared g_ConversionFactor and flags saturation.
 * ComputeNumericalStats works on the whole list, so it must follow all Add calls and needs
 * BinningFactor set first. WriteSummaryStats then prints the results as one CSV line.
 */
namespace Agilent.MicroArrayScanner.SubSysLib
{
  using System.Collections.Generic;
  using System.IO;
  using Agilent.MicroArrayScanner.UtilLib;

  public class ChannelData
  {
    int m_BinningFactor;

    public List<double> Data { get; set; }
    public bool IsSaturated    { get; set; }
    public double Mean { get; set; }
    public double StdDev { get; set; }
    public double BinnedStdDev { get; set; }
    public double Min { get; set; }
    public double Percentile1 { get; set; }
    public double Median { get; set; }
    public double Percentile99 { get; set; }
    public double Max { get; set; }
    /// <summary>
    /// Static and shared by all channels; the DAQ writers divide a sample index by it to get time
    /// in seconds.
    /// </summary>
    public static double g_SamplingRate = 45000000.0;

    public static double g_ConversionFactor = 4.0;

    public ChannelData()
    {
      Data = new List<double>();
      Clear();
    }
    public void Clear()
    {
      Data.Clear();
      IsSaturated = false;
      Mean = 0.0;
      Median = 0.0;
      BinnedStdDev = 0.0;
      Percentile1 = 0.0;
      Percentile99 = 0.0;
      Min = 0.0;
      Max = 0.0;
    }
    public void Add( ushort value )
    {
      // Example: callers pass 14-bit values, so raw 16383 becomes 65532, which is at least 0xFFFB
      // (65531) and sets saturation, while 16382 becomes 65528 and does not.
      double dVal = value * g_ConversionFactor;
      if( dVal >= 0xFFFB )
      {
        IsSaturated = true;
      }
      Data.Add( dVal );
    }
    public void ComputeNumericalStats()
    {
      double[] arrData = Data.ToArray();
      double[] binData = Stats.Bin( arrData, m_BinningFactor );
      // Sorting comes after binning, so bins are built from samples in acquisition order.
      System.Array.Sort( arrData );

      // With zero or one sample the statistics keep their earlier values.
      if( arrData.Length > 1 )
      {
        Max = arrData[arrData.Length - 1];
        Mean = Stats.Mean( binData );
        StdDev = Stats.StdDev( arrData );
        BinnedStdDev = Stats.StdDev( binData );
        Min = arrData[0];
        Median = Stats.MedianPreSorted( arrData );
        Percentile1 = Stats.PercentilePreSorted( arrData, 1 );
        Percentile99 = Stats.PercentilePreSorted( arrData, 99 );
      }
    }
    public void WriteSummaryStats( StreamWriter dtw )
    {
      dtw.WriteLine( "{0:0.00},{1:0.00},{2:0.00},{3:0.00},{4:0.00},{5:0.00},{6:0.00},{7:0.00}",
        Mean, StdDev, BinnedStdDev, Min, Percentile1, Median, Percentile99, Max
        );
    }
    public int BinningFactor
    {
      get { return m_BinningFactor; }
      set { m_BinningFactor = value; }
    }
  }
}
