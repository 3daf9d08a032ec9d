/*
 * Code-behind for the LoggingCtrl user control. Its constructor only loads the content defined in
 * XAML.
 */
using System.Windows.Controls;

namespace UILib
{
    /// <summary>
    /// LoggingCtrl.xaml 的交互逻辑
    /// </summary>
    public partial class LoggingCtrl : UserControl
    {
        public LoggingCtrl()
        {
            InitializeComponent();
        }
    }
}
