/*
 * Builds the diagnostic screen for one scanner manager: a panel per subsystem, a status viewer and
 * three externally owned log viewers shown as tabs. The constructor creates every panel around the
 * same manager, registers a connection callback, loads the XAML and then subscribes to the
 * manager's property changes. Initialized places each panel into its named frame. Loaded wraps the
 * log viewers in tabs, and Unloaded takes them out again, with the selected viewer carried between
 * the two in a field. CanClose lets each diagnostic tab's control veto closing, then asks the user
 * before killing running workflows.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.SubSysLib;

namespace Agilent.MicroArrayScanner.UILib
{
	/// <summary>
	/// Interaction logic for DiagnosticUIFrameCtrl.xaml
	/// </summary>
	public partial class DiagnosticUIFrameCtrl : UserControl
	{
		#region UI Control variables
		/// <summary>
		/// Shared by every diagnostic panel, the script window, the stop and door buttons and the
		/// close check.
		/// </summary>
		private ScannerMgrClass m_ScannerMgr;

		/// <summary>
		/// Created in the constructor and attached to their frames in UserControl_Initialized; a
		/// null panel leaves its frame empty.
		/// </summary>
		private DiagSystemCtrl m_SystemCtrl;
		private DiagFastStageCtrl m_FastStageCtrl;
		private DiagSlowStageCtrl m_SlowStageCtrl;
		private DiagAFStageCtrl m_AutoFocusCtrl;
		private DiagLaserCtrl m_LaserCtrl;
		private DiagPMTCtrl m_PMTCtrl;
		private DiagScanTestCtrl m_ScanTestCtrl;
		private DiagAutoloaderCtrl m_AutoloaderCtrl;
		private DiagCalibTasksCtrl m_CalibTasksCtrl;
		private DiagHWTestCtrl m_HWTestCtrl;

		/// <summary>
		/// Holds the Content of the log tab that was selected at Unloaded, so the next Loaded can
		/// select it again; null means there is nothing to restore.
		/// </summary>
		private object m_LastSelectedLogVewer = null;
		protected System.Threading.AutoResetEvent m_ConnectionUpdEvt = null;

		#endregion

		#region Log Viewers
		/// <summary>
		/// The viewers are passed in by the caller, not created here. This control only puts them
		/// in tabs while loaded and removes them on unload.
		/// </summary>
		public LogViewerCtrl	SysLogViewer		{ get; protected set; }
		public LogViewerCtrl	UserLogViewer		{ get; protected set; }
		public LogViewerCtrl	ScanLogViewer		{ get; protected set; }
		public FullStatus		FullStatusViewer	{ get; protected set; }
		#endregion

		#region Construtor

		/// <summary>
		/// Construtor
		/// </summary>
		public DiagnosticUIFrameCtrl(ScannerMgrClass scannerMgr, LogViewerCtrl scanLogViewer, LogViewerCtrl userLogViewer, LogViewerCtrl sysLogViewer, FullStatus fullStatusUI)
		{
			m_ScannerMgr = scannerMgr;

			ScanLogViewer		= scanLogViewer;
			UserLogViewer		= userLogViewer;
			SysLogViewer		= sysLogViewer;
			FullStatusViewer	= fullStatusUI;

			// The panels and the viewer properties are assigned before InitializeComponent, whose
			// XAML load triggers UserControl_Initialized, and that handler reads them.
			m_SystemCtrl = new DiagSystemCtrl(m_ScannerMgr);
			m_FastStageCtrl = new DiagFastStageCtrl(m_ScannerMgr);
			m_SlowStageCtrl = new DiagSlowStageCtrl(m_ScannerMgr);
			m_AutoFocusCtrl = new DiagAFStageCtrl(m_ScannerMgr);
			m_LaserCtrl = new DiagLaserCtrl(m_ScannerMgr);
			m_PMTCtrl = new DiagPMTCtrl(m_ScannerMgr);
			m_ScanTestCtrl = new DiagScanTestCtrl(m_ScannerMgr, ScanType.SCANTYPE_NORMAL);
			m_AutoloaderCtrl = new DiagAutoloaderCtrl(m_ScannerMgr);
			m_CalibTasksCtrl = new DiagCalibTasksCtrl(m_ScannerMgr);
			m_HWTestCtrl = new DiagHWTestCtrl(m_ScannerMgr);

			m_ConnectionUpdEvt = m_ScannerMgr.Instrument.RegistConnectionUpdate(new SystemLib.Instrument.ConnectCallback(OnScannerConnectionUpdated));

			InitializeComponent();

			m_ScannerMgr.PropertyChanged += new PropertyChangedEventHandler(OnScannerMgrPropertyChanged);
		}
		#endregion

		#region Scanner manager update event handlers

		public void OnScannerMgrPropertyChanged(object sender, PropertyChangedEventArgs data)
		{
			switch (data.PropertyName)
			{
				case "MainState":
				case "CassetteState":
				case "ScanState":
				case "CollateState":
					break;
			}
		}
		#endregion


		#region External UI actions
		public void LaunchScriptWindow()
		{
			ScriptWin win = new ScriptWin(m_ScannerMgr);
			win.Show();
		}

		public void LaunchPreferencesWindow()
		{
			PreferencesWin win = new PreferencesWin();
			win.Show();
		}

		/// <summary>
		/// Returns false as soon as any diagnostic tab's control refuses. If workflows are still
		/// running, the user chooses: Yes kills them and returns true, No returns false. With no
		/// running workflow it returns true without asking.
		/// </summary>
		public bool CanClose()
		{
			foreach (TabItem tabItem in DiagTabCtrl.Items)
			{
				// Tabs whose content is not a Visual cannot be searched and are skipped.
				if (tabItem.Content is System.Windows.Media.Visual)
				{
					UICtrlBase uiCtrl = GetDiagUICtrl((System.Windows.Media.Visual)tabItem.Content);
					if (uiCtrl != null)
					{
						if (uiCtrl.CanClose() == false)
							return false;
					}
				}
			}
			// The kill below runs only after every tab has agreed, so a refused close never
			// terminates workflows.
			if (m_ScannerMgr.IsAnyWfRunning(false) == true)
			{
				if (MessageBox.Show("Some tasks are still running, will be forced to terminate before exiting.\r\n\r\nAre you sure you want to exit now?",
					"Scan Control", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)

					m_ScannerMgr.KillAllWorkFlowThreads(false);
				else
					return false;
			}
			return true;
		}
		#endregion

		#region Internal Event handlers

		protected void OnScannerConnectionUpdated()
		{
		}

		/// <summary>
		/// Depth-first search of the visual tree. It returns the visual itself if it is a
		/// UICtrlBase, otherwise the first match among its descendants in child order, or null when
		/// none is found.
		/// </summary>
		protected UICtrlBase GetDiagUICtrl(System.Windows.Media.Visual visual)
		{
			if (visual is UICtrlBase)
				return (UICtrlBase)visual;

			int numVisuals = System.Windows.Media.VisualTreeHelper.GetChildrenCount(visual);
			for (int i = 0; i < numVisuals; i++)
			{
				System.Windows.Media.Visual childVisual = System.Windows.Media.VisualTreeHelper.GetChild(visual, i) as System.Windows.Media.Visual;
				UICtrlBase uiCtrl = GetDiagUICtrl(childVisual);
				if (uiCtrl != null)
					return uiCtrl;
			}
			return null;
		}

		/// <summary>
		/// Matches the tab header by exact string comparison, so tabs with non-string headers never
		/// match. The search starts at the TabItem itself rather than at its content.
		/// </summary>
		protected UICtrlBase GetDiagUICtrl(string name)
		{
			foreach (TabItem tabItem in DiagTabCtrl.Items)
			{
				if ((tabItem.Header as string) == name)
					return GetDiagUICtrl((System.Windows.Media.Visual)tabItem);
			}
			return null;
		}
		#endregion

		#region Event handlers
		private void Scripting_Click(object sender, RoutedEventArgs e)
		{
			LaunchScriptWindow();
		}

		private void Stop_Click(object sender, RoutedEventArgs e)
		{
			m_ScannerMgr.KillAllWorkFlowThreads(true);
		}

		private void OpenCloseDoor_Click(object sender, RoutedEventArgs e)
		{
			// Only raises a flag on the manager; the door action itself is left to the manager.
			m_ScannerMgr.DoorClick = true;
		}

		#endregion
		#region UI Listener

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			TabItem newTab;

			// Tabs are added in the order Status, Scan, System, all with the same style taken from
			// this control's resources.
			newTab = new TabItem
			{
				Style = this.Resources["TallalorTabItemStyle"] as Style,
				Header = "Status Log",
				Content = UserLogViewer
			};
			LogReportTabCtrl.Items.Add(newTab);

			newTab = new TabItem
			{
				Style = this.Resources["TallalorTabItemStyle"] as Style,
				Header = "Scan Log",
				Content = ScanLogViewer
			};
			LogReportTabCtrl.Items.Add(newTab);

			newTab = new TabItem
			{
				Style = this.Resources["TallalorTabItemStyle"] as Style,
				Header = "System Log",
				Content = SysLogViewer
			};
			LogReportTabCtrl.Items.Add(newTab);

			// The System Log tab is the default selection when no earlier choice was saved.
			LogReportTabCtrl.SelectedItem = newTab;

			// Finds the saved viewer by reference among the new tabs. The field is then cleared,
			// so the next Unloaded records a fresh selection.
			if (m_LastSelectedLogVewer != null)
			{
				foreach (TabItem tabItem in LogReportTabCtrl.Items)
				{
					if (tabItem.Content == m_LastSelectedLogVewer)
					{
						LogReportTabCtrl.SelectedItem = tabItem;
						break;
					}
				}
				m_LastSelectedLogVewer = null;
			}

			// Frame
			FullStatusFrame.Children.Clear();
			// Frame is cleared first, so a repeated Loaded does not add the status viewer twice.
			if (FullStatusViewer != null)
				FullStatusFrame.Children.Add(FullStatusViewer);

			// BUTTONS - Hide Open Door and Stop
			btOpenDoor.IsEnabled = false;
			btStop.IsEnabled = false;
			btOpenDoor.Visibility = Visibility.Hidden;
			btStop.Visibility = Visibility.Hidden;
		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// Saves the selection only if none is pending. Loaded always clears the field, so
			// normally this records the tab selected just before unloading.
			if (m_LastSelectedLogVewer == null)
			{
				if (LogReportTabCtrl.SelectedItem != null)
					m_LastSelectedLogVewer = ((TabItem)LogReportTabCtrl.SelectedItem).Content;
			}
			// Each viewer's tab is removed and its Content set to null, which detaches the viewer
			// so Loaded can place it in a new tab. The break is required because removing from
			// Items while enumerating it would fail on the next iteration.
			foreach (TabItem tabItem in LogReportTabCtrl.Items)
			{
				if (tabItem.Content == SysLogViewer)
				{
					LogReportTabCtrl.Items.Remove(tabItem);
					tabItem.Content = null;
					break;
				}
			}
			foreach (TabItem tabItem in LogReportTabCtrl.Items)
			{
				if (tabItem.Content == UserLogViewer)
				{
					LogReportTabCtrl.Items.Remove(tabItem);
					tabItem.Content = null;
					break;
				}
			}
			foreach (TabItem tabItem in LogReportTabCtrl.Items)
			{
				if (tabItem.Content == ScanLogViewer)
				{
					LogReportTabCtrl.Items.Remove(tabItem);
					tabItem.Content = null;
					break;
				}
			}
		}

		private void UserControl_Initialized(object sender, EventArgs e)
		{
			FullStatusViewer.UpdateInterval = 2000;

			// This control's Height and Width are overwritten by each non-null panel in turn. With
			// all ten present, the final size comes from m_HWTestCtrl. If only m_SystemCtrl were
			// non-null, its size would be kept.
			SystemCtrlFrame.Children.Clear();
			if (m_SystemCtrl != null)
			{
				this.Height = m_SystemCtrl.Height;
				this.Width = m_SystemCtrl.Width;
				SystemCtrlFrame.Children.Add(m_SystemCtrl);
			}
			FastStageCtrlFrame.Children.Clear();
			if (m_FastStageCtrl != null)
			{
				this.Height = m_FastStageCtrl.Height;
				this.Width = m_FastStageCtrl.Width;
				FastStageCtrlFrame.Children.Add(m_FastStageCtrl);
			}
			SlowStageCtrlFrame.Children.Clear();
			if (m_SlowStageCtrl != null)
			{
				this.Height = m_SlowStageCtrl.Height;
				this.Width = m_SlowStageCtrl.Width;
				SlowStageCtrlFrame.Children.Add(m_SlowStageCtrl);
			}
			AutoFocusCtrlFrame.Children.Clear();
			if (m_AutoFocusCtrl != null)
			{
				this.Height = m_AutoFocusCtrl.Height;
				this.Width = m_AutoFocusCtrl.Width;
				AutoFocusCtrlFrame.Children.Add(m_AutoFocusCtrl);
			}
			LaserCtrlFrame.Children.Clear();
			if (m_LaserCtrl != null)
			{
				this.Height = m_LaserCtrl.Height;
				this.Width = m_LaserCtrl.Width;
				LaserCtrlFrame.Children.Add(m_LaserCtrl);
			}
			PMTCtrlFrame.Children.Clear();
			if (m_PMTCtrl != null)
			{
				this.Height = m_PMTCtrl.Height;
				this.Width = m_PMTCtrl.Width;
				PMTCtrlFrame.Children.Add(m_PMTCtrl);
			}
			ScanTestCtrlFrame.Children.Clear();
			if (m_ScanTestCtrl != null)
			{
				this.Height = m_ScanTestCtrl.Height;
				this.Width = m_ScanTestCtrl.Width;
				ScanTestCtrlFrame.Children.Add(m_ScanTestCtrl);
			}
			AutoloaderTestCtrlFrame.Children.Clear();
			if (m_AutoloaderCtrl != null)
			{
				this.Height = m_AutoloaderCtrl.Height;
				this.Width = m_AutoloaderCtrl.Width;
				AutoloaderTestCtrlFrame.Children.Add(m_AutoloaderCtrl);
			}
			CalibTasksCtrlFrame.Children.Clear();
			if (m_CalibTasksCtrl != null)
			{
				this.Height = m_CalibTasksCtrl.Height;
				this.Width = m_CalibTasksCtrl.Width;
				CalibTasksCtrlFrame.Children.Add(m_CalibTasksCtrl);
			}
			HWTestCtrlFrame.Children.Clear();
			if (m_HWTestCtrl != null)
			{
				this.Height = m_HWTestCtrl.Height;
				this.Width = m_HWTestCtrl.Width;
				HWTestCtrlFrame.Children.Add(m_HWTestCtrl);
			}
		}

		private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
		}
		#endregion
	}
}
