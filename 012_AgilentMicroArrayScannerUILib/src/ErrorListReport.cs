/*
 * A window whose constructor only loads its XAML layout and adds no further logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Interaction logic for ErrorListReport.xaml
    /// </summary>
    public partial class ErrorListReport : Window
    {
        public ErrorListReport()
        {
            InitializeComponent();
        }
    }
}
