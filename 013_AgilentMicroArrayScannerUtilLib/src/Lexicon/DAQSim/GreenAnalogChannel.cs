/*
 * Codes for the simulated green analog channel: PC code 0x120200 and a Params block at 0x12020040
 * (that code × 0x100 + 0x40), whose fifteen untagged members run 0x12020041 to 0x1202004F.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DAQSim
{
	using Packing = LexiconAttribute.PackingType;
	using FlashLevel = LexiconAttribute.FlashLevel;

	public class GreenAnalogChannel
	{
		public enum PC
		{
			////////////////////////////
			// PC Parameters
				PCParams = 0x120200,			// 32-bits
		}

		public enum Params
		{
			ParamsBase = 0x12020040,
				DACFullScaleVoltage,
				InputVoltageOffset,
				ADCFullScaleVoltage,
				OutputVoltageOffset,
				PMTExponent,
				CalibratedVoltage,
				ReferenceOutputFU,
				ReferenceLightOutputFU,
				DarkOutputFU,
				NoiseOutputFU,
				HighOffsetFU,
				LowOffsetFU,
				Gain,
				PSTimeConstant,
				ExternalIlluminationFU
		};
	};
}
