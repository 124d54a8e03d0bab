/*
 * Keeps one running instance of the widget and hides its windows while the Windows session is
 * locked or the machine suspends. The constructor takes a named system mutex and exits if that
 * mutex already exists. It then subscribes to session switch, display and power events. Lock and
 * suspend both lead to EnableTopMost(true), which records whether the preference window was shown
 * and hides it along with the main window. Unlock and resume lead to EnableTopMost(false), which
 * restores that window and shows the main one.
 */
using NLog;
using NLog.Targets;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows;

using Microsoft.Win32;

namespace OSDWidget
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, INotifyPropertyChanged
    {
        /// <summary>
        /// Class-wide NLog logger; the methods shown log through LogIt instead.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();


        public enum DWMWINDOWATTRIBUTE : int
        {
            /// <summary>
            /// Attribute id for DwmSetWindowAttribute that selects how the corners of a window are
            /// rounded.
            /// </summary>
            DWMWA_WINDOW_CORNER_PREFERENCE = 33
        }

        public enum DWM_WINDOW_CORNER_PREFERENCE : int
        {
            DWMWCP_DEFAULT = 0,
            DWMWCP_DONOTROUND = 1,
            DWMWCP_ROUND = 2,
            DWMWCP_ROUNDSMALL = 3
        }

        private bool _isPined;
        private bool _onMessageBox;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        private bool isSessionLock;

        /// <summary>
        /// Standard window message that asks a window to close, sent through PostMessage.
        /// </summary>
        private const int WM_CLOSE = 0x10;

        /// <summary>
        /// Kept in a field so the named mutex stays referenced for the life of the app, and later
        /// launches see it as existing.
        /// </summary>
        private System.Threading.Mutex mutex;

        // 이전 OSD 형태. True : visible, False : hidden
        bool OldState_IsVisible;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        // Import SetForegroundWindow
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        /// <summary>
        /// The corner preference is passed by reference, and cbAttribute must give its size in
        /// bytes.
        /// </summary>
        [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern long DwmSetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE attribute, ref DWM_WINDOW_CORNER_PREFERENCE pvAttribute, uint cbAttribute);

        /// <summary>
        /// Starts as unlock so the recorded reason reads as unlocked before any session event
        /// arrives.
        /// </summary>
        private SessionSwitchReason latestSessionEvent = SessionSwitchReason.SessionUnlock;

        public App()
        {
            this.mutex = new System.Threading.Mutex(false, "ObleTraOSDWidget", out var createdNew);
            // createdNew is false when another process already created a mutex with this name;
            // that case exits at once with code -1.
            if (!createdNew)
            {
                Environment.Exit(-1);
            }
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);

            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            LogIt.debug("PowerModeChanged: " + e.Mode.ToString());
            // Suspend hides the windows as a lock does, and Resume shows them as an unlock does;
            // other modes such as StatusChange are only logged.
            if (e.Mode == Microsoft.Win32.PowerModes.Suspend)
            {
                EnableTopMost(true);
            }
            else if (e.Mode == Microsoft.Win32.PowerModes.Resume)
            {
                EnableTopMost (false);
            }
            else
            {
                LogIt.debug("PowerModeChanged: No to do anything " + e.Mode.ToString());
                return;
            }
        }

        private static void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Console.WriteLine("Resolution Changed.");
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
        }

        // MainWindow 을 Visibility 를 숨기는 형태로 background 로 가는 것(0%) 을 방지하기 위해 둘다 Hidden 시킴
        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            //https://learn.microsoft.com/en-us/windows/win32/api/wtsapi32/ne-wtsapi32-wts_session_change

            latestSessionEvent = e.Reason;

            // Only lock and unlock change anything; other reasons, such as remote connect or
            // logoff, are stored in latestSessionEvent and logged but leave the windows alone.
            if (e.Reason == SessionSwitchReason.SessionLock)
            {
                isSessionLock = true;
                EnableTopMost(true);
            }
            else if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                isSessionLock = false;
                EnableTopMost(false);
            }

            LogIt.debug("SystemSessionEvent:" + latestSessionEvent.ToString() + " , isSessionLock: " + isSessionLock.ToString());

        }

        // True: PreferenceWindow & MainWindow Hidden False: OSD
        public void EnableTopMost(bool bLock)
        {
            // Assumes the MainWindow singleton exists before any session or power event fires.
            MainWindow mainWindow = OSDWidget.MainWindow.Instance;

            // Trace: lock with the preference window open saves true and hides both windows; a
            // suspend that follows skips the save because the main window is already hidden;
            // resume sets the preference window back to Visible and shows the main window; the
            // later unlock finds the main window visible and leaves the preference window as it
            // is.
            if (bLock == false)
            {
                // Restored only while the OSD is hidden, so a show with no earlier hide leaves the
                // settings window as the user has it.
                if (mainWindow.Visibility != Visibility.Visible)
                {
                    mainWindow.PreferenceWindow.Visibility = OldState_IsVisible ? Visibility.Visible : Visibility.Hidden;
                }
                mainWindow.Visibility = Visibility.Visible;
            }
            else
            {
                // Saved before hiding so unlock or resume can restore it, and only while the OSD is
                // still shown, so a second hide in a row (lock, then suspend) keeps the state the
                // first one saved.
                if (mainWindow.Visibility == Visibility.Visible)
                {
                    OldState_IsVisible = mainWindow.PreferenceWindow.IsVisible;
                }

                mainWindow.Visibility = Visibility.Hidden;
                mainWindow.PreferenceWindow.Visibility = Visibility.Hidden;
            }

            LogIt.debug("EnableTopMost PreferenceWindow state:" + mainWindow.PreferenceWindow.Visibility.ToString());
        }

        public void minimizeApp()
        {
            // Despite the name, this ends the whole process with exit code 0.
            Environment.Exit(0);
        }

        public static void SetTimeout(double interval, Action action)
        {
            // Each call makes its own timer, and Elapsed runs on a thread-pool thread, so an
            // action that touches windows must dispatch to the UI thread itself.
            var timer = new System.Timers.Timer(interval);
            timer.Elapsed += delegate (object sender, ElapsedEventArgs e)
            {
                // Disabling before the call makes the timer fire once; for example,
                // SetTimeout(500, f) calls f about 500 ms later and not again.
                timer.Enabled = false;
                action();
            };
            timer.Enabled = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            // Skips raising the event when nothing has subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            }
        }
    }
}
