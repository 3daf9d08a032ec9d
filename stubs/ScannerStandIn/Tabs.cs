// Part of ScannerStandIn, the stand-in for the scanner instrument's TCP scan server (see Program.cs):
// the cassette's tab sensors (in the DSP trace as the slots' tabs pass them while the cassette moves, Moves.cs).

namespace ScannerStandIn
{
    internal partial class Machine
    {
        /// <summary>
        /// The tab sensors with the cassette at a position: a slot's tab is seen by the front sensor
        /// from 2 mm before its load position, by the back sensor from 0.1 mm before it, both up to
        /// 0.5 mm past it.
        /// </summary>
        private uint CassetteTabs(float cassette)
        {
            uint tabs = 0;
            for (int i = 0; i < m_Slots.Length; i++)
            {
                float d = cassette - (Codes.Slot1Load + i * Codes.SlideToSlide);
                if (d > -2e-3f && d < 0.5e-3f)
                    tabs |= Codes.FrontTabBit;
                if (d > -0.1e-3f && d < 0.5e-3f)
                    tabs |= Codes.BackTabBit;
            }
            return tabs;
        }
    }
}
