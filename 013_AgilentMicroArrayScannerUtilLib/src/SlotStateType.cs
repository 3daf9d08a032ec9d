/*
 * Enumerates slot states and attaches EnumDescriptionConverter as their TypeConverter. Each
 * Description packs a comma-separated label, three integers and a true or false value into one
 * string.
 */
using System.ComponentModel;
#pragma warning disable 1591

namespace Agilent.MicroArrayScanner.UtilLib
{
	[TypeConverter(typeof(EnumDescriptionConverter))]
	public enum SlotStateType
	{
		/// <summary>
		/// SLOT_AVAILABLE has an empty label, so its description begins with a comma.
		/// </summary>
		[Description(", 0, 0, 0, false")]
		SLOT_AVAILABLE,
		[Description("Present, 0, 176, 244, true")]
		SLOT_PRESENT,
		[Description("No protocol, 228, 228, 0, true")]
		SLOT_NO_PROTOCOL,
		[Description("Ready for queue, 0, 176, 244, true")]
		SLOT_READY,
		[Description("In queue, 0, 176, 244, false")]
		SLOT_INQUEUE,
		/// <summary>
		/// Label text repeats across members (Removed, Replaced, Present), so the label alone does
		/// not tell these states apart.
		/// </summary>
		[Description("Removed, 228, 228, 0, true")]
		SLOT_READY_REMOVED,
		[Description("Removed, 228, 228, 0, true")]
		SLOT_INQ_REMOVED,
		[Description("Replaced, 228, 228, 0, true")]
		SLOT_READY_PRESENT,
		[Description("Replaced, 228, 228, 0, true")]
		SLOT_INQ_PRESENT,
		[Description("Loading, 64, 228, 64, true")]
		SLOT_LOADING,
		[Description("Scanning, 64, 228, 64, true")]
		SLOT_SCANNING,
		[Description("Present, 196, 0, 0, true")]
		SLOT_SCANNING_PRESENT,
		[Description("Ejecting, 64, 228, 64, true")]
		SLOT_EJECTING,
		[Description("Cancelled, 228, 228, 0, false")]
		SLOT_CANCELLED,
		[Description("Complete, 64, 228, 64, false")]
		SLOT_COMPLETE,
		[Description("Error, 196, 0, 0, false")]
		SLOT_ERROR,
	}
}
