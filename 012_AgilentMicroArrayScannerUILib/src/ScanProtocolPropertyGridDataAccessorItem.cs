/*
 * Provides a WPF property-grid row that creates nested rows of its own type, handing each child
 * the object it edits, and records children by value name so ResetChild can refresh them. Its grid
 * and parent row are found by walking up the visual tree, and the parent is cached once found.
 * Every created child gets this row's key handler: Return toggles expansion on scan-region and
 * file-naming-prefix rows and is always marked handled. When a "Customized" value under a
 * file-naming-prefix row is modified, the text is checked as a file name, restored from the
 * previous value if invalid, and reported to the parameter control.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using QuaneniaSoftware.Windows.Controls.PropertyGrid.Primitives;
using QuaneniaSoftware.Windows.Controls.PropertyGrid;
using QuaneniaSoftware.Windows.Media;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.UILib
{
    public class ScanProtocolPropertyGridDataAccessorItem : PropertyGridDataAccessorItem
    {
        /// <summary>
        /// Filled lazily by ParentItem; stays null until an ancestor row is found, so lookups
        /// repeat while the row is not yet in a tree.
        /// </summary>
        private ScanProtocolPropertyGridDataAccessorItem m_ParentItem;
        /// <summary>
        /// Keyed by ValueName and filled in PrepareContainerForItemOverride; a later child with the
        /// same name replaces the earlier entry.
        /// </summary>
        private Dictionary<string, ScanProtocolPropertyGridDataAccessorItem> m_ChildItems;

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties
        /// <summary>
        /// Object the child rows edit; when null, GetContainerForItemOverride falls back to the
        /// grid's SelectedProtocol.
        /// </summary>
        public  object ParentSource
        {
            get;
            set;
        }

        public ScanProtocolPropertyGrid CurPropertyGrid
        {
            get
            {
               // Searches the ancestors on every call and yields null outside a
               // ScanProtocolPropertyGrid; GetPropertyGridParentCtrl and the SelectedProtocol
               // fallback use the result directly, so the row must be inside a grid when they run.
               return VisualTreeHelperExtended.GetAncestor(this, typeof(ScanProtocolPropertyGrid)) as ScanProtocolPropertyGrid;
            }
        }

        public ScanProtocolPropertyGridDataAccessorItem ParentItem
        {
            get
            {
               if (m_ParentItem == null)
               {
                   // Once a parent is found it is kept, even if the row is later moved in the
                   // tree.
                   m_ParentItem = VisualTreeHelperExtended.GetAncestor(this, typeof(ScanProtocolPropertyGridDataAccessorItem)) as ScanProtocolPropertyGridDataAccessorItem;
               }
               return m_ParentItem;
            }
         }

        public Dictionary<string, ScanProtocolPropertyGridDataAccessorItem> ChildItems
        {
            get {return m_ChildItems;}
        }
        #endregion //Properties

        #region Constructors
        public ScanProtocolPropertyGridDataAccessorItem(object parentSource)
        {
            ParentSource = parentSource;
            m_ChildItems = new Dictionary<string, ScanProtocolPropertyGridDataAccessorItem>();
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Attached by the parent row to each child container, so sender is the child row that
        /// raised KeyDown, not necessarily this row.
        /// </summary>
        public virtual void OnDataAccessorItemKeyDown(object sender, KeyEventArgs e)
        {

            if (sender is ScanProtocolPropertyGridDataAccessorItem)
            {
                TextBox tb = GetTextBoxEditorCtrl(sender as Visual, "Customized");
                if (tb != null)
                {
                    tb.MaxLength = SlotClass.MaxSlideIdLength; 
                }
                if (e.Key == Key.Return)
                {
                    ScanProtocolPropertyGridDataAccessorItem item = sender as ScanProtocolPropertyGridDataAccessorItem;
                    // For example, Return on a collapsed ScanRegionClass row expands it, and a
                    // second Return collapses it.
                    if (item.ValueType == typeof(ScanRegionClass) || item.ValueType == typeof(FileNamingPrefixClass))
                    {
                        bool isExpanded = item.IsExpanded;
                        item.IsExpanded = !isExpanded;
                    }
                    else if (item.ValueName == "Customized")
                    {
                        ((ScanProtocolPropertyGridDataAccessorItem)sender).Focus();
                    }
                    // Marks every Return on a row as handled, so the bubbling event does not reach
                    // ancestor rows that carry the same handler and toggle them as well.
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Depth-first search that returns the visual itself if it is a TextBox, otherwise the
        /// first TextBox among its descendants in child order, or null.
        /// </summary>
        public static TextBox GetTextBoxEditorCtrl(Visual visual, string name)
        {
            if (visual != null)
            {
                TextBox tb = visual as TextBox;
                if (tb != null)
                {
                    return tb;
                }

                int count = VisualTreeHelper.GetChildrenCount(visual);
                for (int i = 0; i < count; ++i)
                {
                    TextBox frameworkElement = GetTextBoxEditorCtrl(VisualTreeHelper.GetChild(visual, i) as Visual, name);
                    if (frameworkElement != null)
                    {
                        return frameworkElement;
                    }
                }
            }
            return null;
        }
       #endregion //Event Handlers

        #region Overrides
        protected override void AddChild(object value)
        {
            base.AddChild(value);
        }
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            // Only rows of type Property look up their combo-box editor when their items change.
            if (this.DataAccessorType == DataAccessorType.Property)
            {
                GetComboBoxEditorCtrl();
            }
        }
        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);

            if (this.DataAccessorType == DataAccessorType.Property)
            {
                GetComboBoxEditorCtrl();
            }
        }
        protected override DependencyObject GetContainerForItemOverride()
        {
            object selectedData;
            // Property rows pass their own Value to children; other rows pass ParentSource, or the
            // grid's selected protocol when that is null.
            if (this.DataAccessorType != DataAccessorType.Property)
            {
                selectedData = ParentSource;
                if (selectedData == null)
                {
                    selectedData = CurPropertyGrid.SelectedProtocol;
                }
            }
            else
                selectedData = this.Value;
                ScanProtocolPropertyGridDataAccessorItem ret = new ScanProtocolPropertyGridDataAccessorItem(selectedData);
            // Subscribing here is how each nested row gets the key handling, since containers are
            // built only by this method.
            ret.KeyDown += this.OnDataAccessorItemKeyDown;
            return ret;
        }

        /// <summary>
        /// Child rows are kept by their value name in ChildItems.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ScanProtocolPropertyGridDataAccessorItem childItem = element as ScanProtocolPropertyGridDataAccessorItem;
            if (childItem != null && childItem.ValueName != null)
            {
                // The indexer adds or overwrites, so duplicate value names never throw.
                m_ChildItems[childItem.ValueName] = childItem;
            }
        }

        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
        }

        protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Runs only for the "Customized" row whose parent is a Property row holding a
            // FileNamingPrefixClass, and only when IsModified changes.
            if (e.PropertyName == "IsModified" && this.ParentItem != null &&
                this.ParentItem.DataAccessorType == DataAccessorType.Property &&
                this.ValueName == "Customized" &&  this.ParentItem.Value is FileNamingPrefixClass)
            {
                // On an invalid name, the message lists the printable invalid characters, then the
                // text is restored to Customized from the parent item's PreviousValue.
                if (!Utils.IsValidFileName((string)((PropertyValue)this.Value).Value))
                {
                    MessageBox.Show(String.Format(LocalizedUILibMsgResources.GetString("mbFileNamingInvalidChar_Msg"), new String(Utils.InvalidFileNamePrintableChars)), LocalizedUILibMsgResources.GetString("mbMsgBox_Title"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    ((PropertyValue)this.Value).Value = ((FileNamingPrefixClass)((ScanProtocolPropertyItem)this.ParentItem.DataContext).PreviousValue).Customized;
                }
                // Notifies the parameter control whether or not the text was restored, and after
                // any restore, so it sees the final value.
                GetPropertyGridParentCtrl().OnPropertyItemValueChanged((ScanProtocolPropertyItem)this.ParentItem.DataContext);
            }
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }
        /// <summary>
        /// Raises this class's own PropertyChanged event, separate from the base class's
        /// notification in the override above.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion //Overrides
        #region Prublic methods
        public ComboBox GetComboBoxEditorCtrl()
        {
            // Uses the grid's static search with this row's ValueName as the editor name.
            return ScanProtocolPropertyGrid.GetComboBoxEditorCtrl(this, ValueName);
        }
        public ScanProtocolParamCtrl GetPropertyGridParentCtrl()
        {
            return CurPropertyGrid.ParentCtrl ;
        }
        /// <summary>
        /// Makes the child rows read their values again after this row's value was reset.
        /// </summary>
        public void ResetChild()
        {
            // Refreshes each recorded child, so rows whose container was replaced under the same
            // name refresh only the latest one.
            foreach (ScanProtocolPropertyGridDataAccessorItem childItem in m_ChildItems.Values)
            {
                childItem.Refresh();
            }
        }
#endregion
    }
}
