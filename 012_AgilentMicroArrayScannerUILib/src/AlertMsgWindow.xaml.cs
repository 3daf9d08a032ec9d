/*
 * Shows a countdown dialog that ticks once per second and displays the remaining time with
 * localized hour, minute and second labels. When the count reaches zero or OK is clicked, it sets
 * NeedCloseDoorNow and closes itself. Closing stops the timer and sets IsClosed, so callers can
 * read both flags after the window is gone.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Agilent.MicroArrayScanner.CommLib;
using Agilent.MicroArrayScanner.UtilLib;

namespace Agilent.MicroArrayScanner.UILib
{
    /// <summary>
    /// AutoCloseDoorDlg.xaml 的交互逻辑
    /// </summary>
    public partial class AutoCloseDoorDlg : Window
    {
        protected int CountDownTime { get; set; }
        protected string CountDownTimeMsg { get; set; }
        /// <summary>
        /// Set to true only in Window_Closed, after the timer has been stopped.
        /// </summary>
        public bool IsClosed { get; protected set; }
        public bool NeedCloseDoorNow { get; protected set; }
        DispatcherTimer m_CountDownTimer = new DispatcherTimer();
        public AutoCloseDoorDlg(int countDownTime)
        {
            IsClosed = false;
            NeedCloseDoorNow = false;

            CountDownTime = countDownTime;
            // The message is built before InitializeComponent, but it can only be shown after it,
            // because txbCountDownTime exists only once the XAML has loaded.
            CountDownTimeMsg = string.Format("{0}.", Utils.GetFormatedTimeInfo((double)CountDownTime, LocalizedUILibMsgResources.GetString("strTimeHour"), LocalizedUILibMsgResources.GetString("strTimeMinute"), LocalizedUILibMsgResources.GetString("strTimeSecond")));

            InitializeComponent();
            Title = LocalizedUILibMsgResources.GetString("mbMsgBox_Title");
            txbCountDownTime.Text = CountDownTimeMsg;

            m_CountDownTimer.Tick += new EventHandler(OnCountDownTimerTick);
            m_CountDownTimer.Interval = new TimeSpan(0, 0, 1);
            // The timer starts in the constructor, so the first tick comes one second after
            // construction, not when the window is shown.
            m_CountDownTimer.Start();
        }

        #region private functions
        /// <summary>
        /// The flag is set before Close so that it is already true when the Closed handlers run.
        /// </summary>
        private void ExitAndCloseDoorNow()
        {
            NeedCloseDoorNow = true;

            Close();
        }
        #endregion

        #region event handler
        private void OnCountDownTimerTick(object sender, EventArgs e)
        {
            // The count is decremented before it is checked. Starting at 3, the ticks show 2 and
            // then 1, and the third tick closes the window. A start value of 0 or less closes on
            // the first tick.
            CountDownTime--;
            if (CountDownTime > 0)
            {
                CountDownTimeMsg = string.Format("{0}.", Utils.GetFormatedTimeInfo((double)CountDownTime, LocalizedUILibMsgResources.GetString("strTimeHour"), LocalizedUILibMsgResources.GetString("strTimeMinute"), LocalizedUILibMsgResources.GetString("strTimeSecond")));
                txbCountDownTime.Text = CountDownTimeMsg;
            }
            else
            {
                ExitAndCloseDoorNow();
            }
        }

        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            ExitAndCloseDoorNow();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Stopping the timer keeps later ticks from calling ExitAndCloseDoorNow again on a
            // window that is already closed.
            m_CountDownTimer.Stop();
            IsClosed = true;
        }
        #endregion
    }
}
