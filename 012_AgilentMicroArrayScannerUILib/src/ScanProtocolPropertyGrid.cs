/*
 * Customizes a third-party property grid to edit a scan protocol object and supplies combo box
 * editors for it. The grid makes its own row containers, each given the current protocol, and
 * links every property item to the row that shows it, so an editor can later read that row's
 * read-only state. A descriptor factory sorts property accessors by the SortRank of a
 * ScanCfgDataAttribute found on the matching CLR property. The two editor classes build a
 * DataTemplate around an ExtendedComboBox through FrameworkElementFactory, with two-way bindings
 * on the selected item. When the combo box's template applies, it takes on the row's read-only
 * state and replaces its style.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using QuaneniaSoftware.Windows.Controls;
using QuaneniaSoftware.Windows.Controls.PropertyGrid;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Editors;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig;

namespace Agilent.MicroArrayScanner.UILib
{
    public class ScanProtocolPropertyGrid : QuaneniaSoftware.Windows.Controls.PropertyGrid.PropertyGrid
    {
        /// <summary>
        /// Depth-first search from visual that returns the first ComboBox found, which may be
        /// visual itself. Matching is by type alone, because name is only passed down the
        /// recursion. A null visual, or a subtree with no combo box, gives null.
        /// </summary>
        static public ComboBox GetComboBoxEditorCtrl(Visual visual, string name)
        {
            if (visual == null)
                return null;
            if (visual is ComboBox)
            {
                return ((ComboBox)visual);
            }
            else
            {
                int child_num = VisualTreeHelper.GetChildrenCount(visual);
                for (int kk = 0; kk < child_num; kk++)
                {
                    // GetChild returns a DependencyObject, so a child that is not a Visual becomes
                    // null here. The recursive call then returns null and the loop moves on to the
                    // next child.
                    Visual child = VisualTreeHelper.GetChild(visual, kk) as Visual;
                    ComboBox rtn_child = GetComboBoxEditorCtrl(child, name);
                    if (rtn_child != null)
                        return rtn_child;
                }
            }
            return null;
        }

        public ScanProtocolPropertyGrid()
        {
            ParentCtrl = null;
        }
        public ScanProtocolPropertyGrid(ScanProtocolParamCtrl parent)
        {
            ParentCtrl = parent;
        }

        public ScanProtocolParamCtrl ParentCtrl { get; set; }

        /// <summary>
        /// SelectedObject wins when set and is cast directly to ScanProtocolUIClass. Otherwise the
        /// parent's CurProtocol is used, and null is returned when neither exists.
        /// </summary>
        public ScanProtocolUIClass SelectedProtocol 
        {
            get
            {
                if(SelectedObject != null)
                    return ((ScanProtocolUIClass)SelectedObject);
                else if (ParentCtrl != null)
                    return ParentCtrl.CurProtocol;
                return null;
            }
        }   

        //------------------------------------------------

        public override void EndInit()
        {
            base.EndInit();
        }

        public ScanProtocolPropertyItem GetPropertyGridItem(string itemValueName)
        {
            // Items are looked up by value name, and the cast expects each one to be a
            // ScanProtocolPropertyItem.
            return (ScanProtocolPropertyItem)Properties[itemValueName];
        }

        public void OnPropertyItemValueChanged(string itemValueName)
        {
            // Forwards the change to the parent control, so the grid must have been built with the
            // constructor that takes a parent.
            ParentCtrl.OnPropertyItemValueChanged(itemValueName);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            // A property item knows the row that shows it.
            ScanProtocolPropertyItem propertyItem = item as ScanProtocolPropertyItem;
            if (propertyItem != null)
            {
                // The as-cast leaves PropertyItemCtrl null for containers of another type;
                // ExtendedComboBox checks for this null before reading IsReadOnly.
                propertyItem.PropertyItemCtrl = element as ScanProtocolPropertyGridDataAccessorItem;
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // The protocol is captured when the container is created, so a row made before
            // SelectedObject is set gets the parent's CurProtocol, or null.
            return new ScanProtocolPropertyGridDataAccessorItem(SelectedProtocol);
        }

        //customerized contextMenu on propertygrid
        protected override void OnItemContextMenuOpening(ContextMenuItemRoutedEventArgs e)
        {
            foreach (var item in e.Item.Items)
            {
                // Only a MenuItem whose header text is exactly "Description" is relabelled; other
                // entries are left as they are.
                if (item is MenuItem && (item as MenuItem).Header.ToString() == "Description")
                {
                    (item as MenuItem).Header = "Definition";
                }
            }
        }

        protected override void OnResetPropertyValue(ExecutedRoutedEventArgs e)
        {
            base.OnResetPropertyValue(e);
        }
    }

    /// <summary>
    /// PropertyDescriptor Factory for UI
    /// </summary>
    public class ExtendedTypeDescriptorFactory : TypeDescriptorFactory
    {
        /// <summary>Resolves the properties for the specified value.</summary>
        /// <param name="value">The value to retrieve the properties for.</param>
        /// <param name="options">Governs options used when accessing data with factories.</param>
        /// <returns>An array of <see cref="T:IPropertyDataAccessor"/> objects for the specified value.</returns>
        protected override System.Collections.Generic.IList<IPropertyDataAccessor> GetProperties(object value, DataFactoryOptions options)
        {
            var bs = base.GetProperties(value, options);
            // A null result from the base factory is passed through unchanged.
            if (bs == null)
                return null;
            // OrderBy is stable, so properties without the attribute (rank 0) keep their base
            // order among themselves. For example, ranks 2, none, 1 come out as none, 1, 2. The
            // attribute must match ScanCfgDataAttribute exactly; a subclass of it does not count.
            List<IPropertyDataAccessor> filtered = new List<IPropertyDataAccessor>(bs.OrderBy(prop =>
            {
                var attr = value.GetType().GetProperty(prop.ValueName).GetCustomAttributes(false).FirstOrDefault(x => x.GetType().Equals(typeof(ScanCfgDataAttribute))) as ScanCfgDataAttribute;
                if (attr != null)
                    return attr.SortRank;
                return 0;
            }));

            if (value is ScanProtocolUIClass)
            {
                var count = filtered.Count();
                for (int ii = 0; ii < count; ii++)
                {

                    var valueNameAccessor = filtered[ii] as PropertyDescriptorDataAccessor;
                    var conv = filtered[ii].Converter as ExpandableObjectConverter;
                }
            }
            else
            {
                var count = filtered.Count();
                for (int ii = 0; ii < count; ii++)
                {
                    if (filtered[ii].Parent != null)
                    {
                        var parentItem = filtered[ii].Parent as ScanProtocolPropertyGridDataAccessorItem;
                    }
                }
            }

            // Both branches return the sorted copy, not the list from the base factory.
            return filtered;
        }
    }

    public class ExtendedComboBox : ComboBox
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedComboBox"/> class.
        /// </summary>
        public ExtendedComboBox()
        {
        }

        #endregion // Construction

        #region Overrides


        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return base.IsItemItsOwnContainerOverride(item);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Goes two TemplatedParent levels up to reach the row whose DataContext is the
            // property item. This needs the combo box to be generated inside a template that is
            // itself inside a templated element.
            if (((FrameworkElement)((FrameworkElement)this.TemplatedParent).TemplatedParent).DataContext != null)
            {
                var prop = (ScanProtocolPropertyItem)((FrameworkElement)((FrameworkElement)this.TemplatedParent).TemplatedParent).DataContext;
                if (prop.PropertyItemCtrl != null && prop.PropertyItemCtrl != null)
                {
                    // These checks can only make the control stricter. A read-only row makes the
                    // combo read-only and disabled, while an editable row leaves both settings as
                    // they were.
                    if (this.IsReadOnly == false)
                        this.IsReadOnly = prop.PropertyItemCtrl.IsReadOnly;
                    if (this.IsEnabled)
                        this.IsEnabled = !prop.PropertyItemCtrl.IsReadOnly;
                }
            }
            // The border is made transparent before the triggers below copy it, so both triggers
            // store the transparent border together with the current background.
            this.BorderBrush = Brushes.Transparent;

            //no 3DBorder!
            var myStyle = new Style(typeof(ComboBox));

            // The triggers for enabled and disabled set the same border and background, so
            // disabling the combo box does not switch it to a different look.
            var t = new Trigger { Property = ComboBox.IsEnabledProperty, Value = true };
            t.Setters.Add(new Setter(BorderBrushProperty, this.BorderBrush));
            t.Setters.Add(new Setter(BackgroundProperty, this.Background));
            myStyle.Triggers.Add(t);

            var t2 = new Trigger { Property = ComboBox.IsEnabledProperty, Value = false };
            t2.Setters.Add(new Setter(BorderBrushProperty, this.BorderBrush));
            t2.Setters.Add(new Setter(BackgroundProperty, this.Background));
            myStyle.Triggers.Add(t2);

            this.Style = myStyle;
        }


        #endregion // Overrides

        #region EventHandlers

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
        }

        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
        }

        #endregion // EventHandlers
    }

    /// <summary>
    /// Represents a property editor which allows selection of a value from a bound list in a combo box.
    /// </summary>
    public class ExtendedComboBoxPropertyEditor : PropertyEditor
    {

        #region Fields
        /// <summary>
        /// The template and factory are built once per editor, and every row that uses this editor
        /// is stamped from them.
        /// </summary>
        private DataTemplate _dataTemplate;
        private FrameworkElementFactory _comboBoxElementFactory;
        #endregion

        private Binding _selectedItemBind;
        /// <summary>
        /// Exposes the same Binding object that the factory applies to SelectedItem.
        /// </summary>
        public Binding SelectedItemBind { get { return _selectedItemBind; } }

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ExtendedComboBoxPropertyEditor"/> class.
        /// </summary>
        public ExtendedComboBoxPropertyEditor(string propertyName, string SelItemBindPath, Object SelItemBindSource, string txItemSourceBindPath, Object txItemSourceBindSource
            , SelChangedEventDelegate selChangedEventHandler)
        {
            this.PropertyName = propertyName;

            _dataTemplate = new DataTemplate();
            _comboBoxElementFactory = new FrameworkElementFactory(typeof(ExtendedComboBox));
            _comboBoxElementFactory.Name = propertyName;
            // The property name is set both as the factory name and as the element's Name
            // property.
            _comboBoxElementFactory.SetValue(FrameworkElement.NameProperty, propertyName);

            _selectedItemBind = new Binding(SelItemBindPath);
            _selectedItemBind.Source = SelItemBindSource;
            _selectedItemBind.Mode = BindingMode.TwoWay;
            // SelectedItem is bound two-way to SelItemBindPath on SelItemBindSource, so a choice
            // in the combo box writes back to that source.
            _comboBoxElementFactory.SetBinding(ComboBox.SelectedItemProperty, _selectedItemBind);

            Binding _txItemSourceBind = new Binding(txItemSourceBindPath);
            _txItemSourceBind.Source = txItemSourceBindSource;
            _txItemSourceBind.Mode = BindingMode.TwoWay;
            // The item list comes from a separate path and source, so the choices and the selected
            // value may live on different objects.
            _comboBoxElementFactory.SetBinding(ItemsControl.ItemsSourceProperty, _txItemSourceBind);

            // With a null handler, no SelectionChanged callback is attached.
            if (selChangedEventHandler != null)
                _comboBoxElementFactory.AddHandler(ComboBox.SelectionChangedEvent, new SelectionChangedEventHandler(selChangedEventHandler));

            _dataTemplate.VisualTree = _comboBoxElementFactory;
            // The template is handed over only after the factory is fully set up.
            ValueTemplate = _dataTemplate;

        }

        /// <summary>
        /// The signature matches SelectionChangedEventHandler, which wraps it when it is attached.
        /// </summary>
        public delegate void SelChangedEventDelegate(object sender, SelectionChangedEventArgs e);
        #endregion // Construction
    }

    public class FileNamingPrefixPropertyEditor : PropertyEditor
    {
        #region Fields
        private DataTemplate _dataTemplate;
        private FrameworkElementFactory _comboBoxElementFactory;
        #endregion

        private Binding _selectedItemBind;
        public Binding SelectedItemBind { get { return _selectedItemBind; } }

        public FileNamingPrefixPropertyEditor(string propertyName, ScanProtocolUIClass protocolSource, SelChangedEventDelegate selChangedEventHandler)
        {
            this.PropertyName = propertyName;

            _dataTemplate = new DataTemplate();
            _comboBoxElementFactory = new FrameworkElementFactory(typeof(ExtendedComboBox));
            _comboBoxElementFactory.Name = propertyName;
            _comboBoxElementFactory.SetValue(FrameworkElement.NameProperty, propertyName);
            // The choices are all NamingPrefixType values except Undefined. They are set with
            // SetValue rather than bound, so the list is fixed for every combo box made from this
            // template.
            ArrayList list = new ArrayList(Enum.GetValues(typeof(Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.NamingPrefixType)));
            //remove label type
            list.Remove(Agilent.MicroArrayScanner.UtilLib.Lexicon.Host.ScanConfig.NamingPrefixType.Undefined);
            _comboBoxElementFactory.SetValue(ItemsControl.ItemsSourceProperty, list);
            // Binds to PrefixType on one of the three prefix objects, chosen by the property name.
            // Any name other than the first two picks prefix 3, so "FileNamingPrefix2" uses
            // FileNamingPrefix2 and any other name uses FileNamingPrefix3.
            _selectedItemBind = new Binding("PrefixType");
            if(propertyName == "FileNamingPrefix1")
                _selectedItemBind.Source = protocolSource.FileNamingPrefix1;
            else if(propertyName == "FileNamingPrefix2")
                _selectedItemBind.Source = protocolSource.FileNamingPrefix2;
            else
                _selectedItemBind.Source = protocolSource.FileNamingPrefix3;
            _selectedItemBind.Mode = BindingMode.TwoWay;
            _comboBoxElementFactory.SetBinding(ComboBox.SelectedItemProperty, _selectedItemBind);

            if (selChangedEventHandler != null)
                _comboBoxElementFactory.AddHandler(ComboBox.SelectionChangedEvent, new SelectionChangedEventHandler(selChangedEventHandler));

            _dataTemplate.VisualTree = _comboBoxElementFactory;
            ValueTemplate = _dataTemplate;
        }

        public delegate void SelChangedEventDelegate(object sender, SelectionChangedEventArgs e);
    }
}
