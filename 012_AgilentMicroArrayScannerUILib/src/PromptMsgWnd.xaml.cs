/*
 * Shows a window with a caller-given title and prompt text; IsClosed starts false and becomes true
 * once the window's Closed event fires, so callers can check it afterward.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Agilent.MicroArrayScanner.UILib
{
    public partial class PromptMsgWnd : Window
    {
        protected string m_PromptMsg;

        public bool IsClosed { get; protected set; }
        /// <summary>
        /// PromptMsg reads and writes the text block directly, so it works only after
        /// InitializeComponent has run.
        /// </summary>
        public string PromptMsg { get { return txbPromptMsg.Text; } set { txbPromptMsg.Text = value; } }

        public PromptMsgWnd(string title, string promptMsg)
        {
            IsClosed = false;
            InitializeComponent();

            this.Title = title;
            txbPromptMsg.Text = promptMsg;
        }

        private void btClose_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            IsClosed = true;
        }
    }
}
