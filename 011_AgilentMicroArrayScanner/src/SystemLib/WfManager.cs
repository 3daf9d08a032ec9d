using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.CommLib;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.LogLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.SystemLib
{
	/// <summary>
	/// Scanner workflow manager class.
	/// </summary>
	class WfManager
	{
		#region Constructors
		/// <summary>
		/// Scanner WfManager class constructor.
		/// </summary>
		public WfManager()
		{
		}
		#endregion
	}
}
