/*
 * Holds the settings for a target datum grid: a channel, an upper-left X/Y origin, a region size,
 * a pixel size, a threshold and a sub-sample value.
 */
namespace Agilent.MicroArrayScanner.SubSysLib
{
  /// <summary>
  /// Structure that defines the properties of the target datum grid.
  /// </summary>
  public struct DatumParams
  {
	  public uint nChannel;	
	  public uint nULX;		
	  public uint nULY;		
	  public uint nRegionSize;	
	  public uint nPixelSize;	
	  public uint nThreshold;	
	  public uint nSubSample;

    /// <summary>
    /// Copies each argument into the field of the same position, with no range checks.
    /// </summary>
    public DatumParams(uint channel, uint ulx, uint uly, uint regionsize, uint pixelsize, uint threshold, uint subsample)
    {
      nChannel    = channel;
      nULX        = ulx;
      nULY        = uly;
      nRegionSize = regionsize;
      nPixelSize  = pixelsize;
      nThreshold  = threshold;
      nSubSample  = subsample; 
    }
  };

}
