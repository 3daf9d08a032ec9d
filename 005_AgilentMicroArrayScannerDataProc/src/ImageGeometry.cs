using System;
using ScanConfig = Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;

namespace Agilent.MicroArrayScanner.DataProcLib
{
    /// <summary>
    /// A region of a scan (in microns for scan and crop regions, in pixels for image regions)
    /// </summary>
    public class tRegion
    {
        public uint m_Left;
        public uint m_Top;
        public uint m_Width;
        public uint m_Height;

        public tRegion(uint left, uint top, uint width, uint height)
        {
            m_Left = left;
            m_Top = top;
            m_Width = width;
            m_Height = height;
        }

        /// <summary>
        /// Copy a region, exchanging the x and y axis when asked
        /// </summary>
        public tRegion(tRegion rhs, bool FlipXandY)
        {
            if (FlipXandY)
            {
                m_Left = rhs.m_Top;
                m_Top = rhs.m_Left;
                m_Width = rhs.m_Height;
                m_Height = rhs.m_Width;
            }
            else
            {
                m_Left = rhs.m_Left;
                m_Top = rhs.m_Top;
                m_Width = rhs.m_Width;
                m_Height = rhs.m_Height;
            }
        }
    }

    /// <summary>
    /// The size of an image in rows and columns
    /// </summary>
    public class SizeIndex
    {
        public uint NumRows { get; set; }
        public uint NumCols { get; set; }

        public SizeIndex(uint numRows, uint numCols)
        {
            NumRows = numRows;
            NumCols = numCols;
        }
    }

    /// <summary>
    /// A pixel position by row and column
    /// </summary>
    public class PointIndex
    {
        public uint Row { get; set; }
        public uint Col { get; set; }

        public PointIndex(uint row, uint col)
        {
            Row = row;
            Col = col;
        }
    }

    /// <summary>
    /// The geometry of a transform: the matrix named by the TransformType applied to (x = row, the scan
    /// line and the scanner's X axis; y = column), moved back into the image.
    /// </summary>
    public class GeometryChange
    {
        private int m_a, m_b, m_c, m_d;
        private PointIndex m_start;

        /// <summary>
        /// True when the transform exchanges rows and columns
        /// </summary>
        public bool ReverseCoordinates { get; protected set; }

        /// <summary>
        /// The size of the transformed image
        /// </summary>
        public SizeIndex TransformSize { get; protected set; }

        public GeometryChange(ScanConfig.TransformType transform, SizeIndex oldSize, PointIndex oldStart)
        {
            m_start = oldStart;
            switch (transform)
            {
                case ScanConfig.TransformType.TFFlipX: Matrix(-1, 0, 0, 1); break;
                case ScanConfig.TransformType.TFFlipY: Matrix(1, 0, 0, -1); break;
                case ScanConfig.TransformType.TFRotateL: Matrix(0, -1, 1, 0); break;
                case ScanConfig.TransformType.TFRotateR: Matrix(0, 1, -1, 0); break;
                case ScanConfig.TransformType.TFFlipXRotateL: Matrix(0, 1, 1, 0); break;
                case ScanConfig.TransformType.TFFlipXRotateR: Matrix(0, -1, -1, 0); break;
                case ScanConfig.TransformType.TFInvert: Matrix(-1, 0, 0, -1); break;
                default: Matrix(1, 0, 0, 1); break;
            }
            ReverseCoordinates = (m_a == 0);
            if (ReverseCoordinates)
            {
                TransformSize = new SizeIndex(oldSize.NumCols, oldSize.NumRows);
            }
            else
            {
                TransformSize = new SizeIndex(oldSize.NumRows, oldSize.NumCols);
            }
        }

        private void Matrix(int a, int b, int c, int d)
        {
            m_a = a; m_b = b; m_c = c; m_d = d;
        }

        /// <summary>
        /// Where a pixel of the old image lands in the new one
        /// </summary>
        public PointIndex TransformPoint(uint oldRow, uint oldCol)
        {
            long x = (long)oldRow - m_start.Row;
            long y = (long)oldCol - m_start.Col;
            long newX = m_a * x + m_b * y;
            long newY = m_c * x + m_d * y;
            if (m_a + m_b < 0)
            {
                newX += TransformSize.NumRows - 1;
            }
            if (m_c + m_d < 0)
            {
                newY += TransformSize.NumCols - 1;
            }
            return new PointIndex((uint)newX, (uint)newY);
        }
    }
}
