namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.LaserBoardStatus
{

    public enum SPC
    {
        PC2LaserBoardStatusMonitors = 0x7F8500,
    }

    public enum Laser2BoardStatusMonitors
    {
        MonitorsBase2 = 2139422721,
        [LexiconAttribute(
          Status = true,
          EnumeratedStatusVal = true)]
        LaserBoardDetect = 2139422722,
    }

    public enum PC
    {
        PCLaserBoardStatusMonitors = 0x7F8502,
    }

    public enum LaserBoardStatusMonitors
    {
        MonitorsBase = 2139423361,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} mA",
          DisplayScale = 0.048828125,
          DisplayOffset = 0)]
        Laser_DiodeCurrentGreen = 2139423362,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} mA",
          DisplayScale = 0.0244140625,
          DisplayOffset = 0)]
        Laser_DiodeCurrentRed = 2139423363,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.000244140625,
          DisplayOffset = 0)]
        Laser_PDMonitorGreen = 2139423364,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.000244140625,
          DisplayOffset = 0)]
        Laser_PDMonitorRed = 2139423365,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} %",
          DisplayScale = 0.0048828125,
          DisplayOffset = 0)]
        Laser_SetPointGreen = 2139423366,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} %",
          DisplayScale = 0.0048828125,
          DisplayOffset = 0)]
        Laser_SetPointRed = 2139423367,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.000244140625,
          DisplayOffset = 0)]
        Laser_V3_3d = 2139423368,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.000244140625,
          DisplayOffset = 0)]
        Laser_GndA = 2139423369,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.000720800781250000,
          DisplayOffset = 0)]
        Laser_V12aGreen = 2139423370,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.000720800781250000,
          DisplayOffset = 0)]
        Laser_V12aRed = 2139423371,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.Null,
          Bits = "31:9")]
        Laser_Flags = 2139423372,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "8:6",
          StartingBit = 8,
          DisplayFormat = "{0}")]
        Laser_HardwareRevision = 2139423373,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "5:2",
          DisplayFormat = "{0}")]
        Laser_FirmwareID = 2139423374,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "1:1",
          DisplayFormat = "{0:OK;n/a;n/a}")]
        Laser_Red_Temp = 2139423375,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "0:0",
          DisplayFormat = "{0:Ok;n/a;n/a}")]
        Laser_Green_Temp = 2139423376,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.000278320312500000,
          DisplayOffset = 0)]
        Laser_V5a = 2139423377,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} deg. C",
          DisplayScale = 0.010851,
          DisplayOffset = 5632)]
        Laser_Temperature = 2139423378,
    }
}
