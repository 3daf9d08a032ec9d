/*
 * Codes for simulated cassette settings: one PC code, 0xF0100, and a Params block at 0xF010000
 * whose untagged members take 0xF010001 to 0xF010004.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.AutoLoaderSim
{
	using Packing = LexiconAttribute.PackingType;
	using FlashLevel = LexiconAttribute.FlashLevel;

	public class CassetteSettings
	{
		public enum PC
		{
			////////////////////////////
			// PC Parameters
				PCParams = 0xF0100,			// 32-bits
		}

		public enum Params
		{
			ParamsBase = 0xF010000,
				SlotNumberOn,
				SlotNumberOff,
				ReadBarcodeFile,
				LoadScanParameters
		};
	};
}
