using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.UILib
{
	/// <summary>
	/// Interaction logic for LogViewer.xaml
	/// </summary>
	public partial class LogViewerCtrl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged
	{

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public string LastLogMsg { get; protected set; }

		/// <summary>
		/// Toggle the follow last message button 
		/// Make autoscrolling optional to allow viewing of long history of 
		/// LogViewerCtrl
		/// </summary>
		private bool m_toggleViewControl = true;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public LogViewerCtrl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Msg Display on Thread
		/// </summary>
		/// <param name="msg"></param>
		/// <param name="level"></param>
		public void LogMsgCallback(string msg, LogMsg.LogLevel level)
		{
			// BeginInvoke queues the call on the UI thread and returns at once, so background
			// threads never touch txtMessages themselves. Calls posted at the same priority run in
			// the order they were posted.
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
															new OnLogMsgCallback(ShowLogMsg), msg, level);
		}


		/// <summary>
		/// Header Display on Thread
		/// </summary>
		/// <param name="header"></param>
		public void LogHdrCallback(string header)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
															new OnLogHdrCallback(UpdateLogHdr), header);
		}

		/// <summary>
		/// Callback Delegate declarations 
		/// </summary>
		private delegate void OnLogHdrCallback(string msg);
		private delegate void OnLogMsgCallback(string msg, LogMsg.LogLevel level);

		
		/// <summary>
		/// Set The Column Header
		/// </summary>
		/// <param name="header"></param>
		protected void UpdateLogHdr(string header)
		{
			txtMessages.ResetColumnHeader(header);
		}

		/// <summary>
		/// Called if data to be shown is available 
		/// This function will be executed in the main thread 
		/// </summary>
		/// <param name="msg"></param>
		protected void ShowLogMsg(string msg, LogMsg.LogLevel level)
		{
			txtMessages.AddLogMsg(msg, level);

			char[] charSep = new char[] { ' ' };
			// The first space-separated token is dropped and empty tokens from repeated spaces are
			// skipped, so "A  b c" gives "b c " with one trailing space. A message with no space
			// gives "", and a null msg throws here.
			string[] ToLogArr = msg.Split(charSep);
			LastLogMsg = "";

			for (int i = 1; i < ToLogArr.Length; i++)
			{
				if (ToLogArr[i] != "")
				{
					LastLogMsg += ToLogArr[i].Trim() + " ";
				}
			}
			// Raised once, after the loop, so bindings see only the finished text and never a
			// partial one.
			OnPropertyChanged("LastLogMsg");
		
			ViewAreaControl();
		}

		/// <summary>
		/// Flag determines if the view will scroll automatically 
		/// to keep reading the last line of text 
		/// </summary>
		protected void ViewAreaControl()
		{
			if (m_toggleViewControl)
			{
				txtMessages.ScrollToEnd();
			}
		}

		/// <summary>
		/// Raise the PropertyChanged event for bindings 
		/// </summary>
		/// <param name="propertyName"></param>
		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Toggle the Logviewer Control 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void txtMessages_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			m_toggleViewControl = !m_toggleViewControl;
			// Turning auto scroll back on jumps straight to the newest entry. Turning it off
			// leaves the view where it is.
			ViewAreaControl();
		}

		/// <summary>
		/// Widen the page layout 
		/// Reduce the wrapping at the edge of the window
		/// Scroll to end control 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Lines wrap only past 4000 units, so long entries mostly stay on one line.
			txtMessages.Document.PageWidth = 4000;
			ViewAreaControl();
		}

		/// <summary>
		/// Context menu click 
		/// disable copy when there is no selection 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void txtMessages_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			Menu_Copy.IsEnabled = !txtMessages.Selection.IsEmpty;
			// Refreshed on every opening because the flag can also be flipped by double-click.
			Menu_AutoScroll.IsChecked = m_toggleViewControl;
		}

		private void txtMessages_ContextMenuClosing(object sender, ContextMenuEventArgs e)
		{

		}

		private void MenuClear_Click(object sender, RoutedEventArgs e)
		{
			txtMessages.OnClearClick();
		}

		private void MenuCopy_Click(object sender, RoutedEventArgs e)
		{
			txtMessages.Copy();
		}

		private void MenuSelAll_Click(object sender, RoutedEventArgs e)
		{
			txtMessages.SelectAll();
		}

		private void MenuAutoScroll_Click(object sender, RoutedEventArgs e)
		{
			m_toggleViewControl = !m_toggleViewControl;
			ViewAreaControl();
		}
	}
}
