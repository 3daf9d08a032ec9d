/*
 * Stores a width and height as doubles, with value-based equality, an XOR hash of both dimensions
 * and copy helpers; ToString scales each dimension by 1000 and labels the result mm.
 */
using System;
using System.Xml.Serialization;

namespace Agilent.MicroArrayScanner.UtilLib
{
    [Serializable()]
    [XmlType(Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    public class SizeClass
    {
        [XmlElement("Width")]
        public Double Width { get { return m_Width; } set { m_Width = value; } }
        [XmlElement("Height")]
        public Double Height { get { return m_Height; } set { m_Height = value; } }

        public SizeClass()
        {
            m_Width = 0;
            m_Height = 0;
        }

        public SizeClass(Double width, Double height)
        {
            m_Width = width;
            m_Height = height;
        }

        public override int GetHashCode()
        {
            Int32 hcW = m_Width.GetHashCode();
            Int32 hcH = m_Height.GetHashCode();

            // Any size with equal width and height hashes to zero, and 2×3 and 3×2 sizes share a
            // hash.
            return (hcW ^ hcH);
        }

        public SizeClass Clone()
        {
            return new SizeClass(m_Width, m_Height);
        }

        /// <summary>
        /// Writes into this instance, so objects that already hold it, such as the ChipPackageClass
        /// size fields, keep the same reference.
        /// </summary>
        public void Copy(SizeClass source)
        {
            Height = source.m_Height;
            Width  = source.m_Width;
        }

        public override Boolean Equals(Object obj)
        {
            SizeClass size = obj as SizeClass;
            if (size == null)
            {
                return false;
            }
            if (Object.ReferenceEquals(this, size))
            {
                return true;
            }

            // Uses exact comparison with no tolerance, so any difference, even in the last bit,
            // makes two sizes unequal.
            if (size.Width != m_Width)
            {
                return false;
            }

            if (size.Height != m_Height)
            {
                return false;
            }
            return (true);
        }

        public override String ToString()
        {
            // Example: Width 0.025 and Height 0.0075 give "(25.000,7.500) mm"; values are rounded
            // to three decimals.
            return (String.Format(System.Globalization.CultureInfo.InvariantCulture,
                "({0:0.000},{1:0.000}) mm", Width * 1000, Height * 1000));
        }

        private Double m_Width, m_Height;
    }
}
