/*
 * Defines four DataGrid column types for a table of slots, each tied to a SlotDataGridClass
 * through OnInit, which has to run before any cell is edited because the editing paths read
 * DataGrid or StateEditor. The protocol column subscribes the grid's selection-changed and
 * mouse-up handlers to each combo box it creates for editing, and removes them again when the edit
 * is committed. The state column builds one SlotStateEditor in OnInit, using a style looked up
 * from OperUICtrl resources, and hands that same editor to every row whose slot allows state
 * changes. In-queue slots get an editable editor preloaded with their queue order. The slide ID
 * and AgwWF columns keep the grid reference and otherwise rely on their base column behaviour.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// Text column for the slide ID; it only stores the owning grid, and creating, preparing and
    /// committing an edit all go through DataGridTextColumn.
    /// </summary>
    public class SlotInfoTableSlideIDColumn : DataGridTextColumn
    {
        #region Properties
        /// <summary>
        /// Null until OnInit runs; only OnInit or a subclass can assign it.
        /// </summary>
        public SlotDataGridClass DataGrid
        {
            get;
            protected set;
        }
        #endregion

        #region Constructor
        public SlotInfoTableSlideIDColumn()
        {
        }

        public void OnInit(SlotDataGridClass dataGrid)
        {
            DataGrid = dataGrid;
        }
        #endregion

        #region Overrides
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((e.Property != DataGridComboBoxColumn.ItemsSourceProperty)
                && (e.Property != DataGridComboBoxColumn.SelectedValuePathProperty)
                && (e.Property != DataGridComboBoxColumn.DisplayMemberPathProperty))
            {
            }

            base.OnPropertyChanged(e);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateEditingElement(cell, dataItem);
            return element;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            RoutedEventArgs e = editingEventArgs;            
            if (e != null)
            {
                object src = e.Source;
            }           
            return base.PrepareCellForEdit(editingElement, editingEventArgs);
        }

        protected override bool CommitCellEdit(FrameworkElement editingElement)
        {

            return base.CommitCellEdit(editingElement);            
        }
        #endregion
    }

    /// <summary>
    /// Combo box column for the scan protocol, whose editing combo boxes report selection and
    /// mouse-up events to the owning grid.
    /// </summary>
    public class SlotInfoTableProtocolColumn : DataGridComboBoxColumn
    {
        #region Properties
        public SlotDataGridClass DataGrid
        {
            get;
            protected set;
        }
        #endregion

        #region Constructor
        public SlotInfoTableProtocolColumn()
        {
        }

        public void OnInit(SlotDataGridClass dataGrid)
        {
            DataGrid = dataGrid;

            // The list starts empty, so the drop-down shows no protocols until the list is filled
            // or replaced.
            ItemsSource = new ArrayList();
        }
        #endregion

        #region Overrides
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((e.Property != DataGridComboBoxColumn.ItemsSourceProperty)
                && (e.Property != DataGridComboBoxColumn.SelectedValuePathProperty)
                && (e.Property != DataGridComboBoxColumn.DisplayMemberPathProperty))
            {
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Each call gets a new ComboBox from the base and subscribes it to the grid's handlers.
        /// DataGrid must already be set by OnInit, because building a delegate over a null instance
        /// throws.
        /// </summary>
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            FrameworkElement element = base.GenerateEditingElement(cell, dataItem);
            if (element is ComboBox)
            {
                ((ComboBox)element).SelectionChanged += new SelectionChangedEventHandler(DataGrid.OnScanProtocolSelectionChanged);
                ((ComboBox)element).PreviewMouseLeftButtonUp +=new MouseButtonEventHandler(DataGrid.OnScanProtocolListMouseLeftButtonUp);
            }
            return element;
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            RoutedEventArgs e = editingEventArgs;
            if (e != null)
            {
                object src = e.Source;
            }
            return base.PrepareCellForEdit(editingElement, editingEventArgs);
        }

        /// <summary>
        /// Removing the handler with a newly built delegate works because delegate equality
        /// compares both target and method, so it matches the earlier subscription on the same
        /// grid. Any exception thrown while unsubscribing is swallowed, so the commit still reaches
        /// the base class.
        /// </summary>
        protected override bool CommitCellEdit(FrameworkElement editingElement)
        {
            try
            {
                if (editingElement is ComboBox)
                {
                    ((ComboBox)editingElement).SelectionChanged -= new SelectionChangedEventHandler(DataGrid.OnScanProtocolSelectionChanged);
                    ((ComboBox)editingElement).PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(DataGrid.OnScanProtocolListMouseLeftButtonUp);
                }
            }
            catch
            {
            }           

            return base.CommitCellEdit(editingElement);
        }

        protected override void OnSelectedItemBindingChanged(BindingBase oldBinding, BindingBase newBinding)
        {
            base.OnSelectedItemBindingChanged(oldBinding, newBinding);
        }

        protected override void OnSelectedValueBindingChanged(BindingBase oldBinding, BindingBase newBinding)
        {
            base.OnSelectedValueBindingChanged(oldBinding, newBinding);
        }

        protected override void OnTextBindingChanged(BindingBase oldBinding, BindingBase newBinding)
        {
            base.OnTextBindingChanged(oldBinding, newBinding);
        }
        #endregion
    }

    /// <summary>
    /// Template column for the slot state; its editing element is the shared SlotStateEditor rather
    /// than one built from a template.
    /// </summary>
    public class SlotInfoTableStateColumn : DataGridTemplateColumn
    {
        #region Fields
        /// <summary>
        /// Registered under the name ItemsSource with type IEnumerable and this column as owner.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
           "ItemsSource", typeof(IEnumerable), typeof(SlotInfoTableStateColumn));
        #endregion

        #region Properties
        /// <summary>
        /// A single editor instance serves every row of this column; it is created in OnInit and
        /// returned for each editable cell.
        /// </summary>
        public SlotStateEditor StateEditor
        {
            get;
            protected set;
        }

        /// <summary>
        /// Set to an empty ArrayList in OnInit; PrepareCellForEdit hands it to the editor each time
        /// an edit starts.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get;
            set;
        }

        public SlotDataGridClass DataGrid
        {
            get;
            protected set;
        }
        #endregion

        #region Constructor
        public SlotInfoTableStateColumn()
        {
        }

        /// <summary>
        /// DataGrid is assigned first because the editor's style is looked up through
        /// DataGrid.OperUICtrl.Resources. The "as" cast yields null when that entry is not a Style.
        /// </summary>
        public void OnInit(SlotDataGridClass dataGrid)
        {
            DataGrid = dataGrid;
            ItemsSource = new ArrayList();

            StateEditor = new SlotStateEditor(DataGrid.OperUICtrl.Resources["SlotStateEditorStyle"] as Style);
            // The column and the editor start out holding the same list reference.
            StateEditor.ItemsSource = ItemsSource;
        }
        #endregion

        #region Overrides
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == ItemsSourceProperty)
            {
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Casts the row item to SlotClass and returns the shared editor only when CanStateModify
        /// is true; otherwise it returns null. Only SLOT_INQUEUE makes the editor editable, so the
        /// user can type a queue position. Other modifiable states can only be picked from the
        /// list. For example, an in-queue slot gets an editable box, and a slot with CanStateModify
        /// false gets null.
        /// </summary>
        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            SlotClass slot = (SlotClass)dataItem;

            if (slot.CanStateModify)
            {
                if (slot.CurState == SlotStateType.SLOT_INQUEUE)
                {
                    StateEditor.IsEditable = true;
                }
                else
                {
                    StateEditor.IsEditable = false;
                }

                return StateEditor;
            }

            return null;
        }

        /// <summary>
        /// Loads the row's StateInfo into the editor as the selected value. With no
        /// CellEditingTemplate, it resets the editor's ItemsSource and, for in-queue slots,
        /// replaces the selection with the queue order as text; for example, InQOrder 3 becomes
        /// "3", fully selected. The grid later passes the returned null to CancelCellEdit as the
        /// unedited value.
        /// </summary>
        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            object selectedValue = ((SlotClass)editingElement.DataContext).StateInfo;
            this.StateEditor.SelectedValue = selectedValue;

            if (base.CellEditingTemplate != null)
            {

            }
            else
            {
                SlotStateEditor textBox = editingElement as SlotStateEditor;
                if (textBox != null)
                {
                    // Setting the source to null before setting it again makes the ComboBox
                    // rebuild its items, even when the reference is unchanged.
                    textBox.ItemsSource = null;  // clear from the cache
                    textBox.ItemsSource = this.ItemsSource;

                    if (((SlotClass)editingElement.DataContext).CurState == SlotStateType.SLOT_INQUEUE)
                    {
                        textBox.PrepareForTextEditing(string.Format("{0}", ((SlotClass)editingElement.DataContext).InQOrder));
                    }
                }
            }

            return null;
        }
        #endregion
    }

    /// <summary>
    /// Combo box column for the AgwWF value; unlike the protocol column, it neither assigns
    /// ItemsSource nor subscribes any event handlers.
    /// </summary>
    public class SlotInfoTableAgwWFColumn : DataGridComboBoxColumn
    {
        #region Properties
        public SlotDataGridClass DataGrid
        {
            get;
            protected set;
        }
        #endregion

        #region Constructor
        public SlotInfoTableAgwWFColumn()
        {
        }

        public void OnInit(SlotDataGridClass dataGrid)
        {
            DataGrid = dataGrid;
        }
        #endregion

        #region Overrides
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((e.Property != DataGridComboBoxColumn.ItemsSourceProperty)
                && (e.Property != DataGridComboBoxColumn.SelectedValuePathProperty)
                && (e.Property != DataGridComboBoxColumn.DisplayMemberPathProperty))
            {
            }
            base.OnPropertyChanged(e);
        }
        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            RoutedEventArgs e = editingEventArgs;
            if (e != null)
            {
                object src = e.Source;
            }
            return base.PrepareCellForEdit(editingElement, editingEventArgs);
        }

        protected override void OnSelectedItemBindingChanged(BindingBase oldBinding, BindingBase newBinding)
        {
            base.OnSelectedItemBindingChanged(oldBinding, newBinding);
        }

        protected override void OnSelectedValueBindingChanged(BindingBase oldBinding, BindingBase newBinding)
        {
            base.OnSelectedValueBindingChanged(oldBinding, newBinding);
        }

        protected override void OnTextBindingChanged(BindingBase oldBinding, BindingBase newBinding)
        {
            base.OnTextBindingChanged(oldBinding, newBinding);
        }
        #endregion
    }
}
