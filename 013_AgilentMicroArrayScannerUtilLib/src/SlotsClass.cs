using System.Collections.ObjectModel;

namespace Agilent.MicroArrayScanner.UtilLib
{
    /// <summary>
    /// The slots of the cassette, numbered from 1, as a collection the slot table can bind to.
    /// </summary>
    public class SlotsClass : ObservableCollection<SlotClass>
    {
        /// <summary>
        /// Slots of the autoloader cassette (its slot sensors report 24 slots).
        /// </summary>
        public const int CassetteSlots = 24;

        public SlotsClass()
            : this(CassetteSlots)
        {
        }

        public SlotsClass(int totalSlots)
        {
            for (int slotNum = 1; slotNum <= totalSlots; slotNum++)
                Add(new SlotClass(slotNum));
        }

        public int TotalSlots
        {
            get { return Count; }
        }
    }
}
