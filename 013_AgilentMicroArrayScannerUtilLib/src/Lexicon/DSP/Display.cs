/*
 * Codes for the display under the DSP. PC codes run 0x7E0400 to 0x7E0403, and the
 * DisplayReadWrite, LastButtonPressed and LEDStatusCommands blocks sit at the first three of those
 * codes × 0x100. DisplayWrite is a command, the last-pressed button is a status tagged
 * EnumeratedStatusVal, and the three LED states are command values.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP
{
	using Packing = LexiconAttribute.PackingType;
	using FlashLevel = LexiconAttribute.FlashLevel;

	namespace Display
	{
		public enum PC
		{
			////////////////////////////
			// Display PC Parameters
				PCDisplayReadWrite = 0x7E0400,			// 32-bits
				PCLastButtonPressed,
				PCLEDStatusCommands,
				PCStatusLEDStates
		}

		public enum DisplayReadWrite
		{
			DisplayReadWriteBase = 0x7E040000,
				[Lexicon(Cmd = true)]
				DisplayWrite,
				[Lexicon(Status = true, EnumeratedStatusVal = true)]	// LastButtonPressed
				DisplayLastButtonPressed
		}

		public enum LEDStatusCommands
		{
			LEDStatusCommandsBase = 0x7E040200,
				[Lexicon(CmdVal = true)]
				RedLedState,
				[Lexicon(CmdVal = true)]
				GreenLedState,
				[Lexicon(CmdVal = true)]
				BlueLedState
		}

		public enum LastButtonPressed
		{
			/// <summary>
			/// ButtonNone to ButtonRight take 0x7E040101 to 0x7E040105.
			/// </summary>
			LastButtonPressedBase = 0x7E040100,
				[Lexicon(StatusVal = true)]
				ButtonNone,
				[Lexicon(StatusVal = true)]
				ButtonUp,
				[Lexicon(StatusVal = true)]
				ButtonDown,
				[Lexicon(StatusVal = true)]
				ButtonLeft,
				[Lexicon(StatusVal = true)]
				ButtonRight
		}
	}
}
