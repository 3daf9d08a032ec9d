using System.Collections.Generic;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.SystemLib
{
    /// <summary>
    /// The cassette slots and the scan queue. The queue holds the slots in scan order; each queued
    /// slot carries its position (InQOrder, 1 = next) and the state SLOT_INQUEUE.
    /// </summary>
    public class SlotMgrClass
    {
        private readonly object m_QueueLock = new object();

        public SlotMgrClass()
        {
            Slots = new SlotsClass();
            ScanQueue = new List<SlotClass>();
        }

        /// <summary>
        /// The slots of the cassette, slot 1 first.
        /// </summary>
        public SlotsClass Slots { get; private set; }

        /// <summary>
        /// The queued slots in scan order.
        /// </summary>
        public List<SlotClass> ScanQueue { get; private set; }

        /// <summary>
        /// The slot being loaded, scanned or ejected; null when no scan runs.
        /// </summary>
        public SlotClass ScanningSlot { get; set; }

        /// <summary>
        /// A slide is in at least one slot of the cassette.
        /// </summary>
        public bool HasSlotInCassette
        {
            get
            {
                foreach (SlotClass slot in Slots)
                {
                    if (slot.CurState != SlotStateType.SLOT_AVAILABLE)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Adds a ready slot to the queue, moves a queued slot inside it or takes it out.
        /// InQueueOrder moves the slot to the position qOrder (1 = first).
        /// </summary>
        public void UpdateScanQueue(SlotClass slot, ScanQueueAction action, int qOrder)
        {
            lock (m_QueueLock)
            {
                int index = ScanQueue.IndexOf(slot);
                switch (action)
                {
                    case ScanQueueAction.EnQueue:
                        if (index < 0 && slot.IsReadyToQueue)
                            ScanQueue.Add(slot);
                        break;
                    case ScanQueueAction.DeQueue:
                        if (index >= 0)
                        {
                            ScanQueue.RemoveAt(index);
                            slot.InQOrder = 0;
                            if (slot.CurState == SlotStateType.SLOT_INQUEUE)
                                slot.CurState = SlotStateType.SLOT_READY;
                        }
                        break;
                    default:
                        if (index < 0)
                        {
                            // Only a ready slot enters the queue.
                            if (!slot.IsReadyToQueue)
                                return;
                            ScanQueue.Add(slot);
                            index = ScanQueue.Count - 1;
                        }
                        int newIndex = index;
                        if (action == ScanQueueAction.InQueueFirst)
                            newIndex = 0;
                        else if (action == ScanQueueAction.InQueueLast)
                            newIndex = ScanQueue.Count - 1;
                        else if (action == ScanQueueAction.InQueueUp)
                            newIndex = index - 1;
                        else if (action == ScanQueueAction.InQueueDown)
                            newIndex = index + 1;
                        else if (action == ScanQueueAction.InQueueOrder)
                            newIndex = qOrder - 1;
                        newIndex = System.Math.Max(0, System.Math.Min(ScanQueue.Count - 1, newIndex));
                        ScanQueue.RemoveAt(index);
                        ScanQueue.Insert(newIndex, slot);
                        break;
                }
                RenumberQueue();
            }
        }

        /// <summary>
        /// Takes the first slot off the queue (null when the queue is empty); it becomes the
        /// scanning slot.
        /// </summary>
        internal SlotClass DeQueueNext()
        {
            lock (m_QueueLock)
            {
                if (ScanQueue.Count == 0)
                    return null;
                SlotClass slot = ScanQueue[0];
                ScanQueue.RemoveAt(0);
                slot.InQOrder = 0;
                RenumberQueue();
                ScanningSlot = slot;
                return slot;
            }
        }

        private void RenumberQueue()
        {
            for (int i = 0; i < ScanQueue.Count; i++)
            {
                ScanQueue[i].InQOrder = i + 1;
                ScanQueue[i].CurState = SlotStateType.SLOT_INQUEUE;
            }
        }

        /// <summary>
        /// The first empty slot, the one a slide put into the cassette next goes to; null when
        /// every slot holds a slide.
        /// </summary>
        public SlotClass GetNextAvailableSlot()
        {
            foreach (SlotClass slot in Slots)
            {
                if (slot.CurState == SlotStateType.SLOT_AVAILABLE)
                    return slot;
            }
            return null;
        }

        /// <summary>
        /// Seconds still needed for the queued slots and the rest of the slot being scanned.
        /// </summary>
        public double GetTotalScanningTimeRemain()
        {
            double seconds = 0;
            lock (m_QueueLock)
            {
                foreach (SlotClass slot in ScanQueue)
                {
                    if (slot.ScanProtocol != null)
                        seconds += slot.ScanProtocol.GetScanTime(false);
                }
                SlotClass scanning = ScanningSlot;
                if (scanning != null && scanning.ScanProtocol != null)
                    seconds += scanning.ScanProtocol.GetScanTime(false) * (100 - System.Math.Min(scanning.ScanProgress, 100u)) / 100.0;
            }
            return seconds;
        }

        /// <summary>
        /// Bytes of the image files the queued slots and the slot being scanned will write.
        /// </summary>
        public long GetTotalImageFileSizeNeed()
        {
            long bytes = 0;
            lock (m_QueueLock)
            {
                foreach (SlotClass slot in ScanQueue)
                {
                    if (slot.ScanProtocol != null)
                        bytes += slot.ScanProtocol.ImageFileSize;
                }
                SlotClass scanning = ScanningSlot;
                if (scanning != null && scanning.ScanProtocol != null)
                    bytes += scanning.ScanProtocol.ImageFileSize;
            }
            return bytes;
        }
    }
}
