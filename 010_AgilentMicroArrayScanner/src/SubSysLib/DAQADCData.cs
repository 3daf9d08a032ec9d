/*
 * Splits an interleaved calibration buffer into four ChannelData channels, red and green each at
 * high and low gain, then computes per-channel statistics and writes them out as CSV. SetUpBuffers
 * must run first, since it creates fresh channels and hands each the buffer's binning factor.
 * ProcessPayload fills them, ComputeStats reduces them, and the Write methods read the results.
 */
namespace Agilent.MicroArrayScanner.SubSysLib
{
  using System;
  using System.IO;

  public class DAQADCData : DAQDataClass
  {
    public ChannelData RedHigh { get; private set; }
    public ChannelData RedLow { get; private set; }
    public ChannelData GreenHigh { get; private set; }
    public ChannelData GreenLow { get; private set; }

    public override void SetUpBuffers( CalibBufferParamsClass CBParams )
    {
      base.SetUpBuffers( CBParams );

      // New objects on each call, so data from an earlier buffer is dropped.
      RedHigh = new ChannelData();
      RedLow = new ChannelData();
      GreenHigh = new ChannelData();
      GreenLow = new ChannelData();

      RedHigh.BinningFactor = CBParams.BinningFactor;
      RedLow.BinningFactor = CBParams.BinningFactor;
      GreenHigh.BinningFactor = CBParams.BinningFactor;
      GreenLow.BinningFactor = CBParams.BinningFactor;
    }

    public override void ProcessPayload()
    {
      // Each 8-byte frame holds four 16-bit words in machine byte order, in the order RedHigh,
      // RedLow, GreenHigh, GreenLow, and the 0x3FFF mask keeps the low 14 bits. The buffer length
      // needs to be a multiple of 8, since BitConverter throws when fewer than two bytes remain.
      for( int byteOffset = 0; byteOffset < CalibBuffer.Length; byteOffset += 8 )
      {
        ushort val = BitConverter.ToUInt16( CalibBuffer, byteOffset + 0 );
        RedHigh.Add( (ushort) (0x3FFF & val) );

        val = BitConverter.ToUInt16( CalibBuffer, byteOffset + 2 );
        RedLow.Add( (ushort) (0x3FFF & val) );

        val = BitConverter.ToUInt16( CalibBuffer, byteOffset + 4 );
        GreenHigh.Add( (ushort) (0x3FFF & val) );

        val = BitConverter.ToUInt16( CalibBuffer, byteOffset + 6 );
        GreenLow.Add( (ushort) (0x3FFF & val) );
      }
    }
    public override void ComputeStats()
    {
      RedHigh.ComputeNumericalStats();
      RedLow.ComputeNumericalStats();
      GreenHigh.ComputeNumericalStats();
      GreenLow.ComputeNumericalStats();
    }

    public override void WriteSummary( StreamWriter dtw )
    {
      base.WriteSummary( dtw );
      // This header lists the columns that WriteSummaryStats writes, and its
      // values line has BinnedStdDev after StdDev.
      dtw.WriteLine( "#,Channel,Mean,StdDev,BinnedStdDev,Min,Percentile1,Median,Percentile99,Max" );
      dtw.Write( "#,RedHigh," );
      RedHigh.WriteSummaryStats( dtw );
      dtw.Write( "#,RedLow," );
      RedLow.WriteSummaryStats( dtw );
      dtw.Write( "#,GreenHigh," );
      GreenHigh.WriteSummaryStats( dtw );
      dtw.Write( "#,GreenLow," );
      GreenLow.WriteSummaryStats( dtw );
    }
    public override void WriteDataHeader( StreamWriter dtw )
    {
      dtw.Write( "Time," );
      dtw.Write( "RedHigh," );
      dtw.Write( "RedLow," );
      dtw.Write( "GreenHigh," );
      dtw.Write( "GreenLow" );
      dtw.WriteLine();
    }

    public override void WriteDataValues( StreamWriter dtw, int decimation )
    {
      for( int count = 0; count < RedHigh.Data.Count; count++ )
      {
        // Sample time in seconds is count times 2^decimation over the sampling rate; for count 10
        // and decimation 2 that is 40 / 45,000,000, about 0.89 microseconds.
        dtw.Write( "{0}," , ((double) count) * (1<<decimation) / ChannelData.g_SamplingRate );
        dtw.Write( "{0}," , RedHigh.Data[count] );
        dtw.Write( "{0}," , RedLow.Data[count] );
        dtw.Write( "{0}," , GreenHigh.Data[count] );
        dtw.Write( "{0}," , GreenLow.Data[count] );
        dtw.WriteLine();
      }

    }
  }
}
