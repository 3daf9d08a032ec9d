using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Agilent.MicroArrayScanner.DataProcLib
{
    #region ELEMENTS
    /// <summary>
    /// A value stored in a tiff file.  A tag element keeps values of up to 4 bytes in its IFD entry,
    /// larger values go to the data table behind the directory (at the offset set by SetOffset).
    /// An element that is not a tag (a member of a structure) is always packed whole.
    /// </summary>
    internal abstract class TiffElement
    {
        protected bool m_isTag;
        protected uint m_dataOffset;

        /// <summary>
        /// Size of the value in bytes
        /// </summary>
        public abstract uint SizeOf();

        /// <summary>
        /// Read the value from an array
        /// </summary>
        /// <param name="data">The array</param>
        /// <param name="pos">Where the value starts</param>
        /// <param name="len">The number of items (tiff count)</param>
        /// <returns>The position behind the value</returns>
        public abstract uint ToClass(byte[] data, uint pos, uint len);

        /// <summary>
        /// Write the raw value to an array
        /// </summary>
        internal abstract void Pack(byte[] array, uint pos);

        /// <summary>
        /// The tiff field type of the value
        /// </summary>
        internal abstract ushort FieldType();

        /// <summary>
        /// The tiff count of the value
        /// </summary>
        internal abstract uint Count();

        /// <summary>
        /// Bytes the element takes in the data table (0 when it fits into the IFD entry), word aligned
        /// </summary>
        public virtual uint DataSize()
        {
            uint size = SizeOf();
            if (m_isTag && size <= 4)
            {
                return 0;
            }
            return size + (size & 1);
        }

        /// <summary>
        /// Set the file offset of the value in the data table
        /// </summary>
        public void SetOffset(uint offset)
        {
            m_dataOffset = offset;
        }

        internal uint DataOffset()
        {
            return m_dataOffset;
        }

        /// <summary>
        /// Write the element's part of the data table
        /// </summary>
        /// <returns>The position behind it</returns>
        public virtual uint ToArray(byte[] array, uint pos)
        {
            uint ds = DataSize();
            if (ds == 0)
            {
                return pos;
            }
            Pack(array, pos);
            for (uint i = SizeOf(); i < ds; i++)
            {
                array[pos + i] = 0;
            }
            return pos + ds;
        }
    }

    /// <summary>
    /// A LONG value
    /// </summary>
    internal class IntElement : TiffElement
    {
        public uint Value { get; set; }

        public IntElement(bool isTag)
        {
            m_isTag = isTag;
        }
        public override uint SizeOf() { return 4; }
        internal override ushort FieldType() { return TiffDict.TIFF_LONG; }
        internal override uint Count() { return 1; }
        internal override void Pack(byte[] array, uint pos)
        {
            BitConverter.GetBytes(Value).CopyTo(array, (int)pos);
        }
        public override uint ToClass(byte[] data, uint pos, uint len)
        {
            Value = BitConverter.ToUInt32(data, (int)pos);
            return pos + SizeOf();
        }
    }

    /// <summary>
    /// A SHORT value
    /// </summary>
    internal class ShortElement : IntElement
    {
        public ShortElement(bool isTag) : base(isTag) { }
        public override uint SizeOf() { return 2; }
        internal override ushort FieldType() { return TiffDict.TIFF_SHORT; }
        internal override void Pack(byte[] array, uint pos)
        {
            BitConverter.GetBytes((ushort)Value).CopyTo(array, (int)pos);
        }
        public override uint ToClass(byte[] data, uint pos, uint len)
        {
            Value = BitConverter.ToUInt16(data, (int)pos);
            return pos + SizeOf();
        }
    }

    /// <summary>
    /// A list of LONG values (strip offsets and byte counts)
    /// </summary>
    internal class IntElementList : TiffElement
    {
        public uint[] Value { get; set; }

        public IntElementList()
        {
            m_isTag = true;
            Value = new uint[0];
        }
        public override uint SizeOf() { return (uint)Value.Length * 4; }
        internal override ushort FieldType() { return TiffDict.TIFF_LONG; }
        internal override uint Count() { return (uint)Value.Length; }
        internal override void Pack(byte[] array, uint pos)
        {
            for (int i = 0; i < Value.Length; i++)
            {
                BitConverter.GetBytes(Value[i]).CopyTo(array, (int)pos + i * 4);
            }
        }
        public override uint ToClass(byte[] data, uint pos, uint len)
        {
            Value = new uint[len];
            for (int i = 0; i < len; i++)
            {
                Value[i] = BitConverter.ToUInt32(data, (int)pos + i * 4);
            }
            return pos + SizeOf();
        }
    }

    /// <summary>
    /// An ASCII value, stored with its terminating NUL
    /// </summary>
    internal class TiffStringElement : TiffElement
    {
        private string m_value = "";
        public string Value
        {
            get { return m_value; }
            set { m_value = value ?? ""; }
        }

        public TiffStringElement(bool isTag)
        {
            m_isTag = isTag;
        }
        public override uint SizeOf() { return Count(); }
        internal override ushort FieldType() { return TiffDict.TIFF_ASCII; }
        internal override uint Count() { return (uint)Encoding.ASCII.GetByteCount(m_value) + 1; }
        internal override void Pack(byte[] array, uint pos)
        {
            int n = Encoding.ASCII.GetBytes(m_value, 0, m_value.Length, array, (int)pos);
            array[pos + n] = 0;
        }
        public override uint ToClass(byte[] data, uint pos, uint len)
        {
            int n = 0;
            while (n < len && data[pos + n] != 0)
            {
                n++;
            }
            m_value = Encoding.ASCII.GetString(data, (int)pos, n);
            return pos + len;
        }
    }

    /// <summary>
    /// An ASCII value of fixed size (longer strings are cut, shorter ones NUL padded)
    /// </summary>
    internal class FixedStringElement : TiffStringElement
    {
        private uint m_size;

        public FixedStringElement(uint size) : base(true)
        {
            m_size = size;
        }
        internal override uint Count() { return m_size; }
        internal override void Pack(byte[] array, uint pos)
        {
            byte[] text = Encoding.ASCII.GetBytes(Value);
            int n = Math.Min(text.Length, (int)m_size - 1);
            Array.Copy(text, 0, array, (int)pos, n);
            for (int i = n; i < m_size; i++)
            {
                array[pos + i] = 0;
            }
        }
        public override uint ToClass(byte[] data, uint pos, uint len)
        {
            base.ToClass(data, pos, Math.Min(len == 0 ? m_size : len, m_size));
            return pos + m_size;
        }
    }

    /// <summary>
    /// A structure of values: packs its public properties (numbers, Guids and elements) in the order they are declared.
    /// </summary>
    internal abstract class TiffMultiElement : TiffElement
    {
        private static Dictionary<Type, PropertyInfo[]> s_members = new Dictionary<Type, PropertyInfo[]>();

        private PropertyInfo[] Members()
        {
            Type t = GetType();
            lock (s_members)
            {
                PropertyInfo[] members;
                if (!s_members.TryGetValue(t, out members))
                {
                    members = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.CanRead && p.CanWrite && typeof(TiffMultiElement).IsAssignableFrom(p.DeclaringType) && p.DeclaringType != typeof(TiffMultiElement))
                        .OrderBy(p => p.MetadataToken).ToArray();
                    s_members.Add(t, members);
                }
                return members;
            }
        }

        private static uint SizeOfMember(Type t, object value)
        {
            if (typeof(TiffElement).IsAssignableFrom(t)) { return ((TiffElement)value).SizeOf(); }
            if (t == typeof(byte)) { return 1; }
            if (t == typeof(ushort) || t == typeof(short)) { return 2; }
            if (t == typeof(uint) || t == typeof(int) || t == typeof(float)) { return 4; }
            if (t == typeof(double)) { return 8; }
            if (t == typeof(Guid)) { return 16; }
            throw new NotSupportedException("Tiff structure member of type " + t.Name);
        }

        public override uint SizeOf()
        {
            uint size = 0;
            foreach (PropertyInfo p in Members())
            {
                size += SizeOfMember(p.PropertyType, p.GetValue(this, null));
            }
            return size;
        }
        internal override ushort FieldType() { return TiffDict.TIFF_BYTE; }
        internal override uint Count() { return SizeOf(); }

        internal override void Pack(byte[] array, uint pos)
        {
            foreach (PropertyInfo p in Members())
            {
                object value = p.GetValue(this, null);
                byte[] bytes = null;
                if (value is TiffElement) { ((TiffElement)value).Pack(array, pos); }
                else if (value is byte) { array[pos] = (byte)value; }
                else if (value is ushort) { bytes = BitConverter.GetBytes((ushort)value); }
                else if (value is short) { bytes = BitConverter.GetBytes((short)value); }
                else if (value is uint) { bytes = BitConverter.GetBytes((uint)value); }
                else if (value is int) { bytes = BitConverter.GetBytes((int)value); }
                else if (value is float) { bytes = BitConverter.GetBytes((float)value); }
                else if (value is double) { bytes = BitConverter.GetBytes((double)value); }
                else if (value is Guid) { bytes = ((Guid)value).ToByteArray(); }
                if (bytes != null)
                {
                    bytes.CopyTo(array, (int)pos);
                }
                pos += SizeOfMember(p.PropertyType, value);
            }
        }

        public override uint ToClass(byte[] data, uint pos, uint len)
        {
            foreach (PropertyInfo p in Members())
            {
                Type t = p.PropertyType;
                int i = (int)pos;
                if (typeof(TiffElement).IsAssignableFrom(t))
                {
                    TiffElement element = (TiffElement)p.GetValue(this, null);
                    element.ToClass(data, pos, element.Count());
                }
                else if (t == typeof(byte)) { p.SetValue(this, data[i], null); }
                else if (t == typeof(ushort)) { p.SetValue(this, BitConverter.ToUInt16(data, i), null); }
                else if (t == typeof(short)) { p.SetValue(this, BitConverter.ToInt16(data, i), null); }
                else if (t == typeof(uint)) { p.SetValue(this, BitConverter.ToUInt32(data, i), null); }
                else if (t == typeof(int)) { p.SetValue(this, BitConverter.ToInt32(data, i), null); }
                else if (t == typeof(float)) { p.SetValue(this, BitConverter.ToSingle(data, i), null); }
                else if (t == typeof(double)) { p.SetValue(this, BitConverter.ToDouble(data, i), null); }
                else if (t == typeof(Guid))
                {
                    byte[] g = new byte[16];
                    Array.Copy(data, i, g, 0, 16);
                    p.SetValue(this, new Guid(g), null);
                }
                pos += SizeOfMember(t, p.GetValue(this, null));
            }
            return pos;
        }
    }

    /// <summary>
    /// A RATIONAL value
    /// </summary>
    internal class TiffRational : TiffMultiElement
    {
        public IntElement Numerator { get; set; }
        public IntElement Denominator { get; set; }

        public TiffRational()
        {
            m_isTag = true;
            Numerator = new IntElement(false);
            Denominator = new IntElement(false);
        }
        internal override ushort FieldType() { return TiffDict.TIFF_RATIONAL; }
        internal override uint Count() { return 1; }
    }

    /// <summary>
    /// A 12 byte directory entry: tag, field type, count and the value or the offset of the value
    /// </summary>
    internal class IFD_ENTRY : TiffMultiElement
    {
        private TiffElement m_element;

        public ushort Tag { get; set; }
        public ushort Type { get; set; }
        public uint ItemCount { get; set; }
        public uint Offset { get; set; }

        public IFD_ENTRY()
        {
        }
        public IFD_ENTRY(ushort tag, TiffElement element)
        {
            Tag = tag;
            SetElement(element);
            InitializeValues();
        }

        /// <summary>
        /// The element the entry describes
        /// </summary>
        public void SetElement(TiffElement element)
        {
            m_element = element;
        }

        /// <summary>
        /// Take type, count and value (or its offset) from the element
        /// </summary>
        public void InitializeValues()
        {
            Type = m_element.FieldType();
            ItemCount = m_element.Count();
            if (m_element.DataSize() > 0)
            {
                Offset = m_element.DataOffset();
            }
            else
            {
                byte[] value = new byte[4];
                m_element.Pack(value, 0);
                Offset = BitConverter.ToUInt32(value, 0);
            }
        }
    }
    #endregion //ELEMENTS
}
