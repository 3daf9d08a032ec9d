namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.DriverBoardStatus
{

    public enum SPC
    {
        PC2DriverBoardStatusMonitors = 0x7F8600,
    }

    public enum Driver2BoardStatusMonitors
    {
        MonitorsBase2 = 2139488257,
        [LexiconAttribute(
          Status = true,
          EnumeratedStatusVal = true)]
        DriverBoardDetect = 2139488258,
    }

    public enum PC
    {
        PCDriverBoardStatusMonitors = 0x7F8602,
    }

    public enum DriverBoardStatusMonitors
    {
        MonitorsBase = 2139488897,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.Null,
          Bits = "31:23")]
        Driver_Flags = 2139488898,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "22:20",
          StartingBit = 22,
          DisplayFormat = "{0}")]
        Driver_HardwareRevision = 2139488899,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "19:16",
          DisplayFormat = "{0}")]
        Driver_FirmwareID = 2139488900,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:15",
          DisplayFormat = "{0:Active;n/a;Inactive}")]
        Driver_Link = 2139488901,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "14:14",
          DisplayFormat = "{0:Open;n/a;Closed}")]
        Driver_VoiceCoilRelays = 2139488902,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "13:13",
          DisplayFormat = "{0:True;n/a;False}")]
        Driver_SSReference = 2139488903,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "12:12",
          DisplayFormat = "{0:True;n/a;False}")]
        Driver_SSHighLimit = 2139488904,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "11:11",
          DisplayFormat = "{0:True;n/a;False}")]
        Driver_SSLowLimit = 2139488905,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "10:10",
          DisplayFormat = "{0:True;n/a;False}")]
        Driver_SSEncoderErr = 2139488906,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.BitField,
          Bits = "9:6")]
        Driver_AF_Elmo = 2139488907,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "5:5",
          DisplayFormat = "{0:True;n/a;False}")]
        Driver_AFEncoderErr = 2139488908,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.BitField,
          Bits = "4:1")]
        Driver_FS_Elmo = 2139488909,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "0:0",
          DisplayFormat = "{0:True;n/a;False}")]
        Driver_FSEncoderErr = 2139488910,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.Null,
          Bits = "31:3")]
        Driver_EncoderAlarms = 2139488911,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "2:2",
          StartingBit = 2,
          DisplayFormat = "{0:Alarm;n/a;OK}")]
        Driver_EncoderSSAlarm = 2139488912,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "1:1",
          DisplayFormat = "{0:Alarm;n/a;OK}")]
        Driver_EncoderAFAlarm = 2139488913,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "0:0",
          DisplayFormat = "{0:Alarm;n/a;OK}")]
        Driver_EncoderFSAlarm = 2139488914,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} A")]
        Driver_FSCurrent = 2139488915,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} A")]
        Driver_AFCurrent = 2139488916,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.00072080078125,
          DisplayOffset = 0)]
        Driver_V12a = 2139488917,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = -0.000701367187500000,
          DisplayOffset = 0)]
        Driver_Vn12a = 2139488918,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.000278320312500000,
          DisplayOffset = 0)]
        Driver_V5a = 2139488919,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.000244140625,
          DisplayOffset = 0)]
        Driver_V3_3d = 2139488920,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.002685546875,
          DisplayOffset = 0)]
        Driver_V48a = 2139488921,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} deg. C",
          DisplayScale = 0.009765625,
          DisplayOffset = 6994)]
        Driver_Temp = 2139488922,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} A",
          DisplayScale = 0.000508349609375000,
          DisplayOffset = 10240)]
        Driver_FSDrive = 2139488923,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} A",
          DisplayScale = 0.000508349609375000,
          DisplayOffset = 10240)]
        Driver_AFDrive = 2139488924,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.0027099609375,
          DisplayOffset = 0)]
        Driver_V18a = 2139488925,
        [LexiconAttribute(
          Status = true,
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0}")]
        Driver_Spare = 2139488926,
    }
}
