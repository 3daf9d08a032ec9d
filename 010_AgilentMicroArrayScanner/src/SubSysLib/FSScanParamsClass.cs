using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.SubSysLib
{
	/// <summary>
	/// Parameters that are used to create a line and pass scanning command to the XPort.
	/// </summary>
	public class FSScanParamsClass
	{
		#region Properties
		/// <summary>
		/// These are plain auto-properties with no range checks; any value, including zero or
		/// negative, is stored as given.
		/// </summary>
		public int NumScanLines
		{get; set;}

		public int NumScanPasses
		{get; set;}

		public int NumPixelsPerLine
		{get; set;}

		public double PixelSize
		{get; set;}

		public double LowScanRegionEdge
		{get; set;}

		public double HighGlassLimit
		{get; set;}

		public double LowGlassLimit
		{get; set;}
		
		#endregion

		#region Public methods
		/// <summary>
		/// Returns the parameters as a formatted string
		/// </summary>
		public override string ToString()
		{
			// Formatting is left to Utils.ParameterObjectToString, so the text output follows
			// whatever that helper reads from this object rather than a fixed field list.
			return Utils.ParameterObjectToString(this);
		}
		#endregion
	}
}
