using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Windows.Threading;
using Agilent.MicroArrayScanner.SystemLib;

namespace Agilent.MicroArrayScanner.UILib
{
    public partial class FullStatus : UserControl
    {
        private ScannerMgrClass m_scannerMgr;

        public int UpdateInterval
        {
            set
            {
                m_UpdateTimer.Interval = TimeSpan.FromMilliseconds(value);
            }
        }

        /// <summary>
        /// ApplicationIdle priority lets ticks wait until input and rendering are done, so
        /// refreshes never block the UI.
        /// </summary>
        DispatcherTimer m_UpdateTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);

        /// <summary>
        /// The timer is not started here: Loaded sets the 500 ms interval, hooks Tick and starts it
        /// while the instrument is connected; the System tab starts and stops it as it connects.
        /// </summary>
        public FullStatus(ScannerMgrClass scanMgr)
        {
            InitializeComponent();
            m_scannerMgr = scanMgr;
        }

        /// <summary>
        /// Guarded so that repeated calls do not restart the interval countdown.
        /// </summary>
        public void Start()
        {
            if (!m_UpdateTimer.IsEnabled)
            {
                m_UpdateTimer.Start();
            }
        }

        public void Stop()
        {
            m_UpdateTimer.Stop();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            treeView.ItemsSource = m_scannerMgr.StatusInfoMgr.StatusCollection;
            // Loaded can fire again on reattach, which would add the Tick handler once more per
            // load.
            m_UpdateTimer.Tick += (c, d) => ScheduledUpdate();
            UpdateInterval = 500;
            if (m_scannerMgr.Connected)
            {
                Start();
            }
        }

        private void OnTreeViewItemExpanded(object sender, RoutedEventArgs e)
        {
            // OriginalSource is the item that expanded, which may be a nested item rather than the
            // tree root.
            TreeViewItem tree = (TreeViewItem)e.OriginalSource;
            int childCount = VisualTreeHelper.GetChildrenCount(tree);
            for (int i = 0; i < childCount; i++)
            {
                DependencyObject newChild = VisualTreeHelper.GetChild(tree, i);
                if (newChild is FrameworkElement)
                {
                    ((FrameworkElement)newChild).BringIntoView();
                }
            }
        }

        private void ScheduledUpdate()
        {
            // Refreshes the manager's own StatusCollection, which the tree is bound to.
            m_scannerMgr.StatusInfoMgr.UpdateFullStatusCollection();
        }
    }
}
