/*
 * Treats the buffer as a stream of 32-bit test words, held in one TestChannelData with a validity
 * flag per word. MatchPattern compares the words against a DMA counter or PRBS pattern and adds
 * the good and bad counts to the caller's totals. WriteDataValues prints the time and raw word of
 * each sample.
 */
namespace Agilent.MicroArrayScanner.SubSysLib
{
  using System;
  using System.IO;
  using System.Collections.Generic;
  using Agilent.MicroArrayScanner.UtilLib;
  using Lexicon = Agilent.MicroArrayScanner.UtilLib.Lexicon;

  public class TestChannelData
  {
    public List<uint> Data { get; set; }
    public List<bool> DataValid { get; set; }

    public TestChannelData()
    {
      Data = new List<uint>();
      DataValid = new List<bool>();
      Clear();
    }
    public void Clear()
    {
      Data.Clear();
      DataValid.Clear();
    }
    public void Add( uint value )
    {
      Data.Add( value );
      DataValid.Add( false );
    }
    public void MatchPattern( Lexicon.DataAcquisition.DAQ.InputSwitchPositions InputSwitchPosition, ref int NumGoodWords, ref int NumBadWords )
    {
      // The first word is read up front, so an empty channel throws; it also seeds the PRBS
      // register.
      uint LFSRValue = Data[0];
      switch (InputSwitchPosition)
      {
        case Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPDMACounter:
          int counter = 0;
          int badcounter = 0;
          for (int i = 0; i < Data.Count; i++)
          {
            // The expected word packs four consecutive counter bytes, lowest first: counter 254
            // gives bytes FE, FF, 00, 01, that is 0x0100FFFE. The counter starts at 0 and wraps at
            // 256, whatever the first word holds.
            LFSRValue = (uint)(counter + ((((counter + 1) % 0x100) << 8)) + ((((counter + 2) % 0x100) << 16)) + ((((counter + 3) % 0x100) << 24)));
            DataValid[i] = (Data[i] == LFSRValue) ? true : false;
            if (DataValid[i] == false && badcounter < 0x100)
              badcounter += 1;
            counter = (counter + 1) % 0x100;
          }
          break;
        case Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPPRBS:
          uint tmp;
          for (int i = 0; i < Data.Count; i++)
          {
            DataValid[i] = (Data[i] == LFSRValue) ? true : false;
            // The inverted XOR of bits 30 and 27 enters at bit 0, so from a register of 0 the
            // expected words run 0, 1, 3, 7. Word 0 always matches because it is the seed, and the
            // left shift drops the top bit.
            tmp = ((LFSRValue >> 30 ^ LFSRValue >> 27 ^ 1) & 1);
            LFSRValue = (LFSRValue << 1) + tmp;
          }
          break;
      }
      foreach (bool b in DataValid)
      {
        if (b)
          NumGoodWords += 1;
        else
          NumBadWords += 1;

      }
    }
  }

  public class DAQTestData : DAQDataClass
  {
    public TestChannelData Data { get; private set; }

    public DAQTestData()
    {
      Data = new TestChannelData();
    }

    public override void SetUpBuffers( CalibBufferParamsClass CBParams )
    {
      base.SetUpBuffers( CBParams );

      Data = new TestChannelData();
    }

    public override void ProcessPayload()
    {
      // The length needs to be a multiple of 4 for the last ToUInt32 read.
      for( int byteOffset = 0; byteOffset < CalibBuffer.Length; byteOffset += 4 )
      {
        uint val = BitConverter.ToUInt32( CalibBuffer, byteOffset );
        Data.Add( val );
      }
    }

    public override void ComputeStats()
    {
    }
    public override void WriteSummary( StreamWriter SW )
    {
      base.WriteSummary( SW );
    }
    public override void WriteDataHeader( StreamWriter SW )
    {
      SW.Write( "Time," );
      SW.Write( "Data," );
      SW.Write( "DataValid" );
      SW.WriteLine();
    }

    public override void WriteDataValues( StreamWriter SW, int decimation )
    {
      for( int count = 0; count < Data.Data.Count; count++ )
      {
        SW.Write( "{0}," , ((double) count) * (1<<decimation) / ChannelData.g_SamplingRate );
        SW.Write( "{0}" , Data.Data[count] );
        SW.WriteLine();
      }

    }
  }
}
