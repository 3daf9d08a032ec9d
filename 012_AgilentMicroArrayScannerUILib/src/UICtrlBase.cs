/*
 * Provides the base user control for scanner UI panels, holding the scanner manager and lexicon
 * and forwarding the manager's property changes to an overridable handler. Message boxes can be
 * requested from any thread and are marshalled synchronously onto the control's dispatcher thread.
 * Named workflow tasks are started through RunWfTask, which refuses a name the manager already
 * reports as running and routes task exit through OnTaskWFExit to an optional extra callback. A
 * visual-tree search finds an enclosing element of an exact type.
 */
namespace Agilent.MicroArrayScanner.UILib
{
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;


    using Agilent.MicroArrayScanner.UtilLib;
    using Agilent.MicroArrayScanner.UtilLib.Lexicon;
    using Agilent.MicroArrayScanner.SystemLib;

    public class UICtrlBase : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        #region Delegates

        protected delegate void NoArgDelegate();
        protected delegate void OneArgDelegate(bool flag);
        protected delegate void OneStrArgDelegate(String arg);
        private delegate void TwoStrArgDelegate(ref String arg1, ref String arg2);
        public delegate void ShowMessageBoxDelegate(MsgBoxType type, String msg);
        public delegate bool ShowYesNoMessageBoxDelegate(MsgBoxType type, String msg);

        #endregion Delegates

        #region EVENTS
        
        // INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region PROPERTIES

        /// <summary>
        /// Starts null.
        /// </summary>
        protected AutoResetEvent m_ScriptThreadEndOfRunEvt = null;

        public ScannerMgrClass ScannerMgr { get; protected set; }
                
        public ScannerLexicon Lex { get; protected set; } 
            
        // Determines if this particular UI instance supports using the default 
        // script
        public bool IsUseDefaultScript { get; set; } 
        #endregion Properties

        #region CONSTRUCTORS

