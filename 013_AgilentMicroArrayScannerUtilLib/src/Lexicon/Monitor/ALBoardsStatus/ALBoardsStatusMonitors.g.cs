namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.ALBoardsStatus
{

    public enum SPC
    {
        PC2ALBoardsStatusMonitors = 0x7F8400,
        PCBoardStatusResult = 0x7F8401,
    }

    public enum PC
    {
        PCALBoardsStatusMonitors = 0x7F8402,
    }


    public enum ALBoardsStatusMonitors
    {
        MonitorsBase = 2139357825,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.Null,
          Bits = "31:0")]
        AL_Flags = 2139357826,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.Null,
          Bits = "31:9",
          DisplayFormat = "")]
        AL_Status = 2139357827,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "8:8",
          StartingBit = 8,
          DisplayFormat = "{0:OK;n/a;Fail}")]
        AL_Link = 2139357828,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "7:5",
          DisplayFormat = "{0}")]
        AL_FirmwareID = 2139357829,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "4:2",
          DisplayFormat = "{0}")]
        AL_HardwareRevisionDriver = 2139357830,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "1:0",
          DisplayFormat = "{0}")]
        AL_HardwareRevisionCassette = 2139357831,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.000278320312500000,
          DisplayOffset = 0)]
        AL_V5SensorLED = 2139357832,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.000278320312500000,
          DisplayOffset = 0)]
        AL_V5 = 2139357833,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.00101474609375000,
          DisplayOffset = 0)]
        AL_V18ss = 2139357834,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.000244140625,
          DisplayOffset = 0)]
        AL_V3_3d = 2139357835,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} deg C",
          DisplayScale = 0.009765625,
          DisplayOffset = 6946)]
        AL_CassTemp = 2139357836,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} deg C",
          DisplayScale = 0.009765625,
          DisplayOffset = 6946)]
        AL_LoaderTemp = 2139357837,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} deg C",
          DisplayScale = 0.009765625,
          DisplayOffset = 6946)]
        AL_DoorTemp = 2139357838,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.0000762939453125000,
          DisplayOffset = 0)]
        AL_GndB4 = 2139357839,
        [LexiconAttribute()]
        AL_GndA5 = 2139357840,
        [LexiconAttribute()]
        AL_GndB5 = 2139357841,
        [LexiconAttribute()]
        AL_GndA6 = 2139357842,
        [LexiconAttribute()]
        AL_GndB6 = 2139357843,
    }
}
