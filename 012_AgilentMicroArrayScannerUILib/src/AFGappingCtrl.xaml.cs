using System;
using System.Windows;
using System.Windows.Controls;
using QuaneniaSoftware.Windows.Controls.Wizard;
using System.Collections.Generic;

using System.ComponentModel;
using System.Windows.Data;

using Agilent.MicroArrayScanner.SubSysLib;

using Agilent.MicroArrayScanner.SystemLib;
using Agilent.MicroArrayScanner.UtilLib;
using Agilent.MicroArrayScanner.UtilLib.Lexicon;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Activity;
using Agilent.MicroArrayScanner.UtilLib.Lexicon.Workflow;
using Motor = Agilent.MicroArrayScanner.UtilLib.Lexicon.Motor;

namespace Agilent.MicroArrayScanner.UILib
{
	/// <summary>
	/// Interaction logic for AFGappingCtrl.xaml
	/// </summary>
	public partial class AFGappingCtrl :  CalibWizardBase, INotifyPropertyChanged
	{
		private string m_FindFocusProgress;

		/// <summary>
		/// The autofocus position found by the last find focus in meter, negative if not available
		/// </summary>
		private double m_CurAFFocusPos;

		/// <summary>
		/// The saved PID KILimit and KI of the autofocus
		/// </summary>
		private double m_KILimitSave;
		private double m_KISave;

		/// <summary>
		/// True while m_KILimitSave and m_KISave hold the original gains that are not yet restored
		/// </summary>
		private bool m_PIDSaved = false;

		/// <summary>
		/// Gets the current autofocus focus position as display text
		/// </summary>
		public string CurAFFocusPosInfo
		{
			get
			{
				// Any negative value means no focus position is available. The constructor and
				// OnFindFocusClicked both set it to -1.
				if (m_CurAFFocusPos < 0)
					return "n/a";

				// Converts metres to micrometres with two decimals. For example, 0.000254 m is
				// shown as "254.00 um".
				return string.Format("{0:F2} um", m_CurAFFocusPos * 1.0e6);
			}
		}

		/// <summary>
		/// Gets or private sets the current Motion Stage (FastStage or SlowStage)
		/// </summary>
		protected MotionStage Stage { get; private set; }

		/// <summary>
		/// Gets or private sets the current Motion Stage position in meter 
		/// </summary>
		protected double StagePos { get; private set; }

		/// <summary>
		/// The current task started by RunWfTask()
		/// </summary>
		private UITaskWorkflow m_CurrentWF = null;

		/// <summary>
		/// Gets or sets the process message 
		/// </summary>
		public string FindFocusProgress
		{
			get
			{
				return m_FindFocusProgress;
			}
			protected set
			{
				m_FindFocusProgress = value;
				// Raising the change notification is what updates the bound progress TextBlock,
				// including when this is set during the workflow.
				OnPropertyChanged("FindFocusProgress");
			}
		}
		
		/// <summary>
		/// Gets whether the task is initialized (homed). This property can be used to dynamically
		/// set the enables of the buttons. 
		/// </summary>
		public bool IsTaskInitialized
		{
			get
			{
				// False while disconnected, while the fast stage is homing, or while the
				// slow stage is homing. In every other case it is true.
				if (ScannerMgr.Instrument.IsConnected == false)
					return false;

				if (ScannerMgr.Instrument.FastStage.Mode == Motor.FastStage.Modes.ModeHome)
					return false;

				if (ScannerMgr.Instrument.SlowStage.Mode == Motor.SlowStage.Modes.ModeHome)
					return false;

				return true;
			}
		}

		// contructor
		public AFGappingCtrl(ScannerMgrClass scannerMgr) : base(scannerMgr)
		{
			// Starts at the -1 marker so the focus text reads "n/a" until a search succeeds.
			m_CurAFFocusPos = -1;
			InitializeComponent();
			// Must come after InitializeComponent, because the wizard field is only assigned
			// there.
			WizardCtrl = wizard;
			EnablePageButtons(InfoPage, true);
		}
		
