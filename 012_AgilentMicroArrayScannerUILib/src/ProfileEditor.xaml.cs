using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using System.Xml.Serialization;
using Agilent.MicroArrayScanner.SystemLib;

namespace Agilent.MicroArrayScanner.UILib
{
    public partial class ProfileEditor : UserControl
    {
        public ProfileEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resets the profile in place. The cast requires ItemsSource to already hold a RunProfile.
        /// </summary>
        public void CreateDefault()
        {
            try
            {
                // Any exception is swallowed, so a failed reset leaves the grid as it was with no
                // report; finally restores the cursor in every case.
                this.Cursor = Cursors.Wait;
                RunProfile rp = (RunProfile)dataGrid1.ItemsSource;
                rp.Clear();
                rp.CreateDefault();
                // Reassigning the same instance makes the grid pick up the rebuilt rows.
                dataGrid1.ItemsSource = rp;
            }
            catch { }
            finally { this.Cursor = Cursors.Arrow; }
        }

        public void SaveCurrentProfile(string file)
        {
            RunProfile p = (RunProfile)dataGrid1.ItemsSource;
            // Encoding.Default is the machine's ANSI code page, so files may read back differently
            // on a machine with another code page.
            using (XmlWriter wr = new XmlTextWriter(file, Encoding.Default))
            {
                XmlSerializer xs = new XmlSerializer(p.GetType());
                xs.Serialize(wr, p);
            }
        }

        public void OpenProfile(string file)
        {
            RunProfile p = (RunProfile)dataGrid1.ItemsSource;
            // The old profile is cleared only after parsing succeeds; if deserialization throws,
            // the grid keeps showing the current profile.
            // DTDs are prohibited and no resolver is set, so the file cannot pull in external
            // entities.
            using (XmlReader rd = new XmlTextReader(file) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })
            {
                XmlSerializer xs = new XmlSerializer(p.GetType());
                RunProfile loaded = (RunProfile)xs.Deserialize(rd);
                p.Clear();
                p = loaded;
                dataGrid1.ItemsSource = p;
            }
        }
    }
}
