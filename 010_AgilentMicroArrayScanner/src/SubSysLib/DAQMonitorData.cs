/*
 * Decodes a monitor stream of byte-code and value pairs into per-parameter lists and writes them
 * out. ProcessPayload scans the buffer for code words and passes each code, with the word after
 * it, to Add. Add uses ScannerLexicon entries to split the 32-bit value into one or more scaled
 * parameters, each stored under its own byte code, and keeps codes missing from the lexicon under
 * key 0. OutputData writes a summary CSV plus one text file per key, limited to byteCodes when
 * that list is non-empty.
 */
namespace Agilent.MicroArrayScanner.SubSysLib
{
  using System;
  using System.Collections.Generic;
  using System.IO;

  using Agilent.MicroArrayScanner.CommLib;
  using Agilent.MicroArrayScanner.UtilLib;
  using Agilent.MicroArrayScanner.UtilLib.Lexicon;
  using Lexicon = Agilent.MicroArrayScanner.UtilLib.Lexicon;

  public class DAQMonitorData : DAQDataClass
  {
      public List<int> byteCodes { get; set; }
      /// <summary>
      /// Lists hold doubles, bools or bit strings depending on the entry's packing. Clear replaces
      /// the whole dictionary and re-creates key 0.
      /// </summary>
      public Dictionary<int, List<object>> Data = new Dictionary<int, List<object>>();

    public DAQMonitorData()
    {
      Clear();
      byteCodes = new List<int>();
    }

    public void Clear()
    {
      Data = new Dictionary<int, List<object>>();
      Data.Add(0, new List<object>());
    }

    public void Add(int byteCode, uint value )
    {
      if (!ScannerLexicon.Instance.ContainsByteCode(byteCode))
      {
        Data[0].Add(byteCode);
        return;
      }

      LexiconEntry entry = ScannerLexicon.Instance[byteCode];
      // Only codes with bit 7 set and bit 6 clear are decoded, and only when their entry starts at
      // bit 31; any other code is dropped without being recorded.
      if ((byteCode & 192) == 128)
      {
        if (entry.Attr.HighBitPos == 31)
        {
          int i = 0;
          while (true)
          {
            if (!ScannerLexicon.Instance.ContainsByteCode(byteCode))
            {
              Data[0].Add(byteCode);
              return;
            }

            // Walks consecutive codes, each describing a bit slice of the same value, until an
            // entry has Null packing or its slice ends at bit 0. For example, a code covering bits
            // 31 to 16 followed by one covering bits 15 to 0 stores two values and then stops.
            entry = ScannerLexicon.Instance[byteCode + i];
            
            if (entry.Attr.Packing == Lexicon.LexiconAttribute.PackingType.Null)
              break;

            if (!Data.ContainsKey(entry.ByteCode))
              Data.Add(entry.ByteCode, new List<object>());

            if (entry.Attr.Packing == Lexicon.LexiconAttribute.PackingType.Int)
            {
              // Int casts the word to signed first, so 0xFFFFFFFF is taken as -1 before offset and
              // scale are applied; UInt below keeps it unsigned.
              double convertedValue = ((int)value - entry.Attr.DisplayOffset) * entry.Attr.DisplayScale;
              Data[entry.ByteCode].Add(convertedValue);
            }

            else if (entry.Attr.Packing == Lexicon.LexiconAttribute.PackingType.UInt)
            {
              double convertedValue = ((((double)value) - entry.Attr.DisplayOffset) * entry.Attr.DisplayScale);
              Data[entry.ByteCode].Add(convertedValue);
            }
            else if (entry.Attr.Packing == Lexicon.LexiconAttribute.PackingType.UInt16)
            {
              double convertedValue = (Status.GetUInt16Value(value, entry.Attr.HighBitPos, entry.Attr.LowBitPos) - entry.Attr.DisplayOffset) * entry.Attr.DisplayScale;
              Data[entry.ByteCode].Add(convertedValue);
            }
            else if (entry.Attr.Packing == Lexicon.LexiconAttribute.PackingType.Bit)
            {
              bool convertedValue = Status.GetBit(value, entry.Attr.HighBitPos);
              Data[entry.ByteCode].Add(convertedValue);
            }
            
            else if (entry.Attr.Packing == Lexicon.LexiconAttribute.PackingType.BitField)
            {
              System.Collections.BitArray bb = Status.GetBitFieldValue(value, entry.Attr.HighBitPos, entry.Attr.LowBitPos);
              String bits = "";
              for (int bitcount = 0; bitcount < bb.Length; bitcount++)
              {
                // Set bits show as X and clear bits as -, with two spaces after every fourth bit;
                // bits true, false, true, false give "X-X-  ".
                bits += bb[bitcount] ? "X" : "-";
                if ((bitcount % 4) == 3)
                  bits += "  ";
              }
              Data[entry.ByteCode].Add(bits);
            }

            if (entry.Attr.LowBitPos == 0)
              break;
            i++;
          }
        }
      }
    }

