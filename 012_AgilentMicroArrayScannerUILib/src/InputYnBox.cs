/*
 * A reusable hidden yes/no or OK-only prompt: PromptLabel sets the text and the button layout,
 * each button stores Result, signals InputReady and hides the window, and closing is always
 * canceled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for InputYnBox.xaml
    /// </summary>
    public partial class InputYnBox : Window
    {
        public bool Result;
        public AutoResetEvent InputReady;

        public InputYnBox()
        {
            InitializeComponent();
            Hide();
            InputReady = new AutoResetEvent(false);
        }

        /// <summary>
        /// When bNeedYn is false only an Ok button shows; it is btnYes, so pressing it still yields
        /// Result true.
        /// </summary>
        public void PromptLabel(string labelText, bool bNeedYn)
        {
            lblDesc.Text = labelText;
            if (bNeedYn)
            {
                btnYes.Content = "Yes";
                btnNo.Visibility = Visibility.Visible;
            }
            else
            {
                btnYes.Content = "Ok";
                btnNo.Visibility = Visibility.Hidden;
            }
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            // Result is written before Set, so a thread waiting on InputReady reads the new
            // answer.
            InputReady.Set();
            Hide();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            InputReady.Set();
            Hide();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            base.OnClosing(e);
        }
    }
}
