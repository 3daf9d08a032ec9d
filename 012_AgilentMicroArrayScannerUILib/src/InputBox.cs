/*
 * A reusable hidden prompt window: PromptLabel sets the question and focuses the box, and Accept
 * copies the text to InputParameter, signals InputReady, clears the box and hides the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for InputBox.xaml
    /// </summary>
    public partial class InputBox : Window
    {
        public string InputParameter;
        public AutoResetEvent InputReady;

        public InputBox()
        {
            InitializeComponent();
            Hide();
            InputReady = new AutoResetEvent(false);
        }

        public void PromptLabel(string labelText)
        {
            lblDesc.Text = labelText;
            txtInput.Focus();
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
         
            InputParameter = txtInput.Text;
            InputReady.Set();
            txtInput.Text = "";
            Hide();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Canceling every close keeps the instance alive so it can be shown again; the window
            // is only ever hidden.
            e.Cancel = true;
            base.OnClosing(e);
        }

    }
}
