using System.Linq;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.SubSysLib
{
    /// <summary>
    /// Container for DCM calibration results
    /// </summary>
    public class ADCDCMDelayParamsClass
    {
        /// <summary>
        /// Raw register copies, kept only for the CSV report. Only Frame decides GoodDelay.
        /// </summary>
        public int StatusRegister { get; protected set; } //reference only
        public int Frame { get; protected set; }
        public int RedLow { get; protected set; } //reference only
        public int RedHigh { get; protected set; } //reference only
        public int GreenLow { get; protected set; } //reference only
        public int GreenHigh { get; protected set; } //reference only
        public bool GoodDelay { get; protected set; }

        //This is a 14 bit field.
        public static int NumADCBits = 14;

        //In any "good" frame, the number of even bits set to 1 should be 3.
        public static int ExpectedNumEvenBits = 3;

        //In any "good" frame, the number of odd bits set to 1 should be 4.
        public static int ExpectedNumOddBits = 4;

        /// <summary>
        /// New instances start as a bad delay with a zero frame.
        /// </summary>
        public ADCDCMDelayParamsClass()
        {
            Initialize();
        }

        /// <summary>
        /// Initialize class members.
        /// </summary>
        public void Initialize()
        {
            // The four channel values are not cleared here. They keep whatever the last SaveDelay
            // stored until it is called again.
            this.StatusRegister = 0;
            this.Frame = 0;
            this.GoodDelay = false;
        }

        /// <summary>
        /// Save delay information to instance fields.
        /// </summary>
        /// <param name="statusRegister">status register that contains "Acq Status:Test mode" check box (AD:AD20)</param>
        /// <param name="frame">Frame value uint16 (AD:AD21)</param>
        /// <param name="ChA">red ramp;ADC;Low Register(MT:403)</param>
        /// <param name="ChB">red ramp;ADC;High Register(MT:404)</param>
        /// <param name="ChC">green ramp;ADC;Low Register(MT:405)</param>
        /// <param name="ChD">green ramp;ADC;High Register(MT:406)</param>
        public void SaveDelay(int statusRegister, int frame, int ChA, int ChB, int ChC, int ChD)
        {
            this.StatusRegister = statusRegister;
            this.Frame = frame;
            this.RedLow = ChA;
            this.RedHigh = ChB;
            this.GreenLow = ChC;
            this.GreenHigh = ChD;
            // GoodDelay is worked out from the frame when it is saved, so it always matches the
            // stored Frame.
            this.GoodDelay = this.IsGoodDelay(this.Frame);
        }

        /// <summary>
        /// Evaluate whether the given frame is good or not by checking frame bits.
        /// 14 bit frame contains 4 high odd bits and 3 high even bits.
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        public bool IsGoodDelay(int frame)
        {
            //Evaluate number of even and odd bits where 1 bit is low bit and 14 bit is high bit
            int mask = 0x1; //always start evaluation from low bit
            // Only bits 0 to 13 are counted, and higher bits are ignored. Bit i counts as even
            // when i is even. Example: 0x3F80 has bits 7 to 13 set, which is four odd (7, 9, 11,
            // 13) and three even (8, 10, 12), so it is good.
            int numEvenBits = 0;
            int numOddBits = 0;
            for (int i = 0; i < ADCDCMDelayParamsClass.NumADCBits; ++i)
            {
                if ((frame & mask) > 0)
                {
                    if (i % 2 == 0)
                    {
                        ++numEvenBits;
                    }
                    else
                    {
                        ++numOddBits;
                    }
                }
                mask <<= 1; //shift mask left by 1 bit
            }
            // A frame is good only if both counts are exact. One extra or missing bit makes it
            // bad.
            return (numOddBits == ADCDCMDelayParamsClass.ExpectedNumOddBits) && (numEvenBits == ADCDCMDelayParamsClass.ExpectedNumEvenBits);
        }

    }
}
