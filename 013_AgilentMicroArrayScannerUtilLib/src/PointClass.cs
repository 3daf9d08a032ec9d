/*
 * Stores a two-dimensional point as doubles, with value-based Equals, a hash built from both
 * coordinates, and copy helpers; ToString scales each coordinate by 1000 and labels the result mm.
 */
using System;
using System.Xml.Serialization;

namespace Agilent.MicroArrayScanner.UtilLib
{
    [Serializable()]
    [XmlType(Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    public class PointClass
    {
        [XmlElement("X")]
        public Double X { get { return m_X; } set { m_X = value; } }
        [XmlElement("Y")]
        public Double Y { get { return m_Y; } set { m_Y = value; } }

        public PointClass()
        {
            m_X = 0;
            m_Y = 0;
        }

        public PointClass(Double x, Double y)
        {
            m_X = x;
            m_Y = y;
        }

        public override int GetHashCode()
        {
            Int32 hcX = m_X.GetHashCode();
            Int32 hcY = m_Y.GetHashCode();

            // Because this XORs the two hashes, any point with X equal to Y hashes to zero, and
            // (1,2) and (2,1) get the same hash.
            return (hcX ^ hcY);
        }

        public PointClass Clone()
        {
            return new PointClass(m_X, m_Y);
        }

        public void Copy(PointClass source)
        {
            // Overwrites this instance's coordinates, so objects that already hold a reference to
            // it keep the same PointClass.
            X = source.m_X;
            Y = source.m_Y;
        }

        public override Boolean Equals(Object obj)
        {
            PointClass point = obj as PointClass;
            if (point == null)
            {
                return false;
            }

            if (Object.ReferenceEquals(this, point))
            {
                return true;
            }

            // Uses exact double comparison with no tolerance; a NaN coordinate makes two distinct
            // instances unequal.
            if (point.X != m_X)
            {
                return false;
            }

            if (point.Y != m_Y)
            {
                return false;
            }
            return (true);
        }

        public override String ToString()
        {
            return (String.Format(System.Globalization.CultureInfo.InvariantCulture,
                "({0:0.000},{1:0.000}) mm", X*1000, Y*1000));
        }
        private Double m_X, m_Y;
    }
}
