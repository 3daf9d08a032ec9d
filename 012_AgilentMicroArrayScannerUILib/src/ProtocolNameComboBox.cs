/*
 * ComboBox subclass whose drop-down opened and closed overrides only call the base ComboBox, so it
 * behaves as a standard ComboBox.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace Agilent.MicroArrayScanner.UILib
{
    public class ProtocolNameComboBox : ComboBox
    {
        #region Constructor
        public ProtocolNameComboBox()
        {
        }
        #endregion

        #region Overrides
        protected override void OnDropDownClosed(EventArgs e)
        {
     
            base.OnDropDownClosed(e);
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            base.OnDropDownOpened(e);
        }
        #endregion     
    }

}
