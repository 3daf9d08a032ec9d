namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.BoardInfo
{

    public enum SPC
    {
        PCBoardInfo = 0x7F8700,
        PCBoardStatusResult = 0x7F8701,
    }


    public enum BoardStatusResult
    {
        BoardStatusResultBase = 2139554048,
        [LexiconAttribute(
          StatusVal = true)]
        PSDBoard = 2139554049,
        [LexiconAttribute(
          StatusVal = true)]
        DriverBoard = 2139554050,
        [LexiconAttribute(
          StatusVal = true)]
        ALBoard = 2139554051,
        [LexiconAttribute(
          StatusVal = true)]
        LaserBoard = 2139554052,
        [LexiconAttribute(
          StatusVal = true)]
        NoBoard = 2139554053,
        [LexiconAttribute(
          StatusVal = true)]
        UnknownBoard = 2139554054,
    }
}
