using Agilent.MicroArrayScanner.UtilLib;
using Lex = Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.LogLib;
namespace Agilent.MicroArrayScanner.SystemLib
{
	/// <summary>
	/// Possible actions to take while EnQueue a slot for scanning.
	/// </summary>
	public enum ScanQueueAction {EnQueue, InQueueFirst, InQueueLast, InQueueUp, InQueueDown, InQueueOrder, DeQueue};
}
