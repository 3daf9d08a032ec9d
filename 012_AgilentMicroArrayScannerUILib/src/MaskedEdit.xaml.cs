/*
 * Hosts a Windows Forms MaskedTextBox inside a WPF UserControl and passes its Text and Mask
 * straight through, so WPF code can read and set the masked input without reaching into the inner
 * control. MTBox returns that same inner control for anything these two properties do not cover.
 */
using System.Windows;
using System.Windows.Controls;

using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for MaskedEdit.xaml
    /// </summary>
    public partial class MaskedEdit : UserControl
    {
        public string Text
        {
            get
            {
                return mtb.Text;                
            }
            set
            {
                mtb.Text = value;                
            }
        }

        public string Mask
        {
            get
            {
                return mtb.Mask;
            }
            set
            {
                mtb.Mask = value;
            }
        }

        public System.Windows.Forms.MaskedTextBox MTBox
        {
            get
            {
                return mtb;
            }
        }
        
        public MaskedEdit()
        {
            InitializeComponent();
        }        
    }
}
