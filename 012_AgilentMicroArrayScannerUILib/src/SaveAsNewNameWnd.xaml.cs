/*
 * Asks the user for a new name that is not empty, not in the list passed to the constructor, and
 * not the reserved string <CUSTOMIZED> in any letter case. Each edit of the text box updates
 * NewName and enables OK only for an acceptable name. Clicking OK checks the same rules again,
 * shows a localized error box for a failing name, and otherwise ends the dialog with a true
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Resources;

namespace Agilent.MicroArrayScanner.UILib
{
    public partial class SaveAsNewNameWnd : Window
    {
        protected List<string> ExistNames { get; set; }
        public string NewName { get; protected set; }

        public SaveAsNewNameWnd(List<string> existNames)
        {
            ExistNames = existNames;
            NewName = String.Empty;

            InitializeComponent();
        }

        private void txNewName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox && ((TextBox)sender).Name == "txNewName")
            {
                NewName = ((TextBox)sender).Text;
                // The list lookup is case-sensitive, but the reserved check upper-cases the name
                // first, so "<customized>" is rejected as well.
                btOK.IsEnabled = NewName != String.Empty && !ExistNames.Contains(NewName) && NewName.ToUpper() != "<CUSTOMIZED>";
            }
        }

        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            string name = txNewName.Text;
            if (name == String.Empty)
            {
                MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbNewProtocoNamePrompt_Msg")
                    , LocalizedUILibMsgResources.GetString("mbMsgBox_Title")
                    , MessageBoxButton.OK
                    , MessageBoxImage.Error);
                return;
            }

            if (ExistNames.Contains(name) || name.ToUpper() == "<CUSTOMIZED>")
            {
                MessageBox.Show(this, String.Format(LocalizedUILibMsgResources.GetString("mbProtocolNameExistErr_Msg"), name)
                    , LocalizedUILibMsgResources.GetString("mbMsgBox_Title")
                    , MessageBoxButton.OK
                    , MessageBoxImage.Error);
                return;
            }

            // Setting DialogResult closes the dialog so ShowDialog returns true, and NewName
            // already holds the text from the last edit.
            this.DialogResult = true;
        }
    }
}
