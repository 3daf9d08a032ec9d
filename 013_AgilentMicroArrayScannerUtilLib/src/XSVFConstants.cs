namespace Agilent.MicroArrayScanner.UtilLib
{
    /// <summary>
    /// Constants for XSVF (Xilinx Serial Vector Format)
    /// </summary>
    internal static class XSVFConstants
    {
        /*---------------------------------------------------------------------------*/
        // XSVF return codes.
        public const int XSVF_LEGACY_SUCCESS = 1;
        /// <summary>
        /// The legacy codes reverse the usual sense, with 1 for success and 0 for error, while the
        /// XSVF_ERROR codes below use 0 for success.
        /// </summary>
        public const int XSVF_LEGACY_ERROR   = 0;

        public const int XSVF_ERROR_NONE        = 0; // Command completed successfully -- no errors.
        public const int XSVF_ERROR_UNKNOWN     = 1; // Undefined errors that don't fit any other error code.
        public const int XSVF_ERROR_TDOMISMATCH = 2; // Actual TDO data does not match expected TDO data.
        public const int XSVF_ERROR_MAXRETRIES  = 3; // Maximum retries exceeded.
        public const int XSVF_ERROR_ILLEGALCMD  = 4; // Illegal command encountered.
        public const int XSVF_ERROR_ILLEGALSTATE= 5; // Illegal TAP state detected.
        public const int XSVF_ERROR_DATAOVERFLOW= 6; // Attempted to load a data value into a buffer that is too small to hold the value.
        /// <summary>
        /// This is an end marker and sits below OPENFILE, so it does not bound every error code.
        /// </summary>
        public const int XSVF_ERROR_LAST        = 7;
        public const int XSVF_ERROR_OPENFILE    = 8; // Error opening the specified XSVF file.

        /// <summary>
        /// This is a length limit in the programming code; it is not checked against anything in
        /// this file.
        /// </summary>
        public const int MAX_LEN                = 7000;
        /*---------------------------------------------------------------------------*/
        public const string XSVF_VERSION        = "5.01";           // "Header" string in XSVF file.
        /*---------------------------------------------------------------------------*/
        public const int XSVF_SUPPORT_COMPRESSION   = 1;
        /// <summary>
        /// Both values work as on/off switches, and 1 turns the feature on.
        /// </summary>
        public const int XSVF_SUPPORT_ERRORCODES    = 1;
        /*---------------------------------------------------------------------------*/
        // XSVF commands -- These commands comprise all the opcodes used in XSVF files.
        public const int XSVF_MAIN              =  1; // This command is part of "main library" -- it is the "header" for an XSVF file.
        /// <summary>
        /// This is opcode 0 and ends the XSVF command stream; XSVF_MAIN shares the value 1 with
        /// XTDOMASK.
        /// </summary>
        public const int XCOMPLETE              =  0;

        /// <summary>
        /// Opcodes 5 and 6 are not defined here, so reading either one is an illegal command.
        /// </summary>
        public const int XTDOMASK               =  1;
        public const int XSIR                   =  2; // Shifts data into the device's instruction register (IR).
        public const int XSDR                   =  3; // Shifts data into the device's data register (DR).
        public const int XRUNTEST               =  4; // Forces the device into the Run-Delay-Test state for a minimum amount of time.
        public const int XREPEAT                =  7; // Sets the number of times to repeat attempts to shift and compare the TDO data to the expected value.
        public const int XSDRSIZE               =  8; // Indicates the length of the XSDR command data in bits.
        public const int XSDRTDO                =  9; // Shifts data into DR and compares TDO output with mask data.
        public const int XSETSDRMASKS           = 10; // Sets the mask data to be used in XSDRINC execution.
        public const int XSDRINC                = 11; // Shifts data in the first mask, compares w/TDO, then shifts the next set of data into TDI.
        public const int XSDRB                  = 12; // Shifts data into DR.
        public const int XSDRC                  = 13; // Compares TDO to expected data.
        public const int XSDRE                  = 14; // Compares TDO to expected data.
        public const int XSDRTDOB               = 15; // Shifts data into TDI and compares TDO data.
        public const int XSDRTDOC               = 16; // Shifts data into TDI and compares TDO data.
        public const int XSDRTDOE               = 17; // Shifts data into TDI and compares TDO data.
        public const int XSTATE                 = 18; // Forces a stable TAP (moves through states it passes through).
        public const int XENDIR                 = 19; // Sets the ending state for XSIR and XSIR2.
        public const int XENDDR                 = 20; // Sets the ending state for XSDR, XSDRSIZE, XSDRTDO, XSDRB, XSDRC, and XSDRE.
        public const int XSIR2                  = 21; // Shifts data into IR.
        public const int XCOMMENT               = 22;
        public const int XWAIT                  = 23; // Prints a comment string and waits for the given amount of time.
        /// <summary>
        /// This is one past the highest opcode, 23; an opcode at or above it is out of range.
        /// </summary>
        public const int XLASTCMD               = 24;
        /*---------------------------------------------------------------------------*/
        public const int XSTATE_RESET           =  0;
        public const int XSTATE_RUNTEST         =  1;

        public const int XENDXR_RUNTEST         =  0;
        public const int XENDXR_PAUSE           =  1;

        // JTAG state-machine states
        public const int XTAPSTATE_RESET        =  0; // JTAG state-machine "RESET" state.
        public const int XTAPSTATE_RUNTEST      =  1; // JTAG state-machine "RUN/IDLE" state.
        public const int XTAPSTATE_SELECTDR     =  2;

        public const int XTAPSTATE_CAPTUREDR    =  3;
        public const int XTAPSTATE_SHIFTDR      =  4;
        public const int XTAPSTATE_EXIT1DR      =  5;
        public const int XTAPSTATE_PAUSEDR      =  6;
        public const int XTAPSTATE_EXIT2DR      =  7;
        public const int XTAPSTATE_UPDATEDR     =  8;

        /// <summary>
        /// This is the first IR state, equal to SELECTIR, so a test of state &gt;= IRSTATES tells
        /// IR states apart from DR states.
        /// </summary>
        public const int XTAPSTATE_IRSTATES     =  9;

        public const int XTAPSTATE_SELECTIR     =  9;

        public const int XTAPSTATE_CAPTUREIR    = 10;
        public const int XTAPSTATE_SHIFTIR      = 11;
        public const int XTAPSTATE_EXIT1IR      = 12;
        public const int XTAPSTATE_PAUSEIR      = 13;
        public const int XTAPSTATE_EXIT2IR      = 14;
        public const int XTAPSTATE_UPDATEIR     = 15;
        /*---------------------------------------------------------------------------*/
    }
}