		/// <summary>
		/// Home workflow. This function is called by RunWfTask();
		/// </summary>
		/// <returns></returns>
		protected WorkflowResult.ResultCodes DoHomingWF()
		{
			WorkflowResult.ResultCodes resCode = WorkflowResult.ResultCodes.Success;

			// initialize stage
			try
			{
				// Exceptions are rethrown to RunWfTask; only a normal return delivers resCode.
				resCode = DoStageHoming(Stage);
			}
			catch
			{
				resCode = WorkflowResult.ResultCodes.WorkflowFailed;
				throw;
			}

			return resCode;
		}

		/// <summary>
		/// initialize stage positioning workflow, this function is called
		/// by RunWfTask();
		/// </summary>
		/// <returns></returns>
		protected WorkflowResult.ResultCodes DoPositionWF()
		{
			WorkflowResult.ResultCodes resCode = WorkflowResult.ResultCodes.Success;

			// move to position
			try
			{
				resCode = DoStagePositioning(Stage, StagePos);
			}
			catch
			{
				resCode = WorkflowResult.ResultCodes.WorkflowFailed;
				throw;
			}

			return resCode;
		}

		/// <summary>
		/// AF positioning workflow, this function is called
		/// by RunWfTask();
		/// </summary>
		/// <returns></returns>
		protected WorkflowResult.ResultCodes DoPositionAFWF()
		{
			WorkflowResult.ResultCodes resCode = WorkflowResult.ResultCodes.Success;

			// move to focus
			try
			{
				resCode = DoPositionAF();
			}
			catch
			{
				resCode = WorkflowResult.ResultCodes.WorkflowFailed;
				throw;
			}

			return resCode;
		}

		/// <summary>
		/// FindFocus workflow. This function is called by RunWfTask();
		/// </summary>
		/// <returns></returns>
		protected WorkflowResult.ResultCodes DoFindFocusWF()
		{
			WorkflowResult.ResultCodes resCode = WorkflowResult.ResultCodes.Success;

			// find focus
			try
			{
				resCode = DoFindFocus();
			}
			catch
			{
				resCode = WorkflowResult.ResultCodes.WorkflowFailed;
				throw;
			}

			return resCode;
		}

		/// <summary>
		/// This function is the exit function of the motion workflows
		/// </summary>
		/// <param name="wf">The reference of the current workflow</param>
		protected void OnMotiontWFExit(UITaskWorkflow wf)
		{
			// Marshals the button re-enable onto the UI dispatcher. BeginInvoke queues the call
			// and returns without waiting for it.
			System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				new NoArgDelegate(OnMotionFinished));
		}

		/// <summary>
		/// This function is called by OnMotiontWFExit()
		/// </summary>
		protected void OnMotionFinished()
		{
			// Re-enables the buttons that the click handler disabled before it started the
			// workflow.
			CurrentPage.BackButtonEnabled = true;
			CurrentPage.NextButtonEnabled = true;
			CurrentPage.CancelButtonEnabled = true;
		}

