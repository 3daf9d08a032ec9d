/*
 * Holds one autofocus location as a reference-point enum plus an offset stored in a PointClass,
 * serialized to XML under the scan-config namespace. Clone and Copy make value copies. Equals
 * compares the enum first and then the point. ToString renders the offset scaled by 1000 with an
 * "mm" label.
 */
using System;
using System.Xml.Serialization;


namespace Agilent.MicroArrayScanner.UtilLib
{
    [Serializable()]
    [XmlType(Namespace = "urn:Agilent-MicroArrayScanner-ScanConfig-Schema")]
    public class AFLocation
    {
        [XmlElementAttribute("Reference")]
        public Lexicon.Host.ScanConfig.AFRefPtType ReferencePt
        {
            get
            {
                return m_ReferencePt;
            }
            set
            {
                m_ReferencePt = value;
            }
        }

        [XmlElementAttribute("Position")]
        public PointClass Position
        {
            get
            {
                return m_Position;
            }
            set
            {
                m_Position = value;
            }
        }

        /// <summary>
        /// X and Y read and write m_Position and are excluded from XML, so the coordinates are
        /// written only once, inside the Position element.
        /// </summary>
        [XmlIgnore]
        public Double X { get { return m_Position.X; } set { m_Position.X = value; } }
        [XmlIgnore]
        public Double Y { get { return m_Position.Y; } set { m_Position.Y = value; } }

        private Lexicon.Host.ScanConfig.AFRefPtType m_ReferencePt;
        /// <summary>
        /// Starts as a (0,0) point, so X, Y and Copy work on a fresh instance; Copy writes into
        /// this object rather than replacing it.
        /// </summary>
        private PointClass m_Position = new PointClass();

        public override Int32 GetHashCode()
        {
            return base.GetHashCode();
        }

        public AFLocation Clone()
        {
            AFLocation car = new AFLocation();
            car.Copy(this);
            return car;
        }

        public void Copy(AFLocation source)
        {
            // Copies the coordinates into the existing point, so this location never shares its
            // PointClass with the source.
            Position.Copy(source.m_Position);
            ReferencePt = source.m_ReferencePt;
        }

        public override Boolean Equals(Object obj)
        {
            AFLocation location = obj as AFLocation;
            if (location == null)
            {
                return false;
            }
            if (Object.ReferenceEquals(this, location))
            {
                return true;
            }
            if (location.ReferencePt != m_ReferencePt)
            {
                return false;
            }
            return (location.Position.Equals(m_Position));
        }

        public override String ToString()
        {
            // Example: X = 0.0125 and Y = 0.003 give "(12.500,3.000) mm relative to " followed by
            // the enum name; the invariant culture keeps the decimal point fixed whatever the
            // machine locale.
            return (String.Format(System.Globalization.CultureInfo.InvariantCulture,
                "({0:0.000},{1:0.000}) mm relative to {2}",
                m_Position.X * 1000, m_Position.Y * 1000, m_ReferencePt.ToString()));
        }
    }
}
