/*
 * Runs an editable grid of scanner slots, with one row per slot from SlotMgr.Slots and columns for
 * slide ID, slot state, scan protocol, output folder and workflow. OnInit must run before the grid
 * is used; it ties the grid to an OperationUICtrl whose protocol viewer and text boxes show the
 * settings of the selected slots. Each selection change rebuilds SelectedSlots and refreshes those
 * viewers, and edits made in the viewers, the protocol combo or the state editor are written back
 * to the selected slots. Choices in the state editor become a ScanQueueAction for SlotMgr, after
 * file names and disk space are checked for slots joining the queue. A one-second DispatcherTimer,
 * started on Loaded and stopped on Unloaded, passes an alternating flag to each realized row.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.ComponentModel;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UILib;
using System.Reflection;
using System.Windows.Threading;
using Agilent.MicroArrayScanner.SystemLib;

namespace Agilent.MicroArrayScanner.UILib
{
    public partial class SlotDataGridClass : DataGrid
    {
        /// <summary>
        /// Flips on every UpdateheaderBlinkBrush call; each realized row gets the value from before
        /// the flip, so rows see true and false on alternate ticks.
        /// </summary>
        private bool m_BlinkFlag = false;

        #region properties
        /// <summary>
        /// Host control set by OnInit. Until then it is null, and every property below that reaches
        /// through it also returns null.
        /// </summary>
        public OperationUICtrl OperUICtrl
        {
            get;
            protected set;
        }

        /// <summary>
        /// Selected rows whose slot is UI-configurable, rebuilt by UpdateSelectedSlots on each
        /// selection change. Batch edits (queue actions, protocol, description, user info, output
        /// folder) go to these slots rather than to SelectedItems, so a selected slot that is not
        /// configurable is never changed by them.
        /// </summary>
        public ArrayList SelectedSlots
        {
            get;
            protected set;
        }

        /// <summary>
        /// Forwarded from the host on each read, so it follows whatever the host holds; queue
        /// checks and OnInit's ItemsSource binding both read it.
        /// </summary>
        public SlotMgrClass SlotMgr
        {
            get
            {
                if (OperUICtrl != null)
                {
                    return OperUICtrl.SlotMgr;
                }
                else
                {
                    return null;
                }
            }
        }

        public ScanProtocolParamCtrl ScanProtocolViewer
        {
            get
            {
                if (OperUICtrl != null)
                {
                    return OperUICtrl.ScanProtocolPropertyCtrl;
                }
                else
                {
                    return null;
                }
            }
        }

        public TextBox ScanDescViewer
        {
            get
            {
                if (OperUICtrl != null)
                {
                    return OperUICtrl.txScanDescription;
                }
                else
                {
                    return null;
                }
            }
        }

        public TextBox UserInfoViewer
        {
            get
            {
                if (OperUICtrl != null)
                {
                    return OperUICtrl.txUserInfo;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The four column properties repeat a FindName lookup by markup name on each call instead
        /// of caching the column.
        /// </summary>
        public DataGridColumn ColumnSlideID
        {
            get
            {
                return (DataGridColumn)this.FindName("SlideIDColumn");
            }
        }

        public DataGridColumn ColumnSlotState
        {
            get
            {
                return (DataGridColumn)this.FindName("SlotStateColumn");
            }
        }

        public DataGridColumn ColumnScanProtocol
        {
            get
            {
                return (DataGridColumn)this.FindName("ScanProtocolColumn");
            }
        }

        public DataGridColumn ColumnOutputFolder
        {
            get
            {
                return (DataGridColumn)this.FindName("OutputFolderColumn");
            }
        }

        /// <summary>
        /// Its Interval doubles as a running flag: SetBlinkTimer treats a zero interval, which is
        /// the DispatcherTimer default, as stopped, and sets it back to zero when stopping.
        /// </summary>
        private DispatcherTimer m_BlinkTimer = new DispatcherTimer();

        private ScanProtocolClass m_CurProtocol = new ScanProtocolClass();

        /// <summary>
        /// The setter calls Copy on the held instance instead of replacing the reference, so the
        /// object returned by the getter keeps its identity across assignments and m_CurProtocol is
        /// never null.
        /// </summary>
        public ScanProtocolClass CurProtocol
        {
            get
            {
                return m_CurProtocol;
            }
            set
            {
                m_CurProtocol.Copy(value);
            }
        }

        #endregion

        #region constructors and initializers
        /// <summary>
        /// Only creates the selection list and hooks Loaded and LayoutUpdated; everything that
        /// needs the host control waits for OnInit.
        /// </summary>
        public SlotDataGridClass()
        {
            SelectedSlots = new ArrayList();

            Loaded += new RoutedEventHandler(OnDataGridLoaded);
            LayoutUpdated += new EventHandler(OnLayoutUpdated);
        }

        /// <summary>
        /// Must be called with a non-null host before use, since it reads ScanProtocolViewer and
        /// SlotMgr through it. It turns off adding, deleting, reordering and sorting, so row
        /// positions follow the order of SlotMgr.Slots; OnLoadingRow numbers rows by that position
        /// and OnScanProtocolPropertyChanged finds rows by SlotNum - 1.
        /// </summary>
        public void OnInit(OperationUICtrl operUICtrl)
        {
            OperUICtrl = operUICtrl;

            CanUserAddRows = false;
            CanUserDeleteRows = false;
            CanUserReorderColumns = false;
            CanUserResizeRows = false;
            CanUserSortColumns = false;
            CanUserResizeColumns = true;
            AutoGenerateColumns = false;
            this.SelectionMode = DataGridSelectionMode.Extended;
            this.SelectionUnit = DataGridSelectionUnit.FullRow;
            // Edits made in the shared protocol viewer come back through
            // OnScanProtocolPropertyChanged and are applied to every selected slot.
            ScanProtocolViewer.ScanProtocolPropertyChanged += new ScanProtocolParamCtrl.ScanProtocolPropertyChangeHandler(OnScanProtocolPropertyChanged);

            this.ItemsSource = SlotMgr.Slots;

            // The protocol column gets its own empty ArrayList, in which OnPreparingCellForEdit
            // adds or removes the <Customized> entry; the state column's editor is hooked to the
            // same selection handler that per-edit editors use.
            foreach (DataGridColumn column in Columns)
            {
                if (column.Equals(ColumnScanProtocol))
                {
                    ((SlotInfoTableProtocolColumn)column).OnInit(this);
                    ((SlotInfoTableProtocolColumn)column).ItemsSource = new ArrayList();
                }
                else if (column.Equals(ColumnSlotState))
                {
                    ((SlotInfoTableStateColumn)column).OnInit(this);
                    ((SlotInfoTableStateColumn)column).StateEditor.SelectionChanged += new SelectionChangedEventHandler(OnSlotStateSelectionChanged);
                }
            }

            // The tick handler is added here, but the timer only runs after Loaded calls
            // SetBlinkTimer(true).
            m_BlinkTimer.Tick += new EventHandler(OnBlinkTimerTick);

            // Loaded was already hooked in the constructor, so it now has two handlers; the
            // zero-interval check in SetBlinkTimer makes the second start call do nothing.
            this.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(OnDataGridLoaded));
            this.AddHandler(FrameworkElement.UnloadedEvent, new RoutedEventHandler(OnDataGridUnLoaded));
        }

        /// <summary>
        /// Runs after every layout pass. The output folder column is resized only when it has grown
        /// wider than the whole grid, and then gets a star width weighted by what the other three
        /// columns leave. Example: grid 800, other columns 100, 150 and 200, output column at 900
        /// gives a star value of 350. If the other columns already fill the grid, nothing changes.
        /// </summary>
        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            double outputFolderColWidth = this.ActualWidth;
            outputFolderColWidth -= ColumnSlideID.ActualWidth;
            outputFolderColWidth -= ColumnSlotState.ActualWidth;
            outputFolderColWidth -= ColumnScanProtocol.ActualWidth;

            if (outputFolderColWidth > 0)
            {
                if (ColumnOutputFolder.ActualWidth > this.ActualWidth)
                {
                    ColumnOutputFolder.Width = new DataGridLength(outputFolderColWidth, DataGridLengthUnitType.Star);
                }
            }
        }

        /// <summary>
        /// Labels each row with its 1-based position as two digits after a space and stripes the
        /// background: index 0 becomes " 01" on white, index 1 becomes " 02" on EnclosureGray.
        /// </summary>
        protected override void OnLoadingRow(DataGridRowEventArgs e)
        {
            int slotNum = e.Row.GetIndex() + 1;
            e.Row.Header = String.Format(" {0:D2}", slotNum);
            if ((slotNum % 2) == 0)
            {
                e.Row.Background = new SolidColorBrush(TallalorUIColors.EnclosureGray);
            }
            else
            {
                e.Row.Background = new SolidColorBrush(Colors.White);
            }

            // The row-level mouse-down records the Shift and Ctrl state into
            // IsSelectItemByShiftKey and IsSelectItemByCtrlKey; unselection cancels any edit still
            // open in the row.
            e.Row.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OnRowPreviewMouseLeftButtonDown);
            e.Row.Unselected += new RoutedEventHandler(OnRowUnselected);
            // The cell in the second column is painted blue through its enclosing DataGridCell,
            // found by walking logical parents; when the content is not generated yet or has no
            // such parent, the row keeps its default foreground.
            FrameworkElement fwElement = Columns[1].GetCellContent(e.Row);
            if (fwElement != null)
            {
                FrameworkElement pElement = (DataGridCell)GetParent(fwElement, typeof(DataGridCell));
                if (pElement != null)
                {
                    ((DataGridCell)pElement).Foreground = new SolidColorBrush(Colors.Blue);
                }
            }

            base.OnLoadingRow(e);
        }

        /// <summary>
        /// Cancels an edit still open in a row that leaves the selection, so the pending value is
        /// dropped instead of being committed once the row is no longer part of SelectedSlots.
        /// </summary>
        protected void OnRowUnselected(object sender, RoutedEventArgs e)
        {
            if (((DataGridRow)sender).IsEditing)
            {
                this.CancelEdit();
            }
        }

        #endregion

        #region editing

        /// <summary>
        /// Maps each of the four known columns to the matching Can...Modify flag of the row's slot;
        /// any other column is reported as not editable.
        /// </summary>
        public bool IsColumnCellEditable(DataGridColumn column, SlotClass item)
        {
            if (column == ColumnSlideID)
            {
                return item.CanSlideIDModify;
            }
            else if (column == ColumnSlotState)
            {
                return item.CanStateModify;
            }
            else if (column == ColumnScanProtocol)
            {
                return item.CanProtocolModify;
            }
            else if (column == ColumnOutputFolder)
            {
                return item.CanOutputPathModify;
            }

            return false;
        }

        /// <summary>
        /// Cancel is set before the base call, so handlers of the BeginningEdit event see the
        /// per-slot decision and the grid refuses the edit while it stays true.
        /// </summary>
        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            if (IsColumnCellEditable(e.Column, (SlotClass)e.Row.Item))
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
            }

            base.OnBeginningEdit(e);
        }

        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
        }

        /// <summary>
        /// While a text box in the state column is edited, only keystrokes that keep the whole
        /// entry a number from 1 to 24 pass. The text is built by removing the selected span and
        /// inserting the typed text at the caret. Example: "2" followed by "4" gives 24 and passes;
        /// "2" followed by "5" gives 25 and is blocked; a letter makes int.Parse throw and is
        /// blocked too.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (this.CurrentColumn is SlotInfoTableStateColumn)
            {
                if (e.OriginalSource is TextBox)
                {
                    try
                    {
                        string text = ((TextBox)e.OriginalSource).Text;
                        if (((TextBox)e.OriginalSource).SelectionLength > 0)
                            text = text.Remove(((TextBox)e.OriginalSource).CaretIndex, ((TextBox)e.OriginalSource).SelectionLength);
                        text = text.Insert(((TextBox)e.OriginalSource).CaretIndex, e.Text);
                        int qOrder = int.Parse(text);
                        if (qOrder < 1 || qOrder > 24)
                        {
                            e.Handled = true;
                        }
                    }
                    catch (Exception)
                    {
                        e.Handled = true;
                    }
                }
            }

            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Acts only while the drop-down is open, so selections made from code through
        /// ResetSelections or SelectedItem cause no queue change. Nothing happens either when the
        /// chosen text equals the current slot's state text.
        /// </summary>
        private void OnSlotStateSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (((SlotStateEditor)sender).IsDropDownOpen)
            {
                if (((SlotStateEditor)sender).SelectedItem != null)
                {
                    string str = ((SlotStateEditor)sender).SelectedItem.ToString();

                    if (((SlotClass)CurrentItem).StateInfo != str)
                    {
                        // scan queue control
                        ScanQueueAction action;
                        // The chosen text is matched by keyword in a fixed order: first, last,
                        // remove, up, down, add. The order matters because "Add to queue first"
                        // also contains "add" but must become InQueueFirst. Text with none of
                        // these words, such as the current-state entry, leaves everything
                        // unchanged.
                        string curStateInfo = str.ToLower();
                        if (curStateInfo.Contains("first"))
                        {
                            action = ScanQueueAction.InQueueFirst;
                        }
                        else if (curStateInfo.Contains("last"))
                        {
                            action = ScanQueueAction.InQueueLast;
                        }
                        else if (curStateInfo.Contains("remove"))
                        {
                            action = ScanQueueAction.DeQueue;
                        }
                        else if (curStateInfo.Contains("up"))
                        {
                            action = ScanQueueAction.InQueueUp;
                        }
                        else if (curStateInfo.Contains("down"))
                        {
                            action = ScanQueueAction.InQueueDown;
                        }
                        else if (curStateInfo.Contains("add"))
                        {
                            action = ScanQueueAction.EnQueue;
                        }
                        else
                        {
                            return;
                        }

                        // Removal needs no checks. For any other action, only selected slots that
                        // are ready to queue are validated, and when none are, both checks are
                        // skipped.
                        if (action != ScanQueueAction.DeQueue)
                        {
                            ArrayList targetSlotList = new ArrayList();
                            foreach (SlotClass slot in SelectedSlots)
                            {
                                if (slot.IsReadyToQueue)
                                {
                                    targetSlotList.Add(slot);
                                }
                            }
                            if (targetSlotList.Count > 0)
                            {
                                // A failed check shows the reason, commits the edit and returns
                                // before any slot is touched, so a rejected action leaves the
                                // queue as it was.
                                try
                                {
                                    ValidateScanFileNames(targetSlotList);
                                }
                                catch (Exception eErr)
                                {
                                    System.Windows.MessageBox.Show(
                                            string.Format(LocalizedUILibMsgResources.GetString("mbValidateScanFileNameErr_Msg"), eErr.Message),
                                            LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                                    this.CommitEdit();

                                    return;
                                }

                                try
                                {
                                    CheckDiskFreeSpaceForScan(targetSlotList);
                                }
                                catch (Exception eErr)
                                {
                                    System.Windows.MessageBox.Show(
                                            string.Format(LocalizedUILibMsgResources.GetString("mbCheckDiskSpaceErr_Msg"), eErr.Message),
                                            LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
                                            MessageBoxButton.OK, MessageBoxImage.Error);
                                    this.CommitEdit();

                                    return;
                                }
                            }
                        }

                        // The action goes to every selected slot, not only those that passed the
                        // ready check. The third argument is 0 here; only the typed-number path in
                        // OnCellEditEnding passes a real position.
                        foreach (SlotClass slot in SelectedSlots)
                        {
                            SlotMgr.UpdateScanQueue(slot, action, 0);
                        }

                        UpdateScanParamUI();
                    }

                    // Reached for any user pick, including one equal to the current state, so the
                    // cell always leaves edit mode after a drop-down choice.
                    this.CommitEdit();
                }
            }
        }

        protected override void OnSelectedCellsChanged(SelectedCellsChangedEventArgs e)
        {
            int selectedCellCount = this.SelectedCells.Count();
            for (int i = 0; i < selectedCellCount; i++)
            {
                DataGridCell cell = DataGridHelper.GetCell(this.SelectedCells[i]);
                int itemIndx = -1;
                if (cell != null)
                {
                    itemIndx = DataGridHelper.GetRowIndex(cell);
                    bool bSelected = ((SlotClass)this.Items[itemIndx]).IsUIConfigurable;
                }
            }

            base.OnSelectedCellsChanged(e);
        }
        #endregion

        /// <summary>
        /// Hooked to the browse button while an output-folder cell is edited. The dialog opens at
        /// the current row's path, and the chosen folder is applied to every selected slot only if
        /// Utils.IsFolderWriteAccessible succeeds; otherwise a message owned by the main window
        /// shows the folder and the reason, and no slot changes.
        /// </summary>
        private void OnBrowseOutputFolder(object sender, RoutedEventArgs e)
        {
            SlotClass slot = CurrentItem as SlotClass;
            if (slot == null)
            {
                return;
            }

            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.SelectedPath = slot.OutputPath;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string errMsg = string.Empty;
                if (!Utils.IsFolderWriteAccessible(dlg.SelectedPath, out errMsg))
                {
                    System.Windows.MessageBox.Show(
                        System.Windows.Application.Current.MainWindow,
                        String.Format(LocalizedUILibMsgResources.GetString("mbFolderWriteAccessErr_Msg"), dlg.SelectedPath, errMsg),
                        LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
                else
                {
                    foreach (SlotClass eachSlot in SelectedSlots)
                    {
                        eachSlot.OutputPath = dlg.SelectedPath;
                    }
                }
            }
        }

        public bool IsAddSelectedItemsOnly
        {
            get;
            protected set;
        }

        /// <summary>
        /// Set by OnRowPreviewMouseLeftButtonDown from the keyboard state at each row click, before
        /// the grid processes that click.
        /// </summary>
        public bool IsSelectItemByShiftKey
        {
            get;
            protected set;
        }

        public bool IsSelectItemByCtrlKey
        {
            get;
            protected set;
        }

        #region selection

        /// <summary>
        /// Rebuilds SelectedSlots from SelectedItems, dropping slots that are not UI-configurable;
        /// a selection made only of such slots gives an empty list, and UpdateScanParamUI then
        /// disables the viewers.
        /// </summary>
        protected void UpdateSelectedSlots()
        {
            SelectedSlots.Clear();
            foreach (SlotClass eachSlot in SelectedItems)
            {
                if (eachSlot.IsUIConfigurable)
                {
                    SelectedSlots.Add(eachSlot);
                }
            }
        }

        /// <summary>
        /// Public wrappers around the grid's protected batch-selection calls. Each checks
        /// IsUpdatingSelectedItems first, so a second begin, or an end with no update open, does
        /// nothing instead of reaching the base method.
        /// </summary>
        public void SetBeginUpdateSelectedItems()
        {
            if (!this.IsUpdatingSelectedItems)
            {
                BeginUpdateSelectedItems();
            }
        }

        public void SetEndUpdateSelectedItems()
        {
            if (this.IsUpdatingSelectedItems)
            {
                EndUpdateSelectedItems();
            }
        }       

        /// <summary>
        /// Shows the selected slots in the protocol viewer and in the description and user-info
        /// boxes. With nothing selected, the viewer gets a default protocol and all three are
        /// cleared and disabled.
        /// </summary>
        public void UpdateScanParamUI()
        {
            if (SelectedSlots.Count == 0)
            {
                if (ScanProtocolViewer != null)
                {
                    ScanProtocolClass defaultParam = new ScanProtocolClass();
                    ScanProtocolViewer.LoadScanProtocol(defaultParam, true);
                    ScanProtocolViewer.ParamView.IsEnabled = false;
                }
                if (ScanDescViewer != null)
                {
                    ScanDescViewer.Text = "";
                    ScanDescViewer.IsEnabled = false;
                }
                if (UserInfoViewer != null)
                {
                    UserInfoViewer.Text = "";
                    UserInfoViewer.IsEnabled = false;
                }
            }
            else
            {
                ArrayList scanParamList = new ArrayList();

                string description = "";
                string userInfo = "";
                bool anySlotParamLocked = false;
                // Stops at the first slot whose protocol is <NONE> or undefined, so scanParamList
                // ends shorter than SelectedSlots and later slots add nothing to description, user
                // info or the lock flag. Description and user info keep a value only while every
                // slot so far agrees; a mismatch clears them. Example: descriptions "a", "a", "b"
                // end as an empty string.
                for (int i = 0; i < SelectedSlots.Count; i++)
                {
                    SlotClass slot = SelectedSlots[i] as SlotClass;
                    if ((slot.ScanProtocolName == "<NONE>") || (slot.ScanProtocol.IsUndefined))
                    {
                        break;
                    }
                    scanParamList.Add(slot.ScanProtocol);

                    if (i == 0)
                    {
                        description = slot.Description;
                        userInfo = slot.UserInfo;
                    }
                    else
                    {
                        if (description != slot.Description)
                        {
                            description = "";
                        }

                        if (userInfo != slot.UserInfo)
                        {
                            userInfo = "";
                        }
                    }
                    if (!anySlotParamLocked)
                    {
                        if (slot.CanProtocolModify == false)
                        {
                            anySlotParamLocked = true;
                        }
                    }
                }

                // True only when the loop visited every slot, that is, when all have a defined
                // protocol; then the whole list goes to the viewer, otherwise a blank protocol is
                // shown. Example: three slots with the second set to <NONE> give 1 against 3, a
                // blank protocol and disabled viewers.
                bool bSelectionSameOrNone = (scanParamList.Count == SelectedSlots.Count);

                if (bSelectionSameOrNone)
                {
                    ScanProtocolViewer.LoadScanProtocol(scanParamList);
                }
                else
                {
                    ScanProtocolClass emptyProtocol = new ScanProtocolClass();
                    ScanProtocolViewer.LoadScanProtocol(emptyProtocol, true);
                }

                // Editing is enabled only when every slot has a defined protocol and none forbids
                // protocol changes; the description and user-info boxes follow the same rule.
                if (ScanProtocolViewer != null)
                {
                    ScanProtocolViewer.ParamView.IsEnabled = ((bSelectionSameOrNone == true)
                                                                && (anySlotParamLocked == false)) ? true : false;
                }

                if (ScanDescViewer != null)
                {
                    ScanDescViewer.Text = description;
                    ScanDescViewer.IsEnabled = ((bSelectionSameOrNone == true)
                                                && (anySlotParamLocked == false)) ? true : false;
                }
                if (UserInfoViewer != null)
                {
                    UserInfoViewer.Text = userInfo;
                    UserInfoViewer.IsEnabled = ((bSelectionSameOrNone == true)
                                                && (anySlotParamLocked == false)) ? true : false;
                }
            }
        }

        /// <summary>
        /// Makes one click on an editable cell focus it and select its row. With Ctrl held, the
        /// row's selection is toggled, a newly selected row enters edit mode, and the event is
        /// marked handled so the grid's default click handling does not run. Without Ctrl the row
        /// is selected if needed and the event goes on to the grid. Cells that are editing or
        /// read-only get default handling only.
        /// </summary>
        public void OnCellPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;

            bool bLeftCtrlKeyDown = Keyboard.IsKeyDown(Key.LeftCtrl);
            bool bRightCtrlKeyDown = Keyboard.IsKeyDown(Key.RightCtrl);

            if ((cell != null) && (!cell.IsEditing && !cell.IsReadOnly))
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }
                // In a cell selection unit the cell itself is selected and the row logic is
                // skipped; OnInit sets FullRow, so this applies only if the unit is changed later.
                if (this.SelectionUnit != DataGridSelectionUnit.FullRow)
                {
                    if (!cell.IsSelected)
                        cell.IsSelected = true;

                    return;
                }
                DataGridRow dgr = FindVisualParent<DataGridRow>(cell);
                if (dgr != null)
                {
                    if (bLeftCtrlKeyDown || bRightCtrlKeyDown)
                    {
                        dgr.IsSelected = !dgr.IsSelected;
                        if (dgr.IsSelected)
                        {
                            BeginEdit(e);
                        }
                        e.Handled = true;
                        return;
                    }
                    else
                    {
                        if (!dgr.IsSelected)
                            dgr.IsSelected = true;
                    }
                }
            }
        }

        private void OnRowPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bool bLeftShiftKeyDown = Keyboard.IsKeyDown(Key.LeftShift);
            bool bRightShiftKeyDown = Keyboard.IsKeyDown(Key.RightShift);
            bool bLeftCtrlKeyDown = Keyboard.IsKeyDown(Key.LeftCtrl);
            bool bRightCtrlKeyDown = Keyboard.IsKeyDown(Key.RightCtrl);

            IsSelectItemByShiftKey = (bLeftShiftKeyDown || bRightShiftKeyDown);
            IsSelectItemByCtrlKey = (bLeftCtrlKeyDown || bRightCtrlKeyDown);
        }

        /// <summary>
        /// Both preview overrides are empty and call no base, so no class-level handling is added
        /// here; selection is driven by the row and cell handlers.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// SelectedSlots and the viewers are updated before the base raises SelectionChanged, so
        /// outside handlers already see the new SelectedSlots.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            UpdateSelectedSlots();
            UpdateScanParamUI();

            base.OnSelectionChanged(e);
        }
        #endregion

        /// <summary>
        /// Fills each column's editor just before it appears. Several columns keep one ArrayList
        /// per column as the editor's items, so that list is rewritten for the row being edited
        /// each time.
        /// </summary>
        protected override void OnPreparingCellForEdit(DataGridPreparingCellForEditEventArgs e)
        {
            // Captured first because the slide-ID branch below rebuilds the selection from the
            // current cell.
            DataGridCellInfo curCell = this.CurrentCell;
            if (e.Column is SlotInfoTableProtocolColumn)
            {
                if (e.EditingElement is ComboBox)
                {
                    string curSelectedProtoName = ((SlotClass)e.Row.Item).ScanProtocolName;
                    ArrayList protocolNameList = ((SlotInfoTableProtocolColumn)e.Column).ItemsSource as ArrayList;
                    // The <Customized> entry is offered only for a row whose protocol already has
                    // that name and is removed from the column's list otherwise, so it cannot be
                    // picked for a slot that is not customized.
                    if (curSelectedProtoName == "<Customized>")
                    {
                        if (!protocolNameList.Contains(curSelectedProtoName))
                        {
                            protocolNameList.Add(curSelectedProtoName);
                        }
                    }
                    else
                    {
                        if (protocolNameList.Contains("<Customized>"))
                        {
                            protocolNameList.Remove("<Customized>");
                        }
                    }
                }
            }

            else if (e.Column is SlotInfoTableStateColumn)
            {
                // The editing element is either the state editor itself or a container whose first
                // visual child is the editor.
                SlotStateEditor stateEditor = null;
                if (e.EditingElement is SlotStateEditor)
                {
                    stateEditor = (SlotStateEditor)e.EditingElement as SlotStateEditor;
                }
                else
                {
                    stateEditor = (SlotStateEditor)VisualTreeHelper.GetChild(e.EditingElement, 0) as SlotStateEditor;
                }

                if (stateEditor != null)
                {
                    if (stateEditor != null)
                    {
                        // Subscribed for each edit and removed again in OnCellEditEnding, so
                        // drop-down choices reach OnSlotStateSelectionChanged only while this cell
                        // is editing.
                        stateEditor.SelectionChanged += new SelectionChangedEventHandler(OnSlotStateSelectionChanged);

                        SlotClass slot = e.Row.Item as SlotClass;
                        ArrayList stateInfoList = ((SlotInfoTableStateColumn)e.Column).ItemsSource as ArrayList;
                        // The option list is cleared and rebuilt only when the slot's state may
                        // change.
                        if (slot.CanStateModify)
                        {
                            stateInfoList.Clear();
                            SlotStateType curState = slot.CurState;
                            switch (curState)
                            {
                                // For a single selected slot, the menu holds its current state
                                // text plus the moves that make sense for its position. Example
                                // with four queued slots: position 1 gets last and down; 2 gets
                                // first, last and down; 3 gets first, last and up; 4 gets first
                                // and up. Move up is left out at position 2 and Move down at
                                // position 3 because the first and last moves already do the same.
                                case SlotStateType.SLOT_INQUEUE:
                                    if ((base.SelectionMode != DataGridSelectionMode.Extended) || (SelectedSlots.Count == 1))
                                    {
                                        stateInfoList.Add(slot.GetCurStateInfo());
                                        if (SlotMgr.ScanQueue.Count > 1)
                                        {
                                            if (slot.InQOrder > 1)
                                            {
                                                stateInfoList.Add("Move to first");
                                            }
                                            if (slot.InQOrder < SlotMgr.ScanQueue.Count)
                                            {
                                                stateInfoList.Add("Move to last");
                                            }
                                            if (slot.InQOrder > 2)
                                            {
                                                stateInfoList.Add("Move up");
                                            }
                                            if ((slot.InQOrder + 1) < SlotMgr.ScanQueue.Count)
                                            {
                                                stateInfoList.Add("Move down");
                                            }
                                        }
                                    }

                                    // Removal is always offered, also for several selected slots.
                                    // With other slots in the queue the editor starts with no
                                    // selection; with a queue of one it is made non-editable and
                                    // preselects the current state text.
                                    stateInfoList.Add("Remove from queue");
                                    if (SlotMgr.ScanQueue.Count > 1)
                                    {
                                        stateEditor.ResetSelections("");
                                    }
                                    else
                                    {
                                        stateEditor.IsEditable = false;
                                        stateEditor.ResetSelections(slot.GetCurStateInfo());
                                        stateEditor.SelectedItem = slot.GetCurStateInfo();
                                    }
                                    Style stateStyle = OperUICtrl.Resources["SlotStateEditorStyle"] as Style;
                                    stateEditor.SetStyle(stateStyle);
                                    break;
                                case SlotStateType.SLOT_READY:
                                case SlotStateType.SLOT_NO_PROTOCOL:
                                case SlotStateType.SLOT_COMPLETE:
                                    // With several slots selected only a plain "Add to queue" is
                                    // offered. One slot gets its current state plus "Add to
                                    // queue", or the first and last variants when the queue
                                    // already holds slots. Slots in any other state get an empty
                                    // list.
                                    if ((base.SelectionMode == DataGridSelectionMode.Extended) && (SelectedSlots.Count > 1))
                                    {
                                        stateInfoList.Add("Add to queue");
                                    }
                                    else
                                    {
                                        stateInfoList.Add(slot.GetCurStateInfo());
                                        if (SlotMgr.ScanQueue.Count == 0)
                                        {
                                            stateInfoList.Add("Add to queue");
                                        }
                                        else
                                        {
                                            stateInfoList.Add("Add to queue first");
                                            stateInfoList.Add("Add to queue last");
                                        }
                                    }
                                    stateEditor.ResetSelections(slot.GetCurStateInfo());
                                    break;
                            }
                        }

                    }
                }
            }
            else if (e.Column is SlotInfoTableSlideIDColumn)
            {
                if (e.EditingElement is TextBox)
                {
                    ((TextBox)e.EditingElement).MaxLength = SlotClass.MaxSlideIdLength;
                }

                // A slide ID belongs to one slot, so in extended mode the selection is narrowed to
                // the row of the captured current cell and SelectedSlots is rebuilt before the
                // edit goes on.
                if (base.SelectionMode == DataGridSelectionMode.Extended)
                {
                    base.SelectedItems.Clear();
                    base.SelectedItems.Add(base.Items[DataGridHelper.GetRowIndex(DataGridHelper.GetCell(curCell))]);
                    UpdateSelectedSlots();
                }
            }
            else if (e.Column is SlotInfoTableAgwWFColumn)
            {
                if (e.EditingElement is ComboBox)
                {
                    // The workflow choices are rebuilt from the row's barcode info, or left empty
                    // when the slot has none.
                    ArrayList workflowList = ((SlotInfoTableAgwWFColumn)e.Column).ItemsSource as ArrayList;
                    workflowList.Clear();
                    BarcodeInfo agwBarcodeInfo = ((SlotClass)e.Row.Item).AgwBarcodeInfo;
                    if (agwBarcodeInfo != null)
                    {
                        workflowList.AddRange(agwBarcodeInfo.PossibleWorkflows);
                    }
                }
            }
            else if (e.Column == ColumnOutputFolder)
            {
                // The first visual child of the output folder editor is taken as the browse
                // button; its click is hooked here and unhooked in OnCellEditEnding.
                System.Windows.Controls.Button browserButton = VisualTreeHelper.GetChild(e.EditingElement, 0) as System.Windows.Controls.Button;
                if (browserButton != null)
                {
                    browserButton.Click += new System.Windows.RoutedEventHandler(OnBrowseOutputFolder);
                }
            }

            base.OnPreparingCellForEdit(e);
        }

        /// <summary>
        /// Covers what the drop-down handler does not: typed queue positions, state text committed
        /// with the drop-down closed, slide ID validation, and removal of per-edit handlers. Each
        /// early exit calls the base once itself, so CellEditEnding is still raised.
        /// </summary>
        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            if (e.Column is SlotInfoTableProtocolColumn)
            {
            }
            else if (e.Column is SlotInfoTableStateColumn)
            {
                SlotStateEditor stateEditor = null;
                if (e.EditingElement is SlotStateEditor)
                {
                    stateEditor = (SlotStateEditor)e.EditingElement as SlotStateEditor;
                }
                else
                {
                    stateEditor = (SlotStateEditor)VisualTreeHelper.GetChild(e.EditingElement, 0) as SlotStateEditor;
                }

                if (stateEditor != null)
                {
                    if (stateEditor != null)
                    {
                        try
                        {
                            stateEditor.SelectionChanged -= new SelectionChangedEventHandler(OnSlotStateSelectionChanged);
                        }
                        catch
                        {
                        }
                    }
                }
                if (stateEditor != null)
                {
                    // With the drop-down open, the choice belongs to OnSlotStateSelectionChanged,
                    // so this path only handles text committed while it is closed.
                    if (!stateEditor.IsDropDownOpen)
                    {
                        ScanQueueAction action = ScanQueueAction.InQueueOrder;
                        // A number typed into the editable editor of a queued slot moves it to
                        // that position. Example: a slot at position 3 with text "1" calls
                        // UpdateScanQueue with InQueueOrder and 1. The same number as now, or text
                        // that is not a number, falls through to the keyword check below.
                        if ((stateEditor.IsEditable == true) && (((SlotClass)e.Row.Item).CurState == SlotStateType.SLOT_INQUEUE))
                        {
                            try
                            {
                                int qOrder = int.Parse(stateEditor.Text);
                                if (qOrder != ((SlotClass)e.Row.Item).InQOrder)
                                {
                                    SlotMgr.UpdateScanQueue((SlotClass)e.Row.Item, action, qOrder);
                                    base.OnCellEditEnding(e);

                                    return;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // Text that differs from the slot's state text is turned into an action
                        // with the same keyword order as the drop-down handler; text with no
                        // keyword ends the edit with no queue change.
                        if (stateEditor.Text != ((SlotClass)e.Row.Item).StateInfo)
                        {
                            string curStateInfo = stateEditor.Text.ToLower();
                            if (curStateInfo.Contains("first"))
                            {
                                action = ScanQueueAction.InQueueFirst;
                            }
                            else if (curStateInfo.Contains("last"))
                            {
                                action = ScanQueueAction.InQueueLast;
                            }
                            else if (curStateInfo.Contains("remove"))
                            {
                                action = ScanQueueAction.DeQueue;
                            }
                            else if (curStateInfo.Contains("up"))
                            {
                                action = ScanQueueAction.InQueueUp;
                            }
                            else if (curStateInfo.Contains("down"))
                            {
                                action = ScanQueueAction.InQueueDown;
                            }
                            else if (curStateInfo.Contains("add"))
                            {
                                action = ScanQueueAction.EnQueue;
                            }
                            else
                            {
                                base.OnCellEditEnding(e);
                                return;
                            }

                            // As in the drop-down path, every action except removal checks file
                            // names and disk space for the slots that are ready to queue.
                            if (action != ScanQueueAction.DeQueue)
                            {
                                ArrayList targetSlotList = new ArrayList();
                                foreach (SlotClass slot in SelectedSlots)
                                {
                                    if (slot.IsReadyToQueue)
                                    {
                                        targetSlotList.Add(slot);
                                    }
                                }
                                if (targetSlotList.Count > 0)
                                {
                                    try
                                    {
                                        ValidateScanFileNames(targetSlotList);
                                    }
                                    catch (Exception eErr)
                                    {
                                        System.Windows.MessageBox.Show(
                                                string.Format(LocalizedUILibMsgResources.GetString("mbValidateScanFileNameErr_Msg"), eErr.Message),
                                                LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
                                                MessageBoxButton.OK, MessageBoxImage.Error);
                                        base.OnCellEditEnding(e);

                                        return;
                                    }

                                    try
                                    {
                                        CheckDiskFreeSpaceForScan(targetSlotList);
                                    }
                                    catch (Exception eErr)
                                    {
                                        System.Windows.MessageBox.Show(
                                                string.Format(LocalizedUILibMsgResources.GetString("mbCheckDiskSpaceErr_Msg"), eErr.Message),
                                                LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
                                                MessageBoxButton.OK, MessageBoxImage.Error);
                                        base.OnCellEditEnding(e);

                                        return;
                                    }
                                }
                            }

                            // Applies to every selected slot, not only the one whose cell was
                            // edited, with 0 as the third argument.
                            foreach (SlotClass slot in SelectedSlots)
                            {
                                SlotMgr.UpdateScanQueue(slot, action, 0);
                            }
                        }
                    }
                }
            }
            else if (e.Column is SlotInfoTableSlideIDColumn)
            {
                // An ID that is not a valid file name is put back to the stored value and the edit
                // is cancelled, which keeps the cell in edit mode; the message lists the printable
                // characters that are not allowed.
                if ((e.EditingElement is TextBox)
                    && (!Utils.IsValidFileName(((TextBox)e.EditingElement).Text)))
                {
                    // revert back to origianl content
                    ((TextBox)e.EditingElement).Text = ((SlotClass)e.Row.Item).SlideID;
                    System.Windows.MessageBox.Show(
                        string.Format(LocalizedUILibMsgResources.GetString("mbFileNamingInvalidChar_Msg"), new string(Utils.InvalidFileNamePrintableChars)),
                        LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
                        MessageBoxButton.OK, MessageBoxImage.Error);
                    e.Cancel = true;
                }
            }
            else if (e.Column == ColumnOutputFolder)
            {
                // Removes the browse handler added in OnPreparingCellForEdit, so repeated edits of
                // the cell don't stack handlers; lookup errors are ignored.
                try
                {
                    System.Windows.Controls.Button browserButton = VisualTreeHelper.GetChild(e.EditingElement, 0) as System.Windows.Controls.Button;
                    if (browserButton != null)
                    {
                        browserButton.Click -= new System.Windows.RoutedEventHandler(OnBrowseOutputFolder);
                    }
                }
                catch
                {
                }
            }
            base.OnCellEditEnding(e);
        }

        protected override void OnToolTipOpening(ToolTipEventArgs e)
        {
            base.OnToolTipOpening(e);   
        }

        /// <summary>
        /// Handles a protocol picked from a row's combo box while its drop-down is open. Picking
        /// the current slot's own name does nothing for a single slot; with several slots it copies
        /// the current slot's protocol to the others. A different name is applied to the selected
        /// slots.
        /// </summary>
        public void OnScanProtocolSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).IsDropDownOpen)
            {
                if (((ComboBox)sender).SelectedItem != null)
                {
                    string newVal = ((ComboBox)sender).SelectedItem.ToString();
                    if (((SlotClass)CurrentItem).ScanProtocolName == newVal)
                    {
                        // The same name with one slot in scope ends here; with several slots it
                        // goes on to the copy path below.
                        if ((SelectionMode != DataGridSelectionMode.Extended) || (SelectedSlots.Count == 1))
                        {
                            return;
                        }
                    }
                    ScanProtocolClass newProtocol = null;
                    bool bUpdatedCurUIOnly = false;
                    if (((SlotClass)CurrentItem).ScanProtocolName != newVal)
                    {
                        // A name that ScanProtocolMgr does not have is ignored and no slot
                        // changes.
                        if (OperUICtrl.ScannerMgr.ScanProtocolMgr.HasProtocol(newVal) == false)
                        {
                            return;
                        }
                        newProtocol = OperUICtrl.ScannerMgr.ScanProtocolMgr.GetProtocol(newVal);
                    }
                    else
                    {
                        newProtocol = ((SlotClass)CurrentItem).ScanProtocol.Clone() as ScanProtocolClass;
                        bUpdatedCurUIOnly = true;
                    }

                    // Every target slot gets its own object from Clone rather than a reference to
                    // newProtocol. When the current slot's protocol is copied, that slot itself is
                    // skipped.
                    if (SelectionMode == DataGridSelectionMode.Extended)
                    {
                        foreach (SlotClass slot in SelectedSlots)
                        {
                            if (!bUpdatedCurUIOnly || (slot != (SlotClass)CurrentItem))
                            {
                                slot.ScanProtocol = newProtocol.Clone() as ScanProtocolClass;
                            }
                        }
                    }
                    else
                    {
                        ((SlotClass)CurrentItem).ScanProtocol = newProtocol.Clone() as ScanProtocolClass;
                    }

                    // The viewer then shows the chosen protocol, and its fields, the description
                    // box and the user-info box are enabled.
                    ScanProtocolViewer.LoadScanProtocol(newProtocol, true);
                    if ((ScanProtocolViewer != null) && !ScanProtocolViewer.ParamView.IsEnabled)
                    {
                        ScanProtocolViewer.ParamView.IsEnabled = true;
                    }

                    if ((ScanDescViewer != null) && !ScanDescViewer.IsEnabled)
                    {
                        ScanDescViewer.IsEnabled = true;
                    }
                    if ((UserInfoViewer != null) && !UserInfoViewer.IsEnabled)
                    {
                        UserInfoViewer.IsEnabled = true;
                    }

                    this.CommitEdit();
                }
            }
        }

        /// <summary>
        /// When the selected slots use different protocols, the open combo's selection is cleared.
        /// A ComboBox raises SelectionChanged only on a real change, so this lets a pick of the
        /// current slot's own protocol name still reach OnScanProtocolSelectionChanged and be
        /// copied to the other slots.
        /// </summary>
        public void OnScanProtocolListMouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            if (((ComboBox)sender).IsDropDownOpen)
            {
                if (SelectedSlots.Count > 1)
                {
                    bool bHasDiffrentProtocol = false;
                    string curSelectedProtocolName = ((SlotClass)CurrentItem).ScanProtocolName;
                    foreach (object selectedItem in SelectedSlots)
                    {
                        if (((SlotClass)selectedItem).ScanProtocolName != curSelectedProtocolName)
                        {
                            bHasDiffrentProtocol = true;
                            break;
                        }
                    }
                    if (bHasDiffrentProtocol)
                    {
                        ((ComboBox)sender).SelectedIndex = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Applies one property edit from the protocol viewer to each selected slot, looking the
        /// property up by name through TypeDescriptor. Observable values are cloned for each slot
        /// instead of shared. A slot whose value actually changes is renamed &lt;Customized&gt;
        /// and, if its row is realized, its protocol combo is switched to that entry.
        /// </summary>
        public void OnScanProtocolPropertyChanged(object sender, ScanProtocolPropertyChangeEventArgs e)
        {
            if (SelectedSlots.Count <= 0)
            {
                return;
            }
            
            foreach (SlotClass slot in SelectedSlots)
            {
                // A property name that the slot's protocol does not expose is skipped for that
                // slot.
                PropertyDescriptor descriptor = TypeDescriptor.GetProperties(slot.ScanProtocol)[e.PropertyName];
                object curVal = (descriptor != null) ? descriptor.GetValue(slot.ScanProtocol) : null;
                if (descriptor != null)
                {
                    // A value equal to the slot's current one is left alone, so only a real change
                    // marks the slot customized.
                    if (!e.NewValue.Equals(curVal))
                    {
                        if (curVal is Observable)
                        {
                            Observable newVal = ((Observable)e.NewValue).Clone() as Observable;
                            descriptor.SetValue(slot.ScanProtocol, newVal);
                        }
                        else
                        {
                            descriptor.SetValue(slot.ScanProtocol, e.NewValue);
                        }

                        if (slot.ScanProtocol.Name != "<Customized>")
                        {
                            slot.ScanProtocol.Name = "<Customized>";
                            // Rows are found by SlotNum - 1, treating slot numbers as 1-based row
                            // positions, and Columns[2] is taken as the protocol column; for a
                            // virtualized row no container comes back and only the data is
                            // updated.
                            DataGridRow row = base.ItemContainerGenerator.ContainerFromIndex(slot.SlotNum - 1) as DataGridRow;

                            ComboBox protocolCombo = (row != null) ? base.Columns[2].GetCellContent(row) as ComboBox : null;
                            if (protocolCombo != null)
                            {
                                if (protocolCombo.ItemsSource is ArrayList)
                                {
                                    if (!((ArrayList)protocolCombo.ItemsSource).Contains("<Customized>"))
                                    {
                                        ((ArrayList)protocolCombo.ItemsSource).Add("<Customized>");
                                    }
                                }
                                protocolCombo.SelectedItem = "<Customized>";
                            }
                        }
                    }
                }
                // Called for every selected slot, whether or not its value changed.
                slot.OnScanProtocolCustomized();
            }
        }

        /// <summary>
        /// Copies typed description text to all selected slots. The focus check keeps
        /// UpdateScanParamUI's own Text assignments, made while the box has no focus, from being
        /// written back into the slots.
        /// </summary>
        public void OnScanDescInfoChanged(object sender, TextChangedEventArgs e)
        {
            if ((sender == ScanDescViewer) && ((TextBox)sender).IsFocused)
            {
                string newVal = ((TextBox)sender).Text;
                if (SelectedSlots.Count > 0)
                {
                    foreach (object selectedItem in SelectedSlots)
                    {
                        ((SlotClass)selectedItem).Description = newVal;
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as the description box, for the user-info text.
        /// </summary>
        public void OnScanUserInfoChanged(object sender, TextChangedEventArgs e)
        {
            if ((sender == UserInfoViewer) && ((TextBox)sender).IsFocused)
            {
                string newVal = ((TextBox)sender).Text;
                if (SelectedSlots.Count > 0)
                {
                    foreach (object selectedItem in SelectedSlots)
                    {
                        ((SlotClass)selectedItem).UserInfo = newVal;
                    }
                }
            }
        }

        /// <summary>
        /// Starting sets a 1000 ms interval and starts the timer only while the interval is still
        /// zero, so repeated start calls are ignored; stopping sets the interval back to zero so a
        /// later start works again.
        /// </summary>
        protected void SetBlinkTimer(bool bStart)
        {
            if (bStart)
            {
                if (m_BlinkTimer.Interval.TotalSeconds <= 0)
                {
                    m_BlinkTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                    m_BlinkTimer.Start();
                }
            }
            else
            {
                m_BlinkTimer.Interval = new TimeSpan(0, 0, 0, 0, 0);
                m_BlinkTimer.Stop();
            }
        }

        /// <summary>
        /// Each tick updates the rows and asks CommandManager to re-evaluate whether commands can
        /// run, so command states refresh at least once a second.
        /// </summary>
        public void OnBlinkTimerTick(object sender, EventArgs e)
        {
            UpdateheaderBlinkBrush(true);
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Only rows whose container exists and is a SlotDataGridRowClass, the type
        /// GetContainerForItemOverride creates, are updated; rows not realized are skipped.
        /// </summary>
        public void UpdateheaderBlinkBrush(bool byTimerTick)
        {
            for (int i = 0; i < this.Items.Count; i++)
            {
                SlotDataGridRowClass row = this.ItemContainerGenerator.ContainerFromIndex(i) as SlotDataGridRowClass;
                if (row != null)
                {
                    row.OnBlinkTimerTick(m_BlinkFlag);
                }
            }
            m_BlinkFlag = !m_BlinkFlag;

        }

        /// <summary>
        /// Throws when a storage location lacks room for everything that will be written: slots
        /// already queued, the slots being added and the slot now scanning. Each slot's
        /// ImageFileSize is added to its output folder, and the temp data folder is charged three
        /// times the largest single image. Folders are then merged by GetQuotaLimitedBaseFolder so
        /// those that share one free-space figure are checked together.
        /// </summary>
        public void CheckDiskFreeSpaceForScan(ArrayList addToQueueSlots)
        {
            try
            {
                long maxSlotSize = 0;
                Dictionary<string, long> tgtFolderList = new Dictionary<string, long>();
                // The temp data folder is always a key, starting at zero, so it is checked even
                // when no slot writes there.
                tgtFolderList.Add(Globals.TempDataDir, 0);

                ArrayList slots = new ArrayList();
                slots.AddRange((ICollection)SlotMgr.ScanQueue);
                if (addToQueueSlots != null)
                {
                    slots.AddRange(addToQueueSlots as ArrayList);
                }

                if (SlotMgr.ScanningSlot != null)
                {
                    slots.Add(SlotMgr.ScanningSlot);
                }

                foreach (SlotClass slot in slots)
                {
                    // Keys are the exact OutputPath strings; folders that resolve to the same base
                    // folder are merged later by full path.
                    if (tgtFolderList.ContainsKey(slot.OutputPath))
                    {
                        tgtFolderList[slot.OutputPath] += slot.ScanProtocol.ImageFileSize;
                    }
                    else
                    {
                        string errMsg = String.Empty;
                        Utils.IsFolderWriteAccessible(slot.OutputPath, out errMsg);
                        tgtFolderList.Add(slot.OutputPath, slot.ScanProtocol.ImageFileSize);
                    }
                    if (maxSlotSize < slot.ScanProtocol.ImageFileSize)
                    {
                        maxSlotSize = slot.ScanProtocol.ImageFileSize;
                    }
                }
                // Example: two 100 MB slots to one folder and one 300 MB slot to another give 200
                // and 300 MB, and the temp folder gets 900 MB. If the temp folder and the first
                // folder resolve to the same base folder, 1100 MB is checked against its free
                // space.
                tgtFolderList[Globals.TempDataDir] += maxSlotSize * 3;
                var tgtFolderListQuotaBased = new Dictionary<string/*limitFolderPath*/, long/*spaceNeeded*/>();
                foreach (string folderPath in tgtFolderList.Keys)
                {
                    string quotaLimitedFolderFullPath = GetQuotaLimitedBaseFolder(new DirectoryInfo(folderPath));

                    if (tgtFolderListQuotaBased.ContainsKey(quotaLimitedFolderFullPath))
                    {
                        tgtFolderListQuotaBased[quotaLimitedFolderFullPath] += tgtFolderList[folderPath];
                    }
                    else
                    {
                        tgtFolderListQuotaBased.Add(quotaLimitedFolderFullPath, tgtFolderList[folderPath]);
                    }
                }

                long qtLimitedFreeBytesAvailable = 0;
                long qtLimitedTotalNumberOfBytes = 0;
                long qtLimitedTotalNumberOfFreeBytes = 0;
                // check if disk has enough space
                foreach (string diskFolder in tgtFolderListQuotaBased.Keys)
                {
                    Utils.GetDiskFreeSpace(diskFolder, ref qtLimitedFreeBytesAvailable, ref qtLimitedTotalNumberOfBytes, ref qtLimitedTotalNumberOfFreeBytes);

                    // A need equal to the free space already fails; the message names the folder,
                    // the space available and the space needed.
                    if (tgtFolderListQuotaBased[diskFolder] >= qtLimitedFreeBytesAvailable)
                    {
                        throw new Exception(string.Format(LocalizedUILibMsgResources.GetString("mbDiskSpaceNotEnough_Msg"),
                                                                diskFolder, Utils.GetFileSizeString(qtLimitedFreeBytesAvailable), Utils.GetFileSizeString(tgtFolderListQuotaBased[diskFolder])));
                    }
                }
            }
            catch
            {
                // Rethrown as is; the callers show its message in a box and drop the queue action.
                throw;
            }
        }

        /// <summary>
        /// Throws at the first slot whose preview image file name has invalid characters, or whose
        /// output path plus a backslash plus the file name reaches 260 characters, the usual
        /// Windows path limit. Example: a 250-character folder and a 9-character name give 260 and
        /// are rejected; 259 passes.
        /// </summary>
        public void ValidateScanFileNames(ArrayList targetSlotList)
        {
            try
            {
                foreach (SlotClass slot in targetSlotList)
                {
                    string imageFileName = slot.GetPreviewImageFileName();

                    if (!Utils.IsValidFileName(imageFileName))
                    {
                        throw new Exception(string.Format("The specified scan file name contains invalid character(s) in slot {0}.", slot.SlotNum));
                    }

                    if ((string.Format("{0}\\{1}", slot.OutputPath, imageFileName).Length) >= 260)
                    {
                        throw new Exception(string.Format("The specified scan output folder path, file name, or both are too long in slot {0}.", slot.SlotNum));
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Climbs from a folder toward the root while each parent exists and reports the same free
        /// bytes available, and returns the highest folder in that run. Example: if a data folder
        /// shows 10 GB free and its drive root shows 50 GB, a folder below the data folder resolves
        /// to the data folder; with the same figure all the way up it resolves to the root, whose
        /// parent is null.
        /// </summary>
        private string GetQuotaLimitedBaseFolder(DirectoryInfo dirInfo)
        {
            DirectoryInfo parent = dirInfo.Parent;
            if (parent == null || parent.Exists == false || parent.FullName == string.Empty)
            {
                return dirInfo.FullName;
            }

            long parentFreeByteAvailable = 0;
            long parentTotalByteNumber = 0;
            long parentFreeByteNumber = 0;
            Utils.GetDiskFreeSpace(parent.FullName, ref parentFreeByteAvailable, ref parentTotalByteNumber, ref parentFreeByteNumber);

            long dirInfoFreeByteAvailable = 0;
            long dirInfoTotalByteNumber = 0;
            long dirInfoFreeByteNumber = 0;
            Utils.GetDiskFreeSpace(dirInfo.FullName, ref dirInfoFreeByteAvailable, ref dirInfoTotalByteNumber, ref dirInfoFreeByteNumber);

            if (parentFreeByteAvailable != dirInfoFreeByteAvailable)
            {
                return dirInfo.FullName;
            }

            return GetQuotaLimitedBaseFolder(parent);
        }

        #region events
        /// <summary>
        /// Rows are created as SlotDataGridRowClass so that UpdateheaderBlinkBrush can find them
        /// and pass them the blink flag.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            base.GetContainerForItemOverride();
            return new SlotDataGridRowClass();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
        }

        #endregion

        #region overrides
        protected override void OnAutoGeneratedColumns(EventArgs e)
        {
            base.OnAutoGeneratedColumns(e);
        }

        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            base.OnAutoGeneratingColumn(e);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }
        #endregion

        /// <summary>
        /// Loaded starts the blink timer and Unloaded stops it, so it ticks only while the grid is
        /// loaded.
        /// </summary>
        protected void OnDataGridLoaded(object sender, RoutedEventArgs eArgs)
        {
            SetBlinkTimer(true);
        }

        protected void OnDataGridUnLoaded(object sender, RoutedEventArgs eArgs)
        {
            SetBlinkTimer(false);
        }

        /// <summary>
        /// Depth-first search of the visual tree, starting element included, for an element of
        /// exactly targetType; subclasses don't match.
        /// </summary>
        private Visual GetChild(Visual parent, Type targetType)
        {
            if (parent != null)
            {
                if (parent.GetType() == targetType)
                {
                    return parent;
                }

                int visualCount = VisualTreeHelper.GetChildrenCount(parent);

                for (int i = 0; i < visualCount; i++)
                {
                    Visual child = (VisualTreeHelper.GetChild(parent, i)) as Visual;
                    Visual giftChild = GetChild(child, targetType);
                    if (giftChild != null)
                    {
                        return giftChild;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Walks logical parents through FrameworkElement.Parent, not the visual tree, and matches
        /// only the exact type; returns null when the chain ends.
        /// </summary>
        private FrameworkElement GetParent(FrameworkElement child, Type targetType)
        {
            if (child.Parent != null)
            {
                var parent = child.Parent;

                if (parent.GetType() == targetType)
                {
                    return (FrameworkElement)parent;
                }

                return GetParent((FrameworkElement)parent, targetType);
            }
            return null;
        }

        /// <summary>
        /// Depth-first search of the visual tree for a button whose command is a RoutedCommand
        /// named "Select All".
        /// </summary>
        private System.Windows.Controls.Button GetGridSelectAllButton(Visual visual)
        {
            if (visual != null)
            {
                if (visual is System.Windows.Controls.Button)
                {
                    if (((System.Windows.Controls.Button)visual).Command is System.Windows.Input.RoutedCommand &&
                        ((System.Windows.Input.RoutedCommand)((System.Windows.Controls.Button)visual).Command).Name == "Select All")
                    {
                        return (System.Windows.Controls.Button)visual;
                    }
                }

                int visualCount = VisualTreeHelper.GetChildrenCount(visual);

                for (int i = 0; i < visualCount; i++)
                {
                    Visual child = (VisualTreeHelper.GetChild(visual, i)) as Visual;
                    System.Windows.Controls.Button button = GetGridSelectAllButton(child);
                    if (button != null)
                    {
                        return button;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Walks visual parents starting from the element itself; unlike GetParent it follows the
        /// visual tree and also accepts subclasses of T.
        /// </summary>
        private static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return null;
        }

        public delegate void RoutedEventDelegate(object sender, RoutedEventArgs e);
    }

}
