using ScanConfig = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;

namespace Agilent.MicroArrayScanner.DataProcLib
{
    /// <summary>
    /// The TIFF dictionary: header magic, field types, tag numbers and tag values used by the
    /// scan documents.
    /// </summary>
    internal static class TiffDict
    {
        #region Header
        public const ushort TIFF_LITTLENDIAN = 0x4949;
        public const ushort TIFF_VERSION = 42;
        #endregion

        #region Field types
        public const ushort TIFF_BYTE = (ushort)TIFFDataType.TIFF_BYTE;
        public const ushort TIFF_ASCII = (ushort)TIFFDataType.TIFF_ASCII;
        public const ushort TIFF_SHORT = (ushort)TIFFDataType.TIFF_SHORT;
        public const ushort TIFF_LONG = (ushort)TIFFDataType.TIFF_LONG;
        public const ushort TIFF_RATIONAL = (ushort)TIFFDataType.TIFF_RATIONAL;
        #endregion

        #region Tags
        public const ushort TIFFTAG_SUBFILETYPE = 254;
        public const ushort TIFFTAG_IMAGEWIDTH = 256;
        public const ushort TIFFTAG_IMAGELENGTH = 257;
        public const ushort TIFFTAG_BITSPERSAMPLE = 258;
        public const ushort TIFFTAG_COMPRESSION = 259;
        public const ushort TIFFTAG_PHOTOMETRIC = 262;
        public const ushort TIFFTAG_IMAGEDESCRIPTION = 270;
        public const ushort TIFFTAG_MAKE = 271;
        public const ushort TIFFTAG_MODEL = 272;
        public const ushort TIFFTAG_STRIPOFFSETS = 273;
        public const ushort TIFFTAG_SAMPLESPERPIXEL = 277;
        public const ushort TIFFTAG_ROWSPERSTRIP = 278;
        public const ushort TIFFTAG_STRIPBYTECOUNTS = 279;
        public const ushort TIFFTAG_MINSAMPLEVALUE = 280;
        public const ushort TIFFTAG_MAXSAMPLEVALUE = 281;
        public const ushort TIFFTAG_XRESOLUTION = 282;
        public const ushort TIFFTAG_YRESOLUTION = 283;
        public const ushort TIFFTAG_PLANARCONFIG = 284;
        public const ushort TIFFTAG_PAGENAME = 285;
        public const ushort TIFFTAG_RESOLUTIONUNIT = 296;
        public const ushort TIFFTAG_SOFTWARE = 305;
        public const ushort TIFFTAG_DATETIME = 306;
        public const ushort TIFFTAG_ARTIST = 315;
        public const ushort TIFFTAG_HOSTCOMPUTER = 316;

        //Molecular Dynamics GEL tags: file tag (LONG) and pixel scale (RATIONAL)
        public const ushort TIFFTAG_MDFILETAG = 33445;
        public const ushort TIFFTAG_MDSCALEPIXEL = 33446;

        //private tags (private range): the per-channel scan data block (BYTE) and the scan description (ASCII).
        //Kept in ascending order after the standard tags, as TIFF wants the directory sorted.
        public const ushort TIFFTAG_AT_BSP_STRU = 65300;
        public const ushort TIFFTAG_AT_BSP_DESC = 65301;
        #endregion

        #region Tag values
        public const uint FILETYPE_PAGE = 2;
        public const uint COMPRESSION_NONE = 1;
        public const uint COMPRESSION_LZW = 5;
        public const uint PHOTOMETRIC_MINISBLACK = 1;
        public const uint PLANARCONFIG_CONTIG = 1;
        public const uint RESUNIT_INCH = 2;
        public const uint RESUNIT_CENTIMETER = 3;

        //"YYYY:MM:DD HH:MM:SS" and its terminating NUL
        public const uint DATETIME_SIZE = 20;
        #endregion

        #region Dynamic range
        //16 bit pixels
        public const ScanConfig.TiffDynamicRangeType TIFF_TYPE_W1 = ScanConfig.TiffDynamicRangeType.Tiff16bits;
        //20 bit pixels packed into 32 bit units
        public const ScanConfig.TiffDynamicRangeType TIFF_TYPE_W2 = ScanConfig.TiffDynamicRangeType.Tiff20bits;
        #endregion
    }
}
