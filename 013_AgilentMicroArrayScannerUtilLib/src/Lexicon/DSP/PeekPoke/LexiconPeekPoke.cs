/*
 * Codes for reading and writing DSP memory: PeekPoke holds the command, address and data items,
 * and PeekPokeCommands lists the command values; each base is its PC number, 0x7e0301 or 0x7e0302,
 * shifted left 8 bits.
 */
namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.DSP.PeekPoke
{
    public enum PC
    {
        PCDebug = 0x7e0300,
        PCPeekPoke,
        PCPeekPokeCommands
    }

    public enum PeekPoke
    {
        PeekPokeBase = 0x7e030100,
        [Lexicon(Cmd = true)]   PeekPokeCommand = 0x7e030101,
        [Lexicon(Cmd = true)]   PeekPokeAddress = 0x7e030102,
        [Lexicon(Cmd = true, Status = true)]   PeekPokeData = 0x7e030103,
    }

    public enum PeekPokeCommands
    {
        PeekPokeCommandsBase = 0x7e030200,
        [Lexicon(CmdVal = true)]    CommandPeek = 0x7e030201,
        [Lexicon(CmdVal = true)]    CommandPoke = 0x7e030202,
        [Lexicon(CmdVal = true)]    CommandSetClock = 0x7e030203,
    }
}
