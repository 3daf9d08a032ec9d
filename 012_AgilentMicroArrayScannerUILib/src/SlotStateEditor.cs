/*
 * ComboBox that serves as the slot state editor. It keeps a style for its inner editable text box
 * and applies it whenever its template is applied. PrepareForTextEditing clears the selection and
 * preloads text that is fully selected, so typing replaces it. ResetSelections rebuilds the item
 * views and reselects a value. The remaining overrides pass straight to ComboBox.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Agilent.MicroArrayScanner.UILib
{
    public class SlotStateEditor : ComboBox
    {
        #region Properties
        /// <summary>
        /// Fixed at construction and applied to the inner text box in OnApplyTemplate; it may be
        /// null.
        /// </summary>
        public Style TxEditStyle
        {
            get;
            protected set;
        }

        /// <summary>
        /// Looked up on each access by the standard ComboBox part name; null before the template is
        /// applied or if the template has no such part.
        /// </summary>
        public TextBox EditableTextBox
        {
            get
            {
                return this.GetTemplateChild("PART_EditableTextBox") as TextBox;
            }
        }
        #endregion

        #region Constructor
        public SlotStateEditor(Style editStyle)
        {
            this.TxEditStyle = editStyle;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Assigns the style only when it differs from the current one, and does nothing when no
        /// text box exists yet. TxEditStyle is not changed, so a later template application
        /// restores TxEditStyle.
        /// </summary>
        public void SetStyle(Style newStyle)
        {
            TextBox entryBox = EditableTextBox;
            if (entryBox != null)
            {
                if ((entryBox.Style == null) ||
                    (!entryBox.Style.Equals(newStyle)))
                {
                    entryBox.Style = newStyle;
                }
            }
        }

        /// <summary>
        /// The selection is cleared first so that Text holds the given string rather than a chosen
        /// item's text. SelectAll only happens once the template has produced the text box.
        /// </summary>
        public void PrepareForTextEditing(string initInfo)
        {
            this.SelectedItem = null;
            this.SelectedValue = null;
            this.Text = initInfo;

            // Get the combobox textbox by the (by default) name.    
            TextBox entryBox = this.GetTemplateChild("PART_EditableTextBox") as TextBox;
            if (entryBox != null)
            {
                entryBox.SelectAll();
            }
        }

        /// <summary>
        /// Runs on every template application, so a new template's text box also receives
        /// TxEditStyle.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
      
            TextBox entryBox = this.GetTemplateChild("PART_EditableTextBox") as TextBox;
            if (entryBox != null)
            {
                if ((entryBox.Style == null) ||
                    (!entryBox.Style.Equals(TxEditStyle)))
                {
                    entryBox.Style = TxEditStyle;
                }
            }
        }

        /// <summary>
        /// Items.Refresh regenerates the view from the source, which shows changes to lists such as
        /// ArrayList that raise no change notifications, before the value is reselected.
        /// </summary>
        public void ResetSelections(object selValue)
        {
            this.Items.Refresh();
            this.SelectedValue = selValue;
        }
        #endregion

        #region Protected Methods
        protected override void OnDropDownClosed(EventArgs e)
        {
            base.OnDropDownClosed(e);
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            base.OnDropDownOpened(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

          
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
        }
        #endregion
    }
}
