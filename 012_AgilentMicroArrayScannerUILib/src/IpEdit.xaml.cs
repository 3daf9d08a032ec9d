/*
 * An IP-address editor wrapping the control mtb, whose key events are Windows Forms ones. Typing a
 * dot pads every segment to three characters and moves the caret to the next field; on key-up it
 * warns when a finished segment exceeds 255.
 */
using System;
using System.Linq;
using System.Windows.Controls;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for IPEdit.xaml
    /// </summary>
    public partial class IPEdit : UserControl
    {
        public IPEdit()
        {
            InitializeComponent();
        }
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

        /// <summary>
        /// Each segment that parses as a number adds 4 (three characters plus a dot) to the caret
        /// position. Example: segments "1", "23", blank, blank give count 8 and text "  1. 23.   .
        /// ", with the caret at the start of the third field.
        /// </summary>
        private void mtb_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if(e.KeyChar == '.')
            {
                string[] str = mtb.Text.Split('.');
                int count = 0;

                for(int i = 0; i < str.Count(); i++)
                {
                    int ip;
                    if(Int32.TryParse(str[i],out ip))
                    {
                        count  += 4;
                    }

                    // padding with space in front of number

                    if(str[i].Trim().Length < 3)
                    {
                        string newi = new string(' ', 3 - str[i].Trim().Length) + str[i].Trim();
                        str[i] = newi;
                    }
                }
                string newStr = str[0] + "." + str[1] + "." + str[2] + "." + str[3];
                mtb.Text = newStr;
                mtb.SelectionStart = count;
                e.KeyChar = '\0';
            }
        }

        private void mtb_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            string[] str = mtb.Text.Split('.');
            for (int i = 1; i < str.Count(); i++)
            {
                // Runs for an empty segment; a is the value of the segment before it.
                if (str[i] == "" || i == str.Count())
                {
                    int a = 0;
                    
                    Int32.TryParse(str[i-1].Trim(), out a);

                    int b = 0;

                    Int32.TryParse(str[i].Trim(), out b);

                    // A previous segment over 255 triggers the warning. The text is rewritten only
                    // when the fourth segment parses above 0; the caret then goes to the start of
                    // the empty field i (position i*4) and the method returns.
                    if (a > 255 || (i == str.Count() && b > 255))
                    {
                        System.Windows.MessageBox.Show("Invalid value");
                        int f = 0;
                        Int32.TryParse(str[3], out f);

                        if (f > 0)
                        {
                            i++;
                            str[i - 1] = "";
                            string newStr = str[0] + "." + str[1] + "." + str[2] + "." + str[3];
                            mtb.Text = newStr;
                            mtb.SelectionStart = (i - 1) * 4;
                            return;
                        }
                    }
                }
                mtb.Text.Replace(" ", "");

            }
        }

    }
}
