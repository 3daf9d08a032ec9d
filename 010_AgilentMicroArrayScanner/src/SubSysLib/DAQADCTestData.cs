/*
 * Test variant of the ADC capture: frames are split into the same four channels, but each keeps
 * its raw 14-bit words plus a validity flag per word instead of statistics. MatchPattern checks
 * one channel's words against the pattern expected for an input switch position and adds the
 * results to the caller's good and bad word totals. WriteDataValues prints each word next to its
 * flag. ComputeStats does nothing, so flags change only through MatchPattern.
 */
namespace Agilent.MicroArrayScanner.SubSysLib
{
  using System;
  using System.IO;
  using System.Collections.Generic;
  using Agilent.MicroArrayScanner.UtilLib;
  using Lexicon = Agilent.MicroArrayScanner.UtilLib.Lexicon;

  public class ADCTestChannelData
  {
    public List<ushort> Data { get; set; }
    public List<bool> DataValid { get; set; }

    public ADCTestChannelData()
    {
      Data = new List<ushort>();
      DataValid = new List<bool>();
      Clear();
    }
    public void Clear()
    {
      Data.Clear();
      DataValid.Clear();
    }
    public void Add( ushort value )
    {
      Data.Add( value );
      // Every word starts invalid until MatchPattern marks it.
      DataValid.Add( false );
    }

    public void MatchPattern( Lexicon.DataAcquisition.DAQ.InputSwitchPositions InputSwitchPosition, ref int NumGoodWords, ref int NumBadWords )
    {
      // The first word is read up front, so an empty channel throws, and the PRBS case needs at
      // least three words. Positions not listed below leave every flag false.
      ushort LFSROldValue = Data[0];
      switch (InputSwitchPosition)
      {
        case Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPADCZeroScale:
          for(int i=0; i<Data.Count; i++)
          {
            DataValid[i] = Data[i] == 0;
          }
          break;

        case Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPADCFullScale:
          for(int i=0; i<Data.Count; i++)
          {
            DataValid[i] = Data[i] == 0x3FFF;
          }
          break;

        case Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPADCBitToggle:
          for(int i=0; i<Data.Count; i++)
          {
            DataValid[i] = Data[i] == 0x2AAA;
          }
          break;

        case Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPADCWordToggle:
          for(int i=0; i<Data.Count; i++)
          {
            DataValid[i] = (Data[i] == LFSROldValue)?true:false;
            // Expects the first word and its 14-bit complement to alternate: for a first word of
            // 0x1555 the expected sequence is 0x1555, 0x2AAA, 0x1555, and so on.
            LFSROldValue = (ushort) ((~LFSROldValue) & 0x3FFF);
          }
          break;

        case Lexicon.DataAcquisition.DAQ.InputSwitchPositions.ISPPRBS:
          uint LFSRValue = 0;
          uint LFSRXOR;
          // Seeds a 23-bit register from the complemented words: bit 0 of word 0 lands at bit 22,
          // word 1 fills bits 8 to 21, and the top 8 bits of word 2 fill bits 0 to 7.
          LFSRValue = (uint)((~Data[0] & 0x3FFF) << 22);
          LFSRValue += (uint)((~Data[1] & 0x3FFF) << 8);
          LFSRValue += (uint)((~Data[2] & 0x3FFF) >> 6);
          LFSRValue = LFSRValue & 0x7FFFFF;

          for (int i = 0; i < Data.Count; i++)
          {
            DataValid[i] = (Data[i] == LFSROldValue)?true:false;
            // The next expected word is the complement of register bits 8 to 21, so the first two
            // words match by construction. The register then advances 14 steps per word.
            LFSROldValue = (ushort) ((~(LFSRValue >> 8)) & 0x3FFF);
            for (int j = 0; j < 14; j++)
            {
                // Feedback is the XOR of bits 22 and 17, written as a sum mod 2. Bits above 22 are
                // never masked off, but they never shift back down, so they affect neither the
                // feedback nor the expected words.
                LFSRXOR = (uint)(((LFSRValue >> 22 & 0x1) + (LFSRValue >> 17 & 0x1)) % 2);
                LFSRValue = (LFSRValue << 1) + LFSRXOR;
            }
          }
          break;
      }
      // Counts are added to the caller's totals without resetting them, so several channels can be
      // summed into one pair.
      foreach(bool b in DataValid)
      {
          if(b)
          NumGoodWords += 1;
          else
          NumBadWords += 1;
       
      }
      
    }
  }

  public class DAQADCTestData : DAQDataClass
  {
    public ADCTestChannelData RedHigh   { get; private set; }
    public ADCTestChannelData RedLow    { get; private set; }
    public ADCTestChannelData GreenHigh { get; private set; }
    public ADCTestChannelData GreenLow  { get; private set; }

    public override void SetUpBuffers(CalibBufferParamsClass CBParams)
    {
      base.SetUpBuffers(CBParams);

      RedHigh = new ADCTestChannelData();
      RedLow = new ADCTestChannelData();
      GreenHigh = new ADCTestChannelData();
      GreenLow = new ADCTestChannelData();
    }

    public override void ProcessPayload()
    {
      for (int byteOffset = 0; byteOffset < CalibBuffer.Length; byteOffset += 8)
      {
        ushort val = BitConverter.ToUInt16(CalibBuffer, byteOffset + 0);
        RedHigh.Add((ushort)(0x3FFF & val));

        val = BitConverter.ToUInt16(CalibBuffer, byteOffset + 2);
        RedLow.Add((ushort)(0x3FFF & val));

        val = BitConverter.ToUInt16(CalibBuffer, byteOffset + 4);
        GreenHigh.Add((ushort)(0x3FFF & val));

        val = BitConverter.ToUInt16(CalibBuffer, byteOffset + 6);
        GreenLow.Add((ushort)(0x3FFF & val));
      }
    }
    
     public override void ComputeStats()
    {
    }
    public override void WriteSummary(StreamWriter SW)
    {
      base.WriteSummary(SW);
    }
    public override void WriteDataHeader(StreamWriter SW)
    {
      SW.Write("Time,");
      SW.Write("RedHigh,");
      SW.Write("RedHighValid,");
      SW.Write("RedLow,");
      SW.Write("RedLowValid,");
      SW.Write("GreenHigh,");
      SW.Write("GreeHighValid,");
      SW.Write("GreenLow,");
      SW.Write("GreenLowValid");
      SW.WriteLine();
    }

    public override void WriteDataValues(StreamWriter dtw, int decimation)
    {
      for (int count = 0; count < RedHigh.Data.Count; count++)
      {
        dtw.Write("{0},", ((double)count) * (1 << decimation) / ChannelData.g_SamplingRate);
        dtw.Write("{0},", RedHigh.Data[count]);
        dtw.Write("{0},", RedHigh.DataValid[count]);
        dtw.Write("{0},", RedLow.Data[count]);
        dtw.Write("{0},", RedLow.DataValid[count]);
        dtw.Write("{0},", GreenHigh.Data[count]);
        dtw.Write("{0},", GreenHigh.DataValid[count]);
        dtw.Write("{0},", GreenLow.Data[count]);
        dtw.Write("{0},", GreenLow.DataValid[count]);
        dtw.WriteLine();
      }

    }
  }
}
