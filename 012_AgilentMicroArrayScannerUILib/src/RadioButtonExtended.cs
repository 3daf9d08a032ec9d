using System.Windows;
using System.Windows.Controls;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// A radio button whose checked state can be bound two-way through IsCheckedReal: a binding on
    /// IsChecked is dropped when another button of the group unchecks it, this one follows both ways.
    /// </summary>
    public class RadioButtonExtended : RadioButton
    {
        public static readonly DependencyProperty IsCheckedRealProperty = DependencyProperty.Register(
            "IsCheckedReal", typeof(bool), typeof(RadioButtonExtended),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsCheckedRealChanged));

        public bool IsCheckedReal
        {
            get { return (bool)GetValue(IsCheckedRealProperty); }
            set { SetValue(IsCheckedRealProperty, value); }
        }

        public RadioButtonExtended()
        {
            Checked += delegate { IsCheckedReal = true; };
            Unchecked += delegate { IsCheckedReal = false; };
        }

        private static void OnIsCheckedRealChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadioButtonExtended)d).IsChecked = (bool)e.NewValue;
        }
    }
}
