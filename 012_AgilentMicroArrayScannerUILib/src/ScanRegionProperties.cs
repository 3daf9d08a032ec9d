using System.ComponentModel;
using System.Reflection;

using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// The object the Scan Region Editor shows in its property grid: the position and size of one
    /// scan region in millimetres and its lock flag. ScanRegionEditor copies the edited values back
    /// into its preview region (dividing by 1000, the region keeps metres).
    /// The read-only state of the editable fields is kept in their ReadOnly attributes, which the
    /// grid reads through the type's property descriptors; it is therefore shared by the type and
    /// the editor puts it back with ChangePropertyItemsStatus(false) when it closes.
    /// </summary>
    public class ScanRegionProperties : INotifyPropertyChanged
    {
        private static readonly string[] EditableFields = { "TopLeftX_mm", "TopLeftY_mm", "SizeX_mm", "SizeY_mm", "IsLocked" };

        private string m_Name;
        private string m_ChipPackageName;
        private double m_TopLeftX_mm;
        private double m_TopLeftY_mm;
        private double m_SizeX_mm;
        private double m_SizeY_mm;
        private bool m_IsLocked;
        private bool m_AgilentDefined;

        public event PropertyChangedEventHandler PropertyChanged;

        public ScanRegionProperties(ScanRegionClass region)
        {
            SetScanRegionProperties(region);
        }

        [Category("Scan Region")]
        [DisplayName("Name")]
        [ReadOnly(true)]
        public string Name
        {
            get { return m_Name; }
        }

        [Category("Scan Region")]
        [DisplayName("Chip Package")]
        [ReadOnly(true)]
        public string ChipPackageName
        {
            get { return m_ChipPackageName; }
        }

        [Category("Scan Region")]
        [DisplayName("Top Left X (mm)")]
        [ReadOnly(false)]
        public double TopLeftX_mm
        {
            get { return m_TopLeftX_mm; }
            set { m_TopLeftX_mm = value; OnPropertyChanged("TopLeftX_mm"); }
        }

        [Category("Scan Region")]
        [DisplayName("Top Left Y (mm)")]
        [ReadOnly(false)]
        public double TopLeftY_mm
        {
            get { return m_TopLeftY_mm; }
            set { m_TopLeftY_mm = value; OnPropertyChanged("TopLeftY_mm"); }
        }

        [Category("Scan Region")]
        [DisplayName("Width (mm)")]
        [ReadOnly(false)]
        public double SizeX_mm
        {
            get { return m_SizeX_mm; }
            set { m_SizeX_mm = value; OnPropertyChanged("SizeX_mm"); }
        }

        [Category("Scan Region")]
        [DisplayName("Height (mm)")]
        [ReadOnly(false)]
        public double SizeY_mm
        {
            get { return m_SizeY_mm; }
            set { m_SizeY_mm = value; OnPropertyChanged("SizeY_mm"); }
        }

        [Category("Scan Region")]
        [DisplayName("Locked")]
        [Description("A locked scan region can no longer be changed or removed.")]
        [ReadOnly(false)]
        public bool IsLocked
        {
            get { return m_IsLocked; }
            set { m_IsLocked = value; OnPropertyChanged("IsLocked"); }
        }

        /// <summary>
        /// Loads the values of a region without raising PropertyChanged (the editor refreshes the
        /// grid itself) and makes the fields read-only for a locked or predefined region.
        /// </summary>
        public void SetScanRegionProperties(ScanRegionClass region)
        {
            m_Name = region.Name;
            m_ChipPackageName = region.ChipPackageName;
            m_TopLeftX_mm = region.TopLeftX_mm;
            m_TopLeftY_mm = region.TopLeftY_mm;
            m_SizeX_mm = region.SizeX_mm;
            m_SizeY_mm = region.SizeY_mm;
            m_IsLocked = region.IsLocked;
            m_AgilentDefined = region.AgilentDefined;
            ChangeScanRegionFieldsStatus();
        }

        /// <summary>
        /// Makes the fields read-only while the region is locked or predefined, else editable.
        /// </summary>
        public void ChangeScanRegionFieldsStatus()
        {
            ChangePropertyItemsStatus(m_IsLocked || m_AgilentDefined);
        }

        public void ChangePropertyItemsStatus(bool bReadOnly)
        {
            PropertyDescriptorCollection descriptors = TypeDescriptor.GetProperties(typeof(ScanRegionProperties));
            FieldInfo isReadOnly = typeof(ReadOnlyAttribute).GetField("isReadOnly", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (string field in EditableFields)
            {
                ReadOnlyAttribute attribute = (ReadOnlyAttribute)descriptors[field].Attributes[typeof(ReadOnlyAttribute)];
                isReadOnly.SetValue(attribute, bReadOnly);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
