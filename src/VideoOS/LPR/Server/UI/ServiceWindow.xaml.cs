/*
 * Hosts an LPRService in a WPF window whose single button starts or stops it and shows live log
 * output. The _lprService field is the shared state: null means no service, non-null means a
 * service is running or being started or stopped. Each click disables the button and runs the
 * start or stop on a background task. The task's continuation marshals back through the Dispatcher
 * to re-enable the button, clear the field when appropriate, and relabel the button. FileLogger
 * events are appended to a text box that is trimmed so it cannot grow without limit.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using VideoOS.LPR.Server.Log;

namespace VideoOS.LPR.Server.UI
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Only one instances of the class should be created in the application livecycle.")]
    public partial class ServiceWindow : Window
    {
        #region Private fields

        /// <summary>
        /// Both the click handler branch and the button label are chosen by whether this is null.
        /// </summary>
        private LPRService _lprService;

        #endregion


        #region Constructor

        public ServiceWindow()
        {
            InitializeComponent();
        }

        #endregion


        #region UI events

        private void _startStopServiceButton_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until a completion method re-enables it on the UI thread,
            // so a second click cannot start or stop while an operation is still running.
            _startStopServiceButton.IsEnabled = false;

            if (_lprService == null)
            {
                // The field is set before the task starts, so closing the window during startup
                // still finds and stops this instance.
                _lprService = new LPRService();
                var startServiceTask = new System.Threading.Tasks.Task(() => StartServiceTask(_lprService));
                startServiceTask
                    .ContinueWith((tsk) => StartServiceTaskComplete());
                startServiceTask.Start();
            }
            else
            {
                var stopServiceTask = new System.Threading.Tasks.Task(() => StopServiceTask(_lprService));
                stopServiceTask
                    .ContinueWith((tsk) => StopServiceTaskComplete());
                stopServiceTask.Start();
            }
        }

        private void _clearButton_Click(object sender, RoutedEventArgs e)
        {
            _logTextBox.Text = string.Empty;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The event may be raised off the UI thread, which is why the handler goes through the
            // Dispatcher.
            FileLogger.LogOccurred += FileLogger_LogOccurred;
            UpdateStartStopServiceButtonText();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(_lprService != null)
            {
                // Runs synchronously on the UI thread, so closing waits for the stop to finish.
                _lprService.StopService();
                _lprService = null;
            }
        }

        private void FileLogger_LogOccurred(object sender, FileLogger.LogEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action( () =>
                {
                    _logTextBox.Text += "## " + e.LogMessage.LogLevel + " ## " + e.LogMessage + "\n";
                    // Trimming keeps only the last 80000 characters once the text passes 100000.
                    // For example, 100050 characters drops the first 20050. The 20000-character
                    // slack means a trim does not happen on every message.
                    if (_logTextBox.Text.Length > 100000)
                    {
                        _logTextBox.Text = _logTextBox.Text.Substring(_logTextBox.Text.Length - 80000);
                    }

                    if (_scrollToBottomCheckBox.IsChecked.GetValueOrDefault())
                    {
                        _logScrollViewer.ScrollToBottom();
                    }
                }));
        }

        #endregion


        #region Task executed for each start/stop operation

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
        public static void StartServiceTask(LPRService service)
        {
            try
            {
                service.StartService();
            }
            catch (Exception e)
            {
                // Any startup exception is swallowed and only logged when a logger exists, so
                // StartServiceTaskComplete decides the outcome from IsRunning.
                if (LPRService.FileLogger != null)
                {
                    LPRService.FileLogger.LogInfo("Unknown error occurred during service startup. " + e);
                }
            }
        }

        public void StartServiceTaskComplete()
        {
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    _startStopServiceButton.IsEnabled = true;

                    // A failed start leaves the service not running, so the field is cleared and
                    // the button offers "Start Service" again. Closing the window may have cleared it already.
                    if (_lprService != null && !_lprService.IsRunning)
                    {
                        _lprService = null;
                    }

                    UpdateStartStopServiceButtonText();
                }));
        }

        public static void StopServiceTask(LPRService service)
        {
            service.StopService();
        }

        public void StopServiceTaskComplete()
        {
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    _startStopServiceButton.IsEnabled = true;
                    // The field is cleared even if the stop failed, so the next click creates a
                    // new service.
                    _lprService = null;

                    UpdateStartStopServiceButtonText();
                }));
        }

        private void UpdateStartStopServiceButtonText()
        {
            if(_lprService == null)
            {
                _startStopServiceButton.Content = "Start Service";
            }
            else
            {
                _startStopServiceButton.Content = "Stop Service";
            }
        }

        #endregion
    }
}
