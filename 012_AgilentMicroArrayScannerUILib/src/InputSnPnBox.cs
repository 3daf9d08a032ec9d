/*
 * A reusable hidden window that collects a part number and serial number. The caller sets
 * TitleInfo, PromptMsg, SerialNumber and PartNumber, calls UpdateSource to push them into the
 * controls, and shows the window. Done checks both fields, stores them, sets Result, signals
 * InputReady and hides the window. Closing is always canceled, so the instance survives between
 * uses.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for InputSnPnBox.xaml
    /// </summary>
    public partial class InputSnPnBox : Window
    {
        /// <summary>
        /// Only a successful Done writes it, and only with true.
        /// </summary>
        public bool Result;
        public AutoResetEvent InputReady;

        public String TitleInfo
        {
            get;
            set;
        }

        public String PromptMsg
        {
            get;
            set;
        }

        public String SerialNumber
        {
            get;
            set;
        }

        public String PartNumber
        {
            get;
            set;
        }

        public InputSnPnBox()
        {
            TitleInfo = string.Empty;
            PromptMsg = "Please input Sn and Pn info for the current DUT";
            SerialNumber = string.Empty;
            PartNumber = string.Empty;
            InitializeComponent();
            Hide();
            InputReady = new AutoResetEvent(false);
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            // If either box is empty, the window stays open and a message names which field is
            // missing; text made only of spaces counts as entered.
            if (txPartNum.Text.Length == 0 || txSerialNum.Text.Length == 0)
            {
                if (txPartNum.Text.Length == 0 && txSerialNum.Text.Length == 0)
                {
                    MessageBox.Show("Please enter the part number and serial number.");
                }
                else if (txPartNum.Text.Length == 0)
                {
                    MessageBox.Show("Please enter the part number.");
                }
                else
                {
                    MessageBox.Show("Please enter the serial number.");
                }
            }
            else
            {
                PartNumber = txPartNum.Text;
                SerialNumber = txSerialNum.Text;
                Result = true;
                InputReady.Set();
                Hide();
            }
        }

        /// <summary>
        /// With no TitleInfo, the incoming SerialNumber becomes the window title and is then
        /// cleared, so the serial-number box starts empty; otherwise TitleInfo is the title and
        /// SerialNumber is shown as given.
        /// </summary>
        public void UpdateSource()
        {
            if ((TitleInfo == null) || (TitleInfo == string.Empty))
            {
                this.Title = SerialNumber;
                SerialNumber = string.Empty;
            }
            else
            {
                this.Title = TitleInfo;
            }
            tbPromptMsg.Text = PromptMsg;
            txSerialNum.Text = SerialNumber;
            txPartNum.Text = PartNumber;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txSerialNum.Focus();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            base.OnClosing(e);
        }
    }
}