        /// <summary>
        /// Exists only for the XAML designer: outside design mode it throws, so runtime code must
        /// use the constructor that takes a scanner manager.
        /// </summary>
        protected UICtrlBase()
        {
            ScannerMgr = null;
            Lex = null;
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                throw new Exception("The default constructor of UICtrlBase class is for XAML designer using only: " +
                    "current object class name = " + ToString());
            }
            // Reached only in design mode, because the throw above ends construction otherwise.
            IsUseDefaultScript = true;
        }

        /// <summary>
        /// scannerMgr must not be null, since its PropertyChanged event is subscribed to straight
        /// away.
        /// </summary>
        public UICtrlBase(ScannerMgrClass scannerMgr)
        {
            ScannerMgr = scannerMgr;
            Lex = ScannerLexicon.Instance;
            IsUseDefaultScript = true;
            ScannerMgr.PropertyChanged += OnScannerMgrPropertyChanged;
        }

        #endregion Constructors

        #region VIRTUAL METHODS

        // Callback from ScannerMgr OnPropertyChanged events
        public virtual void OnScannerMgrPropertyChanged(object sender, PropertyChangedEventArgs data)
        {
        }
        
		/// <summary>
		/// Default allows closing; derived controls override it to return false and veto.
		/// </summary>
		public virtual bool CanClose()
		{
			return true;
		}
        #endregion Virtual Methods

        #region METHODS

        /// <summary>
        /// Maps the message type to caption and icon: warnings get the exclamation icon, errors the
        /// hand icon, and every other type is treated as information with the asterisk icon.
        /// Returns the button the user pressed.
        /// </summary>
        protected MessageBoxResult ShowMessageBoxBase(String message, MsgBoxType type, MessageBoxButton btnType)
        {
            MessageBoxImage img = MessageBoxImage.None;
            String caption = "Scanner Task";
            switch (type)
            {
                case MsgBoxType.MsgBoxWarn: caption = "Scanner Task Warning";
                    img = MessageBoxImage.Exclamation;
                    break;

                case MsgBoxType.MsgBoxErr: caption = "Scanner Task Error";
                    img = MessageBoxImage.Hand;
                    break;

                default: caption = "Scanner Task Info";
                    img = MessageBoxImage.Asterisk;
                    break;          
            }
            // Owning the box ties it to the control's window; if no window can be resolved, the
            // box is shown without an owner.
            Window owner = Window.GetWindow(this);
            if (owner == null)
            {
                owner = Application.Current.MainWindow; // Use main window when unable to resolve the owner window reference.
            }

            MessageBoxResult result;
            if (owner != null)
            {
                result = MessageBox.Show(owner, message, caption, btnType, img);
            }
            else
            {
                result = MessageBox.Show(message, caption, btnType, img);
            }

            return result; 
        }

        // This is the method that callers should use. When called by a thread where CheckAccess() returns true, the message box will
        // be shown immediately. When called by a thread where CheckAccess() returns false, the call is marshalled onto the UI thread.
        public bool ShowYesNoMessageBox(MsgBoxType type, String message)
        {
            
            if (Dispatcher.CheckAccess() == false)
            {
                // Invoke blocks the calling thread until the user answers; the boxed bool result
                // is unboxed here.
                return (bool)Dispatcher.Invoke(
                    new ShowYesNoMessageBoxDelegate(ShowYesNoMessageBox),
                    new object[] { type, message });
            }
            else
            {
                MessageBoxResult result = ShowMessageBoxBase(message, type, MessageBoxButton.YesNo);
                // Only an explicit Yes gives true.
                return result == MessageBoxResult.Yes;
            }            
        }

        public void ShowMessageBox(MsgBoxType type, String message)
        {
            if (Dispatcher.CheckAccess() == false)
            {
                // Like ShowYesNoMessageBox, the calling worker thread waits until the box is
                // dismissed.
                Dispatcher.Invoke(new ShowMessageBoxDelegate(ShowMessageBox), new object[] { type, message });
            }
            else
            {
                ShowMessageBoxBase(message, type, MessageBoxButton.OK);
            }
        }
        
        /// <summary>
        /// Task names must be unique among workflows the manager has; a duplicate throws before any
        /// workflow is created.
        /// </summary>
        protected UITaskWorkflow RunWfTask(String name, UITaskWorkflow.UITaskDelegate taskFunc)
        {
            if (ScannerMgr.HasWorkflow(name))
            {
                throw new Exception(String.Format("Task '{0}' failed: A task with the same name is already running.", name));
            }

            UITaskWorkflow wf = new UITaskWorkflow(this, name, taskFunc);
            // OnTaskWFExit is passed as the exit callback, so a derived override sees every task
            // started here.
            wf.Start(OnTaskWFExit);
            return wf;
        }

        /// <summary>
        /// Same as the overload above, but the extra exit callback is stored on the workflow and
        /// called from OnTaskWFExit.
        /// </summary>
        protected UITaskWorkflow RunWfTask(String name, UITaskWorkflow.UITaskDelegate taskFunc, UITaskWorkflow.WfExitCallbackEx exitCBEx)
        {
            if (ScannerMgr.HasWorkflow(name))
            {
                throw new Exception(String.Format("Task '{0}' failed: A task with the same name is already running", name));
            }

            UITaskWorkflow wf = new UITaskWorkflow(this, name, taskFunc, exitCBEx);
            wf.Start(OnTaskWFExit);
            return wf;
        }
        
        protected virtual void OnTaskWFExit(ScannerWorkflow wf)
        {
            // Any exception from the cast or from the extra callback is caught and dropped, so a
            // failing callback does not propagate out of the exit handling.
            try
            {
                if (((UITaskWorkflow)wf).ExitCallbackEx != null)
                {
                    ((UITaskWorkflow)wf).ExitCallbackEx((UITaskWorkflow)wf);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Hook for derived controls to bind their parameter items; called from OnUICtrlLoaded.
        /// </summary>
        protected virtual void BindUIParamItems()
        {
            // NOOP
        }
		
        /// <summary>
        /// An override that does not call the base must call BindUIParamItems itself or the
        /// parameter items stay unbound.
        /// </summary>
        protected virtual void OnUICtrlLoaded()
        {
            BindUIParamItems();
        }
        
        /// <summary>
        /// Starts at child itself and walks up the visual tree; the type must match exactly, so
        /// passing typeof(Window) does not find a window of a derived class. Returns null when no
        /// ancestor matches or a parent is not a Visual.
        /// </summary>
        protected Visual GetParentUI(Type parentType, Visual child)
        {
            Visual pUI = child;
            while (pUI != null)
            {
                if (pUI.GetType() == parentType)
                    break;

                pUI = VisualTreeHelper.GetParent(pUI) as Visual;
            }

            return pUI;
        }

        protected Visual GetParentUI(Type parentType)
        {
            return GetParentUI(parentType, this);
        }
        
        protected void OnPropertyChanged(string propertyName)
        {
            // Nothing is raised when no handler is attached.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion methods
    }
}
