namespace Agilent.MicroArrayScanner.DataProcLib
{
    /// <summary>
    /// The scaling of one channel for display: VisitPixel gathers the range of the pixels visited,
    /// TransformPixel maps a pixel value linearly from that range onto 0..255.
    /// </summary>
    public class ProcessImageOperation
    {
        private int m_min;
        private int m_max;

        public ProcessImageOperation()
        {
            Reset();
        }

        /// <summary>
        /// Forget the pixels visited
        /// </summary>
        public void Reset()
        {
            m_min = int.MaxValue;
            m_max = int.MinValue;
        }

        /// <summary>
        /// Take a pixel into the scaling
        /// </summary>
        public void VisitPixel(int x, int y, int value)
        {
            if (value < m_min) { m_min = value; }
            if (value > m_max) { m_max = value; }
        }

        /// <summary>
        /// Scale a pixel value to 0..255
        /// </summary>
        public int TransformPixel(int value)
        {
            if (m_max <= m_min)
            {
                return 0;
            }
            if (value <= m_min) { return 0; }
            if (value >= m_max) { return 255; }
            return (int)((long)(value - m_min) * 255 / (m_max - m_min));
        }
    }
}
