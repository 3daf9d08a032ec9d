using System.Windows;

namespace Agilent.MicroArrayScanner.Scanner
{
    /// <summary>
    /// Logon to a diagnostic session: the password entered must equal the decrypted account
    /// information of the application configuration. OK with the right password closes with
    /// true; Cancel or closing the window gives false.
    /// </summary>
    public partial class DiagModeLogOnWnd : Window
    {
        private readonly string m_AccountInfo;

        public DiagModeLogOnWnd(string accountInfo)
        {
            m_AccountInfo = accountInfo;
            InitializeComponent();
        }

        private void OnOK_Click(object sender, RoutedEventArgs e)
        {
            if (pbPassword.Password == m_AccountInfo)
            {
                DialogResult = true;
            }
            else
            {
                tbLogOnFailed.Visibility = Visibility.Visible;
                pbPassword.Clear();
                pbPassword.Focus();
            }
        }
    }
}
