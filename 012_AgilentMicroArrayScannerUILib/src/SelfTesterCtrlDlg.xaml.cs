/*
 * Dialog that hosts a SelfTestCtrl in its frame. It binds the show-results button to
 * HasLastTestResult and the Close button to IsTestingIdle, and it refuses to close while a test
 * run is in progress.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Diagnostics;

namespace Agilent.MicroArrayScanner.UILib
{
	public partial class SelfTesterDlg : Window
	{
		public Agilent.MicroArrayScanner.SystemLib.ScannerMgrClass ScannerMgr { get; set; }
		public SelfTestCtrl SelfTestingCtrl { get; set; }

		public SelfTesterDlg(Agilent.MicroArrayScanner.SystemLib.ScannerMgrClass scannerMgr)
		{
			ScannerMgr = scannerMgr;
			
			// Created before InitializeComponent, so SelfTestCtrFrame_Initialized finds it
			// non-null if that handler runs while the XAML loads.
			SelfTestingCtrl = new SelfTestCtrl(ScannerMgr);
			
			InitializeComponent();

			TestInfo.Text = string.Format(XamlLocalized.Resources.txbSelfTestInfo_Text, 15);
		}
		
		void SelfTestCtrFrame_Loaded(object sender, RoutedEventArgs e)
		{
			// One-way bindings with the control as source, so the buttons follow the control's
			// OnPropertyChanged notifications.
			Binding binding = new System.Windows.Data.Binding("HasLastTestResult");
			binding.Source = SelfTestingCtrl;
			binding.Mode = BindingMode.OneWay;
			btShowLastResults.SetBinding(Button.IsEnabledProperty, binding);			
			
			binding = new System.Windows.Data.Binding("IsTestingIdle");
			binding.Source = SelfTestingCtrl;
			binding.Mode = BindingMode.OneWay;
			btClose.SetBinding(Button.IsEnabledProperty, binding);
		}		

		void SelfTestCtrFrame_Initialized(object sender, EventArgs e)
		{
			if (SelfTestingCtrl != null)
				SelfTestCtrlFrame.Children.Add(SelfTestingCtrl);
		}

		private void OnShowLastResults_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			string resultsPath = SelfTestingCtrl.LastResultsPath;
			// LastResultsPath is empty until a run of the current set has finished.
			if (string.Empty != resultsPath)
				Process.Start(resultsPath);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Cancels every close attempt, including the window's own close box, while the control
			// is running tests.
			if (!SelfTestingCtrl.IsTestingIdle)
			{
				MessageBox.Show(this, LocalizedUILibMsgResources.GetString("mbSystemBusy_Msg"),
				                LocalizedUILibMsgResources.GetString("mbMsgBox_Title"),
				                MessageBoxButton.OK, MessageBoxImage.Error);
				e.Cancel = true;
			}
		}
	}
}
