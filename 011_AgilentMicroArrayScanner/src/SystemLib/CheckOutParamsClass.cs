namespace Agilent.MicroArrayScanner.SystemLib
{
    //=====================================================================================
    // LASER POWER CLASS
    public class LaserPowerClass
    {
        /// <summary>
        /// Default is expected to lie between LowLimit and HighLimit, but nothing here enforces
        /// that order.
        /// </summary>
        public double Default { get; set; }
        public double LowLimit { get; set; }
        public double HighLimit { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public LaserPowerClass()
        {
        }
    }

    //=====================================================================================
    // CHECKOUT DEPTH OF FOCUS (CODOF) CONFIGURATION CLASS
    /// <summary>
    /// This class encapsulates the configuration (plan) of a specific CODOF scan.
    /// It is the collection of the configuration parameters (configVars) used.
    /// </summary>
    public class CODepthScanParamsClass
    {
        // pathname (stem) of tiff image files associated with the CODOF scan.
        // A new path is created each time the ScannerPrep is executed and the original
        // tiff file name is made relative to this path.
        public string TiffFile { get; set; }
        // name of the protocol associated with the diagnostic scan
        public string Protocol { get; set; }
        /// <summary>
        /// SlotNum defaults to 0 unless the caller sets it.
        /// </summary>
        public int SlotNum { get; set; }
        // distance inward from scan margins to where scanning starts/stops (microns)
        public int EdgeX { get; set; }
        public int EdgeY { get; set; }
        
        // spec values for CODOF checkout (microns)
        // Peak width at 50% of peak to put in "flat" part of step height
        public double WidthSpec { get; set; }  
        /// <summary>
        /// Peak thickness in microns, unlike CutOffPercentage, which is a percentage.
        /// </summary>
        public double ThicknessSpec { get; set; } // peak thickness, microns.
        // % cutoff below which is considered in the noise, %.
        public double CutOffPercentage { get; set; }  
        /// <summary>
        /// Focus offset spec; FocusOffsetPassed in the result reports against it.
        /// </summary>
        public double FocusOffsetSpec { get; set; }         //32000RevA

        public LaserPowerClass RedLaser { get; set; }
        //Passed in GreenLaser if highLimit = lowlimit = 0 ~32000RevA
        public LaserPowerClass GreenLaser { get; set; }

        /// <summary>
        /// Both laser objects are created here, so readers can set Default and the limits without a
        /// null check.
        /// </summary>
        public CODepthScanParamsClass()
        {
            RedLaser = new LaserPowerClass();   // init object
            GreenLaser = new LaserPowerClass(); // init object
            // An empty protocol, not null, is the default, so string operations on it never throw.
            Protocol = "";  // no protocol generally used for this scan
        }
    }

    //=====================================================================================
    // CHECKOUT DEPTH OF FOCUS (CODOF) SCAN RESULT CLASS
    /// <summary>
    /// This class encapsulates the results of a CODOF scan.
    /// It is the collection of the results obtained from the CODOF analysis.
    /// </summary>
    public class CODepthScanResultClass
    {
        public double BestFocusPosition { get; set; }           // microns
        public double BestFocusValue { get; set; }     // Red laser intensity (raw image values)
        public double RedPlateauSize { get; set; }     // microns
        public double GreenPlateauSize { get; set; }   // microns
        /// <summary>
        /// Passed is kept apart from the two sub-tests, so setting the sub-flags does not change
        /// the overall result.
        /// </summary>
        public bool PlateauSizePassed { get; set; }    // true if plateau size test passed
        public bool FocusOffsetPassed { get; set; }     // true if focus offset within specs
        public bool Passed { get; set; }               // overall test result
    }

    public class CODatumParamsClass
    {
        // pathname (stem) of tiff image files associated with the CODOF scan.
        // A new path is created each time the ScannerPrep is executed and the original
        // tiff file name is made relative to this path.
        public string LeftTiffFile { get; set; }
        public string LeftProtocol { get; set; }
        public string RightProtocol { get; set; }       // lasers on,calibrated pmt
        public string RightTiffFile { get; set; }

        // spec values for CODatum checkout (microns)
        public double DatumTemplateSize { get; set; } // size (microns) of the diagnostic features
        public double DesiredDatumX { get; set; } 
        public double DesiredDatumY { get; set; } 
        // coordinates of datum feature in scan margin - one for each parallelogram image
        // values obtained from datumFeatureX/Ycoords - scan margin coords
        public double DatumFeatureX { get; set; } 
        public double DatumFeatureY { get; set; } 
        public double GapX { get; set; }        // gaps between tiff file scan area
        public double GapY { get; set; }

        /// <summary>
        /// Offsets are measured from the scan margin and hold regardless of rotation or skew.
        /// </summary>
        public double DatumXOffsetSpec { get; set; } // scan margin - coord of datum independent of rotation or skew
        public double DatumYOffsetSpec { get; set; } // microns
        /// <summary>
        /// Rotation and skew specs are in thousandths of a degree, so 5 means 0.005 degrees.
        /// </summary>
        public double RotationSpec { get; set; }      // 10-3 deg
        public double SkewSpec { get; set; }          // 10-3 deg
        public double EvenOddShiftSpec { get; set; }  // Offset in position between even and odd lines in an
        //ODD.TIF file
        public double LaserOffsetSpec { get; set; }
        public double DesiredLaserOffsetX { get; set; } // Background number
        public double DesiredLaserOffsetY { get; set; } // Background number
        public int SlotNum { get; set; }
        /// <summary>
        /// The h and v row and column bounds are whole pixel indices, unlike the micron-valued
        /// fields above.
        /// </summary>
        public int hStartRow { get; set; }
        public int hEndRow { get; set; }
        public int hStartCol { get; set; }
        public int hEndCol { get; set; }
        public int vStartRow { get; set; }
        public int vEndRow { get; set; }
        public int vStartCol { get; set; }
        public int vEndCol { get; set; }
        public LaserPowerClass RedLaser { get; set; }
        public LaserPowerClass GreenLaser { get; set; }

        // datum offset corrections.  These apply to the results of a datum checkout and to
        // normal scans, thus they are carried here to simplify the protocols and not require 
        // a separate analysis config variable set for each type of protocol - ~32000RevA
        // - the min value of these variables is zero, not s_configVarList.MinValueDouble.
        public double DatumXCorrection { get; set; }
        public double DatumYCorrection { get; set; }
        public double DatumAngleCorrection { get; set; }

        /// <summary>
        /// Both protocols start empty rather than null, matching the other checkout parameter
        /// classes.
        /// </summary>
        public CODatumParamsClass()
        {
            RedLaser = new LaserPowerClass();   // init object
            GreenLaser = new LaserPowerClass(); // init object
            LeftProtocol = "";  // no protocol generally used for this scan
            RightProtocol = "";  // no protocol generally used for this scan
        }
    }

    //=====================================================================================
    // CHECKOUT DATUM(CODatum) SCAN RESULT CLASS
    /// <summary>
    /// This class encapsulates the results of a CODatum scan.
    /// It is the collection of the results obtained from the CODatum analysis.
    /// </summary>
    public class CODatumResultClass
    {
        // datum coordinates: origin is top-left corner of slide scanning area (SCAN MARGIN)
        public double DatumX { get; set; }          // microns
        public double DatumY { get; set; }          // microns
        public double GreenLaserOffsetX { get; set; }      // microns
        public double GreenLaserOffsetY { get; set; }      // microns
        public bool Passed { get; set; }  // true if all offset/rotation/skew specs met

        // limit even/odd line offset values - obtained from CODataum.ODD.TIF file
        public double EvenOddOffset { get; set; }
    }

    //=====================================================================================
    // CHECKOUT UNIFORMITY(CODU) CONFIGURATION CLASS
    /// <summary>
    /// This class encapsulates the configuration (plan) of a specific CODU scan.
    /// It is the collection of the configuration parameters (configVars) used.
    /// </summary>
    public class COUniformityParamsClass
    {
        // path and filename of tiff image file associated with the CODU scan
        public string TiffFile { get; set; }
        // name of the protocol associated with the diagnostic scan
        public string Protocol { get; set; }
        public int SlotNum { get; set; }
        // dimensions of scan region //32000RevA
        public double SizeX { get; set; }
        public double SizeY { get; set; }
        // distance inward from scan margins to where scanning starts/stops (microns)
        public double EdgeX { get; set; }
        public double EdgeY { get; set; }
        /// <summary>
        /// A percentage of the strongest outliers is dropped before uniformity is computed, so 2
        /// discards the top 2%.
        /// </summary>
        public double OutlierPercentage { get; set; }   // strongest wxh outliers to discard
        // spec's for CODU checkout
        public double GlobalSpec { get; set; } // +/-%
        public double LocalSpec { get; set; }  // +/-%

        public LaserPowerClass RedLaser { get; set; }
        public LaserPowerClass GreenLaser { get; set; }

        public COUniformityParamsClass()
        {
            RedLaser = new LaserPowerClass();   // init object
            GreenLaser = new LaserPowerClass(); // init object
            Protocol = "";  // no protocol generally used for this scan
        }
    }

    //=====================================================================================
    // CHECKOUT UNIFORMITY (CODU) SCAN RESULT CLASS
    /// <summary>
    /// This class encapsulates the results of a CODU scan.
    /// It is the collection of the results obtained from the CODU analysis.
    /// </summary>
    public class COUniformityResultClass
    {
        /// <summary>
        /// Peak-to-peak value in percent, checked against GlobalSpec.
        /// </summary>
        public double GlobalUniformity { get; set; }  // peak to peak scan uniformity,%
        public bool Passed { get; set; }  // true if local and global uniformity within specs
    }

    //=====================================================================================
    // CHECKOUT LINEARITY JITTER(COLJ) CONFIGURATION CLASS
    /// <summary>
    /// This class encapsulates the configuration (plan) of a specific COLJ scan.
    /// It is the collection of the configuration parameters (configVars) used.
    /// </summary>
    public class COLinearityJitterParamsClass
    {
        // path and filename of tiff image file associated with the COLJ scan.
        public string TiffFile { get; set; }
        // name of the protocol associated with the diagnostic scan
        public string Protocol { get; set; }
        public int SlotNum { get; set; }
        // vertical-line pattern start coordinates.  Row dimensions and height
        // defined in PM ini file.
        public double vlStartX { get; set; }
        public double vlStartY { get; set; }
        public double vlSizeX { get; set; }
        public double vlSizeY { get; set; }
        // horizontal-line pattern start coordinates. Width & col dimensions
        // defined in PM ini file.
        public double hlStartX { get; set; }
        public double hlStartY { get; set; }
        public double hlSizeX { get; set; }
        public double hlSizeY { get; set; }
        // spec's for COLJ checkout
        public double LinearitySpec { get; set; }  // Distance from fitted curve in microns
        /// <summary>
        /// Jitter is a standard deviation from the fitted line, whereas linearity is a maximum
        /// distance from the fitted curve.
        /// </summary>
        public double JitterSpec { get; set; }     // Std Deviation from fitted line in microns
        public double BarSize { get; set; }        // Size of scan between fill- and line-bars in microns

        public LaserPowerClass RedLaser { get; set; }
        public LaserPowerClass GreenLaser { get; set; }

        /// <summary>
        /// Off by default; HLSlopeRemovedSpec is only meaningful when this is set.
        /// </summary>
        public bool DoHLSlopeRemovedTest { get; set; }
        public double HLSlopeRemovedSpec { get; set; }

        public COLinearityJitterParamsClass()
        {
            RedLaser = new LaserPowerClass();   // init object
            GreenLaser = new LaserPowerClass(); // init object
            Protocol = "";  // no protocol generally used for this scan
            // Stated explicitly, though false is already the bool default.
            DoHLSlopeRemovedTest = false;
        }
    }

    //=====================================================================================
    // CHECKOUT LINEARITY AND JITTER(COLJ) SCAN RESULT CLASS
    /// <summary>
    /// This class encapsulates the results of a COLJ scan.
    /// It is the collection of the results obtained from the COLJ analysis.
    /// </summary>
    public class COLinearityJitterResultClass
    {
        public bool Passed { get; set; } // test passes, all results less than spec
    }

    //=====================================================================================
    // CHECKOUT DETECTABLE LIMIT(CODL) CONFIGURATION CLASS
    /// <summary>
    /// This class encapsulates the configuration (plan) of a specific CODL scan.
    /// It is the collection of the configuration parameters (configVars) used.
    /// </summary>
    public class CODetLimParamsClass
    {
        // path and filename of tiff image file associated with the CODL scan
        public string TiffFile { get; set; }
        // name of the protocol associated with the diagnostic scan
        public string Protocol { get; set; }
        // coordinates of start of pattern in scan margins
        public double EdgeX { get; set; } // microns
        public double EdgeY { get; set; }
        // width of the fib-line boundary pattern
        public double SizeX { get; set; }
        public double SizeY { get; set; }
        public int SlotNum { get; set; }
        /// <summary>
        /// Square counts are plain integers with no lower bound here, so zero or negative values
        /// reach the analysis unchanged.
        /// </summary>
        public int NSquaresY { get; set; }
        public int NSquaresX { get; set; }
        /// <summary>
        /// Ratio of fill to line uniformity; the test passes when the column ratios stay below it.
        /// </summary>
        public double DetLimSpec { get; set; }  // ratio fill:line uniformity

        public LaserPowerClass RedLaser { get; set; }
        public LaserPowerClass GreenLaser { get; set; }

        public CODetLimParamsClass()
        {
            RedLaser = new LaserPowerClass();   // init object
            GreenLaser = new LaserPowerClass(); // init object
            Protocol = "";  // no protocol generally used for this scan
        }
    }

    //=====================================================================================
    // CHECKOUT DETECTABLE LIMIT(CODL) SCAN RESULT CLASS
    /// <summary>
    /// This class encapsulates the results of a CODL scan.
    /// It is the collection of the results obtained from the CODL analysis.
    /// </summary>
    public class CODetLimResultClass
    {
        public bool Passed { get; set; } // test passed, column ratios less than spec
    }

    //=====================================================================================
    // CHECKOUT PARAMETERS CLASS
    /// <summary>
    /// Use this class to transfer the checkout parameters from the Terminal to the Application.
    /// </summary>
    public class CheckOutParamsClass
    {
        /// <summary>
        /// Every sub-object is created with its owner and exposed read-only, so callers never see
        /// null and can fill the values in place but never swap an instance.
        /// </summary>
        private CODepthScanParamsClass m_CODepthScanParams = new CODepthScanParamsClass();
        public CODepthScanParamsClass CODepthScanParams => m_CODepthScanParams;

        /// <summary>
        /// The result objects start at their defaults, with every Passed flag false, until an
        /// analysis writes them.
        /// </summary>
        private CODepthScanResultClass m_CODepthScanResults = new CODepthScanResultClass();
        public CODepthScanResultClass CODepthScanResult => m_CODepthScanResults;

        private CODatumParamsClass m_CODatumParams = new CODatumParamsClass();
        public CODatumParamsClass CODatumParams => m_CODatumParams;

        private CODatumResultClass m_CODatumResults = new CODatumResultClass();
        public CODatumResultClass CODatumResult => m_CODatumResults;

        private COUniformityParamsClass m_COUniformityParams = new COUniformityParamsClass();
        public COUniformityParamsClass COUniformityParams => m_COUniformityParams;

        private COUniformityResultClass m_COUniformityResults = new COUniformityResultClass();
        public COUniformityResultClass COUniformityResult => m_COUniformityResults;

        private COLinearityJitterParamsClass m_COLinearityJitterParams = new COLinearityJitterParamsClass();
        public COLinearityJitterParamsClass COLinearityJitterParams => m_COLinearityJitterParams;

        private COLinearityJitterResultClass m_COLinearityJitterResults = new COLinearityJitterResultClass();
        public COLinearityJitterResultClass COLinearityJitterResult => m_COLinearityJitterResults;

        private CODetLimParamsClass m_CODetLimParams = new CODetLimParamsClass();
        public CODetLimParamsClass CODetLimParams => m_CODetLimParams;

        private CODetLimResultClass m_CODetLimResults = new CODetLimResultClass();
        public CODetLimResultClass CODetLimResult => m_CODetLimResults;
    }
}
