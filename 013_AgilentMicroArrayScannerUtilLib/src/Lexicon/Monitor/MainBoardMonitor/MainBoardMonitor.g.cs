namespace Agilent.MicroArrayScanner.UtilLib.Lexicon.Monitor.MainBoardMonitor
{

    public enum PC
    {
        PCMainBoardMonitor = 0x7F0101,
    }


    public enum MainBoard
    {
        MainBoardBase = 2130772353,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt,
          Bits = "31:0",
          DisplayFormat = "{0} cts",
          DisplayScale = 1,
          DisplayOffset = 0)]
        FPGA_DSP_servo_loop_counter = 2130772354,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt,
          Bits = "31:0",
          DisplayFormat = "{0} cts",
          DisplayScale = 1,
          DisplayOffset = 1)]
        FPGA_diag_dac0 = 2130772355,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt,
          Bits = "31:0",
          DisplayFormat = "{0} cts",
          DisplayScale = 1,
          DisplayOffset = 1)]
        FPGA_diag_dac1 = 2130772356,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt,
          Bits = "31:0",
          DisplayFormat = "{0} cts",
          DisplayScale = 1,
          DisplayOffset = 1)]
        FPGA_diag_dac2 = 2130772357,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt,
          Bits = "31:0",
          DisplayFormat = "{0} cts",
          DisplayScale = 1,
          DisplayOffset = 1)]
        FPGA_diag_dac3 = 2130772358,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt,
          Bits = "31:0",
          DisplayFormat = "{0} mm",
          DisplayScale = 0.00010000,
          DisplayOffset = 0)]
        FPGA_SS_position = 2130772359,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt,
          Bits = "31:0",
          DisplayFormat = "{0} mm",
          DisplayScale = 0.00010000,
          DisplayOffset = 0)]
        FPGA_AF_position = 2130772360,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.Bit,
          Bits = "31:31",
          DisplayFormat = "{0}",
          DisplayScale = 0.00,
          DisplayOffset = 0)]
        FPGA_index_h = 2130772361,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.Bit,
          Bits = "30:30",
          DisplayFormat = "{0}",
          DisplayScale = 0.00,
          DisplayOffset = 0)]
        FPGA_index_l = 2130772362,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt,
          Bits = "29:0",
          DisplayFormat = "{0} cts",
          DisplayScale = 1,
          DisplayOffset = 1)]
        FPGA_line_counter = 2130772363,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt,
          Bits = "31:0",
          DisplayFormat = "{0} mm",
          DisplayScale = 0.00010000,
          DisplayOffset = 0)]
        FPGA_FS_position = 2130772364,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.005074707031250000,
          DisplayOffset = 2052.9152)]
        Main_diag_a = 2130772365,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.005074707031250000,
          DisplayOffset = 2052.9152)]
        Main_diag_b = 2130772366,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.005074707031250000,
          DisplayOffset = 2052.9152)]
        Main_diag_c = 2130772367,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.005074707031250000,
          DisplayOffset = 2052.9152)]
        Main_diag_d = 2130772368,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.001220703125,
          DisplayOffset = 0)]
        Main_V3_3 = 2130772369,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.001220703125,
          DisplayOffset = 0)]
        Main_V1_2 = 2130772370,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.001220703125,
          DisplayOffset = 0)]
        Main_Ref2_5 = 2130772371,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.001220703125,
          DisplayOffset = 0)]
        Main_Ref3_3 = 2130772372,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.004401855468750000,
          DisplayOffset = 0)]
        Main_V15a = 2130772373,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = -0.004675781250000000,
          DisplayOffset = 0)]
        Main_VN15a = 2130772374,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "31:16",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.001296142578125,
          DisplayOffset = 0)]
        Main_V5 = 2130772375,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.UInt16,
          Bits = "15:0",
          DisplayFormat = "{0:F2} V",
          DisplayScale = 0.001220703125,
          DisplayOffset = 0)]
        Main_Gnd = 2130772376,
        [LexiconAttribute(
          Packing = LexiconAttribute.PackingType.NoPacking,
          Bits = "31:0",
          DisplayFormat = "{0}",
          DisplayScale = 1,
          DisplayOffset = 1)]
        FPGA_barcode_reader = 2130772377,
    }
}
