/*
 * An attribute that tags a lexicon item with a flash level, boolean category flags, display
 * settings, a packing type and a bit range. The bit range is kept as text and parsed each time a
 * position property is read.
 */
using System;
using System.Linq;

namespace Agilent.MicroArrayScanner.UtilLib.Lexicon
{
    public class LexiconAttribute : Attribute
    {
        /// <summary>
        /// NoFlash and None share the value 0, so they compare equal.
        /// </summary>
        public enum FlashLevel
        {
            NoFlash = 0,
            None = NoFlash,
            User = 1,
            Service = 2,
            Mfg = 3,
            Devel = 4,
            VeryHigh = 5,
            IndividualCheckOutResults = 6,
            Custom = 7,
            Operational = 8,
        }

        public enum PackingType
        {
            NoPacking = 0,
            Null = 1,
            Bit = 2,
            BitField = 3,
            UInt16 = 4,
            Int16 = 5,
            UInt = 6,
            Int = 7,
        }

        public FlashLevel Flash;
        public bool Status;
        public bool Cmd;
        public bool CmdVal;
        public bool StatusVal;
        public bool EnumeratedStatusVal;
        public bool TraceChannel;
        public bool TraceTrigger;
        public bool TraceTriggerError;
        public bool TraceResult;
        public bool Info;
        public bool Warning;
        public bool HostError;
        public bool DSPError;
        public bool BoardMonitor;

        public bool Browsable = true;
        public double DisplayOffset = 0;
        public string NameFull = "";
        public string NameBrief = "";
        public string DisplayFormat = "";
        public double DisplayScale = 1.0;

        public int StartingBit = 31;
        /// <summary>
        /// Either "high:low" or a single bit number. The default empty string makes both position
        /// properties throw FormatException from int.Parse, so it must be set before either is
        /// read.
        /// </summary>
        public string Bits = "";
        /// <summary>
        /// Bits "7:4" gives 7 here and 4 from LowBitPos; "3" gives 3 for both.
        /// </summary>
        public int HighBitPos
        {
            get
            {
                if (Bits.Contains(":"))
                {
                    return int.Parse(this.Bits.Split(new char[] { ':' })[0]);
                }
                else
                {
                    return int.Parse(this.Bits);
                }

            }
        }

        public int LowBitPos
        {
            get
            {
                if (Bits.Contains(":"))
                {
                    return int.Parse(this.Bits.Split(new char[] { ':' })[1]);
                }
                else
                {
                    return int.Parse(this.Bits);
                }
                
            }
        }
        public PackingType Packing;
        public bool Preserve;

    }
}