    public override void ProcessPayload()
    {
      uint val;
      // The loop stops 16 bytes before the end, so the value word after a code is always in range.
      // A word counts as a code when its signed value is at least 2130706432, so words with the
      // top bit set are negative and never count. Non-code words are skipped four bytes at a time.
      for( int byteOffset = 0; byteOffset < CalibBuffer.Length-16; )
      {
        val = BitConverter.ToUInt32( CalibBuffer, byteOffset );
        byteOffset += 4;

        if( (int) val >= 2130706432 )
        {
          int byteCode = (int) val;
          val = BitConverter.ToUInt32( CalibBuffer, byteOffset ); byteOffset += 4;
          // A failing entry is printed and skipped, so the rest of the buffer is still decoded.
          try
          {
            Add(byteCode, val);
          }
          catch (Exception e)
          {
            Console.WriteLine(e.Message);
          }
        }
      }
    }

    /// <summary>
    /// Only for keys holding doubles: a missing key throws, and bool or string entries fail the
    /// cast.
    /// </summary>
    public double[] GetMonitorChannel( int byteCode )
    {
      double[] channel = new double[Data[byteCode].Count];
      for (int i = 0; i < Data[byteCode].Count; ++i)
      channel[i] = (double) Data[byteCode][i];
      return channel;
    }

    public override void OutputData( string DataOutputPath, bool overwrite )
    {
      string tmpPath = DataOutputPath;
      if(!overwrite)
        tmpPath = FileUtils.MakeUniqueDirNameFromPath( DataOutputPath );

      if( !Directory.Exists( tmpPath ) )
        Directory.CreateDirectory( tmpPath );

      using( StreamWriter Monitorwriter = new StreamWriter( tmpPath + "\\MonitorSummary.csv" ) )
      {
        Monitorwriter.WriteLine( string.Format( "{0},{1},{2},{3}", "ParamName", "Count", "Mean", "StdDev" ) );

        foreach (int key in Data.Keys)
        {
          // A null or empty filter writes every key; otherwise key 0 is written only if listed.
          // Key 0 gets no summary row but still gets a BadByteCode file.
          if (byteCodes == null || byteCodes.Count == 0 || byteCodes.Contains(key))
          { 
            if (Data[key].Count > 0 && Data[key][0].GetType().ToString() == "System.Double")
            {
              double[] arr = new double[Data[key].Count];
              for (int j = 0; j < Data[key].Count; j++)
                arr[j] = (double)Data[key][j];

              Monitorwriter.WriteLine(string.Format("{0},{1},{2},{3}", ScannerLexicon.Instance[key].ParamName, Data[key].Count, Stats.Mean(arr), Stats.StdDev(arr)));
            }
            else if (key != 0)
              Monitorwriter.WriteLine(string.Format("{0},{1},-,-", ScannerLexicon.Instance[key].ParamName, Data[key].Count));

            using (StreamWriter paramWriter = new StreamWriter(tmpPath + "\\" + (key == 0 ? "BadByteCode" : ScannerLexicon.Instance[key].ParamName) + ".txt"))
            {
              for (int i = 0; i < Data[key].Count; i++)
                paramWriter.WriteLine(Data[key][i].ToString());
            }
          }
        }
      }
    }
  }
}
