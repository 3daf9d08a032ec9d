/*
 * Codes for the simulated red analog channel: PC code 0x120300 and fifteen untagged parameters at
 * 0x12030041 to 0x1203004F, in the same order as the green channel, so each differs from its green
 * twin only in the PC digits.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DAQSim
{
	using Packing = LexiconAttribute.PackingType;
	using FlashLevel = LexiconAttribute.FlashLevel;

	public class RedAnalogChannel
	{
		public enum PC
		{
			////////////////////////////
			// PC Parameters
				PCParams = 0x120300,			// 32-bits
		}

		public enum Params
		{
			ParamsBase = 0x12030040,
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
