/*
 * Declares public enums for scan orientation, the red and green channels, and TIFF field data
 * types.
 */
namespace Agilent.MicroArrayScanner.DataProcLib
{
    #region Enumerated Types
    public enum eScanOrientation
    {
        eFrontBarcodeTop,
        eFrontBarcodeBottom,
        eBackBarcodeLeft,
        eBackBarcodeRight,
        eBackBarcodeTop,
        eBackBarcodeBottom,
        eFrontBarcodeRight,
        eFrontBarcodeLeft,
        /// <summary>
        /// TiffTags.ConvertTo assigns this before any custom tags are read.
        /// </summary>
        eUnknown,
        Reverse
    }
    public enum eChannel
    {
        eRed,
        eGreen,
        /// <summary>
        /// Keep this last: its value, 2, is the channel count.
        /// </summary>
        eSIZE
    }
    public enum TIFFDataType
    {
        /// <summary>
        /// The explicit values are the TIFF field type codes, so members must not be renumbered.
        /// </summary>
        TIFF_NOTYPE = 0,
        TIFF_BYTE = 1,
        TIFF_ASCII = 2,
        TIFF_SHORT = 3,
        TIFF_LONG = 4,
        TIFF_RATIONAL = 5,
        TIFF_SBYTE = 6,
        TIFF_UNDEFINED = 7,
        TIFF_SSHORT = 8,
        TIFF_SLONG = 9,
        TIFF_SRATIONAL = 10,
        TIFF_FLOAT = 11,
        TIFF_DOUBLE = 12
    }
    #endregion //Enumerated Types

}
