/*
 * Codes for the simulated integrator: PC code 0x120100 and a single parameter,
 * IntegrationPeriodJitter, at 0x12010041.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DAQSim
{
	using Packing = LexiconAttribute.PackingType;
	using FlashLevel = LexiconAttribute.FlashLevel;

	public class Integrator
	{
		public enum PC
		{
			////////////////////////////
			// PC Parameters
				PCParams = 0x120100,			// 32-bits
		}

		public enum Params
		{
			ParamsBase = 0x12010040,
				IntegrationPeriodJitter
		};
	};
}
