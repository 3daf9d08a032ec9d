/*
 * Declares a ComboBox subclass that adds nothing beyond the base constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Agilent.MicroArrayScanner.UILib
{
    public class ScanRegionNameComboBox : ComboBox
    {
        public ScanRegionNameComboBox()
            : base()
        {
        }
    }
}
