/*
 * Defines a Window subclass whose constructor and two event handlers, for a frame load and a tab
 * selection change, have empty bodies.
 */
using System.Windows;
using System.Windows.Controls;

namespace Agilent.MicroArrayScanner.UILib
{
    public class PreferencesWin : Window
    {
        public PreferencesWin()
        {
        }

        private void LoggingFrame_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
