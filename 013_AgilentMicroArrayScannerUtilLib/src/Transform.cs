/*
 * Converts positions given in scan-region or package coordinates into stage coordinates by adding
 * a chain of offsets: the scanner datum, the chip package datum and, for scan-region positions,
 * the region's top-left corner. The "SS" methods work along X and the "FS" methods along Y. The
 * scanner datum is static, so Configure and SetDatum on any instance change the results of every
 * Transform, and UpdateConfigParams writes the current values back to a Config. Only the
 * ScanRegionClass constructor sets the package and region used by the conversion methods.
 */
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;

namespace Agilent.MicroArrayScanner.UtilLib
{
    public class Transform : IConfigurable
    {
        /// <summary>
        /// Set only by the ScanRegionClass constructor. An instance made with the parameterless
        /// constructor leaves both null, so it can configure the datum but cannot convert
        /// positions.
        /// </summary>
        private ChipPackageClass m_ChipPackage;
        private ScanRegionClass m_ScanRegion;
        /// <summary>
        /// Static and shared by every instance. The last call to Configure or SetDatum sets the
        /// values.
        /// </summary>
        public static double ScannerDatumX { get; private set; }
        public static double ScannerDatumY { get; private set; }

        public Transform()
        {
        }
        public void Configure(Config cfg)
        {
            ScannerDatumX = cfg.GetDouble((int)Config.ConfigParameter.ScannerDatumX);
            ScannerDatumY = cfg.GetDouble((int)Config.ConfigParameter.ScannerDatumY);
        }
        public void SetDatum(double x, double y)
        {
            ScannerDatumX = x;
            ScannerDatumY = y;
        }

		public void UpdateConfigParams(Config cfg)
		{
			cfg.SetDouble((int)Config.ConfigParameter.ScannerDatumX, ScannerDatumX);
			cfg.SetDouble((int)Config.ConfigParameter.ScannerDatumY, ScannerDatumY);
		}

		
		public Transform(ScanRegionClass scanRegion)
        {
            m_ScanRegion = scanRegion;
            m_ChipPackage = scanRegion.ChipPackage;
        }

        // Package Coordinates to Stage Coordinates
        public double FSPackageToStage(double PkgPosY)
        {
            // Example: ScannerDatumY 10 and package DatumY 2 turn a package position of 1 into a
            // stage position of 13.
            return ScannerDatumY + m_ChipPackage.DatumY + PkgPosY; 
        }

        public double FSScanRegionToStage(double SRPosY)
        {
            // Adds the region's top-left Y as well. With TopLeftY 3 in the example above, a region
            // position of 1 gives 16.
            return ScannerDatumY + m_ChipPackage.DatumY + m_ScanRegion.TopLeftY + SRPosY;
        }

        public double SSPackageToStage(double PkgPosX)
        {
            return ScannerDatumX + m_ChipPackage.DatumX + PkgPosX; 
        }

        public double SSScanRegionToStage(double SRPosX)
        {
            return ScannerDatumX + m_ChipPackage.DatumX + m_ScanRegion.TopLeftX + SRPosX;
        }

        public void StagePosition(double SRPosX, double SRPosY, ref double SSPos, ref double FSPos)
        {
            SSPos = SSScanRegionToStage(SRPosX);
            FSPos = FSScanRegionToStage(SRPosY);
        }

        /// <summary>
        /// Converts the location's X and Y as an offset from the region's top-left corner, then
        /// moves the result to the chosen reference point. Left/middle/right add 0, SizeX/2 or
        /// SizeX to SSPos, and top/middle/bottom add 0, SizeY/2 or SizeY to FSPos, so ML with SizeY
        /// 20 adds 10 to FSPos. Any other value leaves the top-left result.
        /// </summary>
        public void StagePosition(AFLocation SRLocation, ref double SSPos, ref double FSPos)
        {

            StagePosition(SRLocation.X, SRLocation.Y, ref SSPos, ref FSPos);

            switch (SRLocation.ReferencePt)
            {
                case AFRefPtType.TL:
                    SSPos += 0;
                    FSPos += 0;
                    break;

                case AFRefPtType.ML:
                    SSPos += 0;
                    FSPos += m_ScanRegion.SizeY / 2.0;
                    break;

                case AFRefPtType.BL:
                    SSPos += 0;
                    FSPos += m_ScanRegion.SizeY;
                    break;

                case AFRefPtType.TM:
                    SSPos += m_ScanRegion.SizeX / 2.0;
                    FSPos += 0;
                    break;

                case AFRefPtType.MM:
                    SSPos += m_ScanRegion.SizeX / 2.0;
                    FSPos += m_ScanRegion.SizeY / 2.0;
                    break;

                case AFRefPtType.BM:
                    SSPos += m_ScanRegion.SizeX / 2.0;
                    FSPos += m_ScanRegion.SizeY;
                    break;

                case AFRefPtType.TR:
                    SSPos += m_ScanRegion.SizeX;
                    FSPos += 0;
                    break;

                case AFRefPtType.MR:
                    SSPos += m_ScanRegion.SizeX;
                    FSPos += m_ScanRegion.SizeY / 2.0;
                    break;

                case AFRefPtType.BR:
                    SSPos += m_ScanRegion.SizeX;
                    FSPos += m_ScanRegion.SizeY;
                    break;

                default:
                    break;
            }
        }
    }
}