		/// <summary>
		/// This function is the exit function of the find focus workflow
		/// </summary>
		/// <param name="wf">The reference of the current workflow</param>
		protected void OnFindFocusWFExit(UITaskWorkflow wf)
		{
			// Same dispatcher hand-off as for motion, because this callback also touches the
			// page's UI elements.
			System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				new NoArgDelegate(OnFindFocusFinished));
		}

		/// <summary>
		/// This function is called by OnFindFocusWFExit()
		/// </summary>
		protected void OnFindFocusFinished()
		{
			txbFocusPos.Foreground = System.Windows.Media.Brushes.Black;
			// The accepted focus range is 0.2 mm to 0.3 mm. For example, 0.25e-3 m shows in black
			// and 0.31e-3 m in red. The -1 "no result" marker is also below 0.2e-3, so a failed
			// search shows in red as well.
			if (m_CurAFFocusPos < 0.2e-3 || m_CurAFFocusPos > 0.3e-3)
				txbFocusPos.Foreground = System.Windows.Media.Brushes.Red;

			// The result has to be raised again here, because m_CurAFFocusPos is written inside
			// the workflow without any change notification.
			OnPropertyChanged("CurAFFocusPosInfo");

			CurrentPage.BackButtonEnabled = true;
			CurrentPage.NextButtonEnabled = true;
			CurrentPage.CancelButtonEnabled = true;
		}		

		/// <summary>
		/// This function is called by DoPositionAF() to start the AF server constant mode 
		/// </summary>
		/// <returns></returns>
		protected WorkflowResult.ResultCodes StartAFConstantMode()
		{
			// lock opto
			if (ScannerMgr.Instrument.AutoFocus.SetLock() == false)
			{
				return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
			}

			WorkflowResult.ResultCodes resCode = WorkflowResult.ResultCodes.Success;
			try
			{
				// set the AF in closed loop mode so the gapping can be adjusted
				if (ScannerMgr.Instrument.AutoFocus.Mode != Motor.AutoFocus.Modes.ModeUninitialized)
                {
					// constant mode is entered from uninitialized only, so uninitialize the AF
					ScannerMgr.Instrument.AutoFocus.Uninitialize();
				}

				//set PID KILimit to 0.1 and KI to -1e-6 to enable the AF service to run in constant model.
				if (!m_PIDSaved)
				{
					m_KILimitSave = ScannerMgr.Instrument.AutoFocus.PIDParams.KILimit;
					// Keeps the current gains so that StopAFConstantMode can write them back later.
					// This must run before the two assignments below overwrite them.
					m_KISave = ScannerMgr.Instrument.AutoFocus.PIDParams.KI;
					m_PIDSaved = true;
				}
				ScannerMgr.Instrument.AutoFocus.PIDParams.KILimit = 100.0e-3;
				ScannerMgr.Instrument.AutoFocus.PIDParams.KI = -1.0e-6;
				// Pushes the changed KILimit and KI to the autofocus. It has to run before
				// Constant() so that constant mode starts with these gains.
				ScannerMgr.Instrument.AutoFocus.SetPIDParams();

				// The lock taken above is released in the finally block whether or not this call
				// throws.
				ScannerMgr.Instrument.AutoFocus.Constant();
			}
			catch
			{
				resCode = WorkflowResult.ResultCodes.WorkflowFailed;
				throw;
			}
			finally
			{
				// Release opto
				ScannerMgr.Instrument.AutoFocus.ReleaseLock();
			}

			return resCode;
		}

		/// <summary>
		/// This function is called by wizard_PreviewSelectedPageChanging() to stop the AF constant mode 
		/// </summary>
		/// <returns></returns>
		protected WorkflowResult.ResultCodes StopAFConstantMode()
		{
			// AF is not in eConstant mode
			if (ScannerMgr.Instrument.AutoFocus.Mode != Motor.AutoFocus.Modes.ModeConstant)
			{
				return WorkflowResult.ResultCodes.Success;
			}

			// lock opto
			if (ScannerMgr.Instrument.AutoFocus.SetLock() == false)
			{
				return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
			}

			WorkflowResult.ResultCodes resCode = WorkflowResult.ResultCodes.Success;
			try
			{
				// set the AF back to normal operational mode
				ScannerMgr.Instrument.AutoFocus.Uninitialize();
				// set the PID KILimit and KI back to the save values.
				ScannerMgr.Instrument.AutoFocus.PIDParams.KILimit = m_KILimitSave;
				ScannerMgr.Instrument.AutoFocus.PIDParams.KI = m_KISave;
				ScannerMgr.Instrument.AutoFocus.SetPIDParams();
				m_PIDSaved = false;
			}
			catch
			{
				resCode = WorkflowResult.ResultCodes.WorkflowFailed;
				throw;
			}
			finally
			{
				// Release opto
				ScannerMgr.Instrument.AutoFocus.ReleaseLock();
			}

			return resCode;
		}
	
		/// <summary>
		/// This function is called by wizard_PreviewSelectedPageChanging() to  perform exit find focus items
		/// </summary>
		protected WorkflowResult.ResultCodes ExitFindFocusAction()
		{
			List<SS> ssIDList = new List<SS>();
			ssIDList.Add(ScannerMgr.Instrument.AutoFocus.GetID());

			if (ScannerMgr.Instrument.LockSubsys(ssIDList, "ExitFindFocusAction", 0) == false)
			{
				return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
			}

			WorkflowResult.ResultCodes resCode = WorkflowResult.ResultCodes.Success;
			try
			{
				// Switches the AF to open loop when leaving the find focus page forward. The
				// subsystem lock is held for the call and always released.
				ScannerMgr.Instrument.AutoFocus.OpenLoop();
			}
			catch
			{
				resCode = WorkflowResult.ResultCodes.WorkflowFailed;
				throw;
			}
			finally
			{
				ScannerMgr.Instrument.UnlockSubsys(ssIDList, "ExitFindFocusAction");
			}

			return resCode;
		}

		/// <summary>
		/// This function is called by DoHomingWF() to home stage
		/// </summary>
		/// <param name="stage">The stage to be homed</param>
		protected WorkflowResult.ResultCodes DoStageHoming(MotionStage stage)
		{
			List<SS> ssIDList = new List<SS>();
			ssIDList.Add(stage.GetID());
			if (ScannerMgr.Instrument.LockSubsys(ssIDList, "Homing " + stage.GetID().ToString() + " stage", 0) == false)
			{
				return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
			}

			WorkflowResult.ResultCodes resCode = WorkflowResult.ResultCodes.Success;
			try
			{
				// Order matters: uninitialize, then home, then hold. The stage ends up holding at
				// its home position.
				stage.Uninitialize();
				stage.Home();
				stage.Hold();
			}
			catch
			{
				resCode = WorkflowResult.ResultCodes.WorkflowFailed;
				throw;
			}
			finally
			{
				ScannerMgr.Instrument.UnlockSubsys(ssIDList, "Homing");
			}

			return resCode;
		}

		/// <summary>
		/// This function is called by DoPositionWF() to position stage
		/// </summary>
		/// <param name="stage">The stage to be moved</param>
		/// <param name="pos">The target position in meter</param>
		/// <returns></returns>
		protected WorkflowResult.ResultCodes DoStagePositioning(MotionStage stage, double pos)
		{
			List<SS> ssIDList = new List<SS>();
			ssIDList.Add(stage.GetID());
			if (ScannerMgr.Instrument.LockSubsys(ssIDList, "Homing " + stage.GetID().ToString() + " stage", 0) == false)
			{
				return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
			}
			// move
			WorkflowResult.ResultCodes resCode = WorkflowResult.ResultCodes.Success;
			try
			{
				// The target is in metres; the click handlers set it through StagePos.
				stage.Move(pos);
			}
			catch
			{
				resCode = WorkflowResult.ResultCodes.WorkflowFailed;
				throw;
			}
			finally
			{
				ScannerMgr.Instrument.UnlockSubsys(ssIDList, "InitPSDAlignment");
			}
			return resCode;
		}

		/// <summary>
		/// This function is called by DoPositionAFWF() to position autofocus
		/// </summary>
		/// <returns></returns>
		protected WorkflowResult.ResultCodes DoPositionAF()
		{
			List<SS> ssIDList = new List<SS>();
			ssIDList.Add(ScannerMgr.Instrument.AutoFocus.GetID());
			if (ScannerMgr.Instrument.LockSubsys(ssIDList, "Autofocus positioning", 0) == false)
			{
				return WorkflowResult.ResultCodes.WorkflowFailedToLockResources;
			}
			WorkflowResult.ResultCodes resCode = WorkflowResult.ResultCodes.Success;

			try
			{
				resCode = StartAFConstantMode();
			}
			catch
			{
				resCode = WorkflowResult.ResultCodes.WorkflowFailed;
				throw;
			}
			finally
			{
				ScannerMgr.Instrument.UnlockSubsys(ssIDList, "InitPSDAlignment");
			}
			return resCode;
		}
		
		/// <summary>
		/// This function is called by DoFindFocusWF() to find the focus
		/// </summary>
		/// <returns></returns>
		protected WorkflowResult.ResultCodes DoFindFocus()
		{
			WorkflowResult.ResultCodes resCode = WorkflowResult.ResultCodes.Success;

			//find focus
			try
			{
				FindFocusProgress = "Find focus...";
				// Homes unless the AF is already in open loop (hold is entered from open loop, and
				// step 1 leaves it uninitialized). In every case it is put into hold before the search.
				if (ScannerMgr.Instrument.AutoFocus.Mode != Motor.AutoFocus.Modes.ModeOpenLoop)
				{	// set it to the stage default mode 
					ScannerMgr.Instrument.AutoFocus.Home();
				}
				ScannerMgr.Instrument.AutoFocus.Hold();

				// The result's FirstXIntercept is used as the AF target when the search succeeds.
				MicroArrayScanner.SystemLib.Instrument.FindFocusQuality findFocusQuality = ScannerMgr.Instrument.FindFocusAtCurrentLocation(10000);
				if (findFocusQuality.ActyResult == ActivityResult.ResultCodes.Success)
				{
					// Hold, move to the found focus, then hold again, so the AF stays at the found
					// position.
					ScannerMgr.Instrument.AutoFocus.Hold();
					ScannerMgr.Instrument.AutoFocus.Move(findFocusQuality.FirstXIntercept);
					ScannerMgr.Instrument.AutoFocus.Hold();
					FindFocusProgress = "FindFocus succeeded.";
					// The position is only stored on success. After a failure it keeps the -1 that
					// OnFindFocusClicked set, so the display shows "n/a" in red.
					m_CurAFFocusPos = findFocusQuality.FirstXIntercept;
				}
				else
				{
					// After a failed search the AF is moved to 0.3e-3 m, the upper edge of the
					// accepted range, and left in open loop.
					ScannerMgr.Instrument.AutoFocus.Move(0.3e-3);
					ScannerMgr.Instrument.AutoFocus.OpenLoop();
					FindFocusProgress = "FindFocus failed.";
					resCode = WorkflowResult.ResultCodes.WorkflowFailed;
				}
			}
			catch
			{
				resCode = WorkflowResult.ResultCodes.WorkflowFailed;
				throw;
			}

			return resCode;
		}

		/// <summary>
		/// The SelectedPageChanged event of the wizard control is invoked every time the selected
		/// page has changed. It enables the buttons of the newly selected page.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void wizard_SelectedPageChanged(object sender, WizardSelectedPageChangeEventArgs e)
        {
			EnablePageButtons(e.NewSelectedPage, true);
		}

		private void wizard_PreviewSelectedPageChanging(object sender, WizardSelectedPageChangeEventArgs e)
		{
			// Leaving Step1Page in either direction tries to stop AF constant mode. A lock failure
			// or an exception is only shown in a message box; the page change still goes ahead.
			if (e.OldSelectedPage == Step1Page)
			{
				try
				{
					if (StopAFConstantMode() == WorkflowResult.ResultCodes.WorkflowFailedToLockResources)
					{
						ShowMessageBox(MsgBoxType.MsgBoxErr, "Failed to stop AF Constant Mode: Couldn't lock the sub system");
					}
				}
				catch (Exception e1)
				{
					ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to stop AF Constant Mode: {0}", e1.Message));
				}
			}
			else if (e.OldSelectedPage == Step2Page)
			{
				// ExitFindFocusAction runs only when moving forward from Step2Page to the report.
				// Going back leaves the AF as the search left it.
				if(e.NewSelectedPage == ReportPage)
				{ 
					try
					{
						if (ExitFindFocusAction() == WorkflowResult.ResultCodes.WorkflowFailedToLockResources)
						{
							ShowMessageBox(MsgBoxType.MsgBoxErr, "Failed to stop AF Constant Mode: couldn't lock the sub system(s)");
						}
					}
					catch (Exception e1)
					{
						ShowMessageBox(MsgBoxType.MsgBoxErr, string.Format("Failed to exit FindFocus action: {0}", e1.Message));
					}
				}
			}
		}

		private void InfoPage_Initialized(object sender, EventArgs e)
		{			
		}

		private void wizard_Initialized(object sender, EventArgs e)
		{
		}

		private void Step1Page_Initialized(object sender, EventArgs e)
		{
		}

		private void Step2Page_Initialized(object sender, EventArgs e)
		{
			// Clears any progress text before the binding is attached.
			FindFocusProgress = "";
			// The bindings are created in code with this control as the source. Updates arrive
			// through OnPropertyChanged for "FindFocusProgress" and "CurAFFocusPosInfo".
			Binding FindFocusProgressBind = new System.Windows.Data.Binding("FindFocusProgress");
			FindFocusProgressBind.Source = this;
			FindFocusProgressBind.Mode = BindingMode.OneWay;
			txbFindFocusProgress.SetBinding(TextBlock.TextProperty, FindFocusProgressBind);

			Binding CurAFFocusPosInfoBind = new System.Windows.Data.Binding("CurAFFocusPosInfo");
			CurAFFocusPosInfoBind.Source = this;
			CurAFFocusPosInfoBind.Mode = BindingMode.OneWay;
			txbFocusPos.SetBinding(TextBlock.TextProperty, CurAFFocusPosInfoBind);
		}

		private void Step3Page_Initialized(object sender, EventArgs e)
		{
		}

		private void Step4Page_Initialized(object sender, EventArgs e)
		{
		}
		
		private void ReportPage_Initialized(object sender, EventArgs e)
		{
		}

		private void wizard_Cancel(object sender, RoutedEventArgs e)
        {
			// Cancel goes straight to the report page, whose text depends on IsCanceled.
			wizard.GoToPage(ReportPage);
		}

		private void wizard_Finish(object sender, RoutedEventArgs e)
        {
			// Finish returns to the first page so the wizard can be run again.
			wizard.GoToPage(InfoPage);
		}

		private void wizard_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void ResetWizard()
		{
		}

		private void InfoPage_Selected(object sender, WizardSelectedPageChangeEventArgs e)
		{
		}
		
		private void Step1Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
		{
		}

		private void Step2Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
		{
			// Refreshes the focus text each time the page is shown, so a value from an earlier
			// visit is displayed again.
			OnPropertyChanged("CurAFFocusPosInfo");
			Step2Page.BackButtonEnabled = true;
		}

		private void Step3Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
		{
		}

		private void Step4Page_Selected(object sender, WizardSelectedPageChangeEventArgs e)
        {
        }

		private void ReportPage_Selected(object sender, WizardSelectedPageChangeEventArgs e)
		{
			// Only reports whether the wizard was cancelled or completed. The focus value is not
			// included.
			txReportMsg.Text = string.Format("AutoFocus gapping {0}.", IsCanceled ? "canceled" : "completed");
		}
        
		/// <summary>
		///     Event handler.</summary>
		/// <param name="sender">
		///     See WPF documentation</param>
		/// <param name="e">
		///     See WPF documentation</param>
		private void OnApplyResultsClick(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		///     Event handler.</summary>
		/// <param name="sender">
		///     See WPF documentation</param>
		/// <param name="e">
		///     See WPF documentation</param>
		private void OnSaveResultsClick(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		///     Event handler.</summary>
		/// <param name="sender">
		///     See WPF documentation</param>
		/// <param name="e">
		///     See WPF documentation</param>
		private void OnInitSSClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// Back, Next and Cancel stay disabled until OnMotiontWFExit re-enables them on the
				// UI thread.
				CurrentPage.BackButtonEnabled = false;
				CurrentPage.NextButtonEnabled = false;
				CurrentPage.CancelButtonEnabled = false;

				// Stage is read by DoHomingWF, so it must be set before RunWfTask starts the
				// workflow.
				Stage = ScannerMgr.Instrument.SlowStage;
				m_CurrentWF = RunWfTask("AFGappingHomeSS", DoHomingWF, OnMotiontWFExit);
			}
			catch (Exception ex)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr, "Home slow stage failed.\r\n\r\n" + ex.Message);
			}
		}

		/// <summary>
		///     Event handler.</summary>
		/// <param name="sender">
		///     See WPF documentation</param>
		/// <param name="e">
		///     See WPF documentation</param>
		private void OnInitFSClicked(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				CurrentPage.BackButtonEnabled = false;
				CurrentPage.NextButtonEnabled = false;
				CurrentPage.CancelButtonEnabled = false;

				Stage = ScannerMgr.Instrument.FastStage;
				m_CurrentWF = RunWfTask("AFGappingHomeFS", DoHomingWF, OnMotiontWFExit);
			}
			catch (Exception ex)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr, "Home fast stage failed.\r\n\r\n" + ex.Message);
			}
		}

		/// <summary>
		///     Event handler.</summary>
		/// <param name="sender">
		///     See WPF documentation</param>
		/// <param name="e">
		///     See WPF documentation</param>
		private void OnPositionSSClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				CurrentPage.BackButtonEnabled = false;
				CurrentPage.NextButtonEnabled = false;
				CurrentPage.CancelButtonEnabled = false;

				Stage = ScannerMgr.Instrument.SlowStage;
				// The slow stage target is 50 mm, given in metres.
				StagePos = 50.0e-3;
				m_CurrentWF = RunWfTask("AFGappingMoveSS", DoPositionWF, OnMotiontWFExit);
			}
			catch (Exception ex)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr, "Move slow stage failed.\r\n\r\n" + ex.Message);
			}
		}

		/// <summary>
		///     Event handler.</summary>
		/// <param name="sender">
		///     See WPF documentation</param>
		/// <param name="e">
		///     See WPF documentation</param>
		private void OnPositionFSClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				CurrentPage.BackButtonEnabled = false;
				CurrentPage.NextButtonEnabled = false;
				CurrentPage.CancelButtonEnabled = false;
				// Stage and StagePos are read by DoPositionWF, so both must be set before
				// RunWfTask.
				Stage = ScannerMgr.Instrument.FastStage;
				// The fast stage target is 25 mm, given in metres.
				StagePos = 25.0e-3;
				m_CurrentWF = RunWfTask("AFGappingMoveFS", DoPositionWF, OnMotiontWFExit);
			}
			catch (Exception ex)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr, "Move fast stage failed.\r\n\r\n" + ex.Message);
			}
		}
		
		/// <summary>
		///     Event handler.</summary>
		/// <param name="sender">
		///     See WPF documentation</param>
		/// <param name="e">
		///     See WPF documentation</param>
		private void OnPositionAFClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				CurrentPage.BackButtonEnabled = false;
				CurrentPage.NextButtonEnabled = false;
				CurrentPage.CancelButtonEnabled = false;
				m_CurrentWF = RunWfTask("AFGappingMoveAF", DoPositionAFWF, OnMotiontWFExit);
			}
			catch (Exception ex)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr, "Move autofocus failed.\r\n\r\n" + ex.Message);
			}
		}

		/// <summary>
		///     Event handler.</summary>
		/// <param name="sender">
		///     See WPF documentation</param>
		/// <param name="e">
		///     See WPF documentation</param>
		private void OnFindFocusClicked(object sender, RoutedEventArgs e)
		{
			try
			{
				// The buttons stay disabled until OnFindFocusFinished re-enables them on the UI
				// thread.
				CurrentPage.BackButtonEnabled = false;
				CurrentPage.NextButtonEnabled = false;
				CurrentPage.CancelButtonEnabled = false;
				// Clears the previous result before the search starts, so "n/a" is shown while it
				// runs and after a failure.
				m_CurAFFocusPos = -1;
				OnPropertyChanged("CurAFFocusPosInfo");
				m_CurrentWF = RunWfTask("AFGappingFindFocus", DoFindFocusWF, OnFindFocusWFExit);
			}
			catch (Exception ex)
			{
				ShowMessageBox(MsgBoxType.MsgBoxErr, "FindFocus failed\r\n\r\n" + ex.Message);
			}
		}

	}
}
