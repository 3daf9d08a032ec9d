namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.DriverBoardMonitor
{

    public enum PC
    {
        PCDriverBoardMonitor = 0x7F0601,
    }


    public enum DriverBoard
    {
        DriverBoardBase = 2131100033,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} A",
          DisplayScale = 0.00029296875,
          DisplayOffset = 0)]
        Driver_SsReference = 2131100034,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 20.823,
          DisplayOffset = 10.443)]
        Driver_Spare = 2131100035,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} A",
          DisplayScale = 0.00254174804687500,
          DisplayOffset = 2048)]
        Driver_FSDrive = 2131100036,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} A",
          DisplayScale = 0.00254174804687500,
          DisplayOffset = 2048)]
        Driver_AFDrive = 2131100037,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.013427734375,
          DisplayOffset = 0)]
        Driver_V45a = 2131100038,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} deg. C",
          DisplayScale = 0.009765625,
          DisplayOffset = 6994)]
        Driver_Temp = 2131100039,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.0013916015625,
          DisplayOffset = 0)]
        Driver_V5a = 2131100040,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.001220703125,
          DisplayOffset = 0)]
        Driver_V3_3d = 2131100041,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.003604003906250,
          DisplayOffset = 0)]
        Driver_V12a = 2131100042,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = -0.0035068359375,
          DisplayOffset = 0)]
        Driver_Vn12a = 2131100043,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} A",
          DisplayScale = 0.006260009765625000,
          DisplayOffset = 2048)]
        Driver_FSCurrent = 2131100044,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} A",
          DisplayScale = 0.006260009765625000,
          DisplayOffset = 2048)]
        Driver_AFCurrent = 2131100045,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.BitField,
          Bits = "31:0")]
        Driver_Flags = 2131100046,
    }
}
