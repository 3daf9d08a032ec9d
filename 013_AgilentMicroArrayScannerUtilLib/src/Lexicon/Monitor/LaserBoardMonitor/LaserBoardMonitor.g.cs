namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.LaserBoardMonitor
{

    public enum PC
    {
        PCLaserBoardMonitor = 0x7F0501,
    }


    public enum LaserBoard
    {
        LaserBoardBase = 2131034497,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.BitField,
          Bits = "31:0")]
        Laser_Flags = 2131034498,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.003604003906250,
          DisplayOffset = 0)]
        Laser_V12aGreen = 2131034499,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.003604003906250,
          DisplayOffset = 0)]
        Laser_V12aRed = 2131034500,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.001220703125,
          DisplayOffset = 0)]
        Laser_V3_3d = 2131034501,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.001220703125,
          DisplayOffset = 0)]
        Laser_GndA = 2131034502,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} %",
          DisplayScale = 0.0244140625,
          DisplayOffset = 0)]
        Laser_SetPointGreen = 2131034503,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} %",
          DisplayScale = 0.0244140625,
          DisplayOffset = 0)]
        Laser_SetPointRed = 2131034504,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.001220703125,
          DisplayOffset = 0)]
        Laser_PDMonitorGreen = 2131034505,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.001220703125,
          DisplayOffset = 0)]
        Laser_PDMonitorRed = 2131034506,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} mA",
          DisplayScale = 0.244140625,
          DisplayOffset = 0)]
        Laser_DiodeCurrentGreen = 2131034507,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} mA",
          DisplayScale = 0.1220703125,
          DisplayOffset = 0)]
        Laser_DiodeCurrentGreenRed = 2131034508,
    }
}
