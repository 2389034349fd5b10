using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using VideoOS.LPR.Server.TrayController.Resources;
using VideoOS.LPR.Server.TrayController.UI;
using VideoOS.LPR.Common.UI;
using VideoOS.LPR.Common.UI.LPRServiceStatus;
using VideoOS.LPR.Common.WCF.DataContracts;
using System.Globalization;
using VideoOS.Configuration;

namespace VideoOS.LPR.Server.TrayController
{
    /// <summary>
    /// Klass som hanterar tray-ikonen och dess kontext-meny.
    /// </summary>

    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Only one instances of the class should be created in the application livecycle.")]
    internal class TrayController
    {
        /// <summary>
        /// Ikon, menyer och menyelement
        /// </summary>
        private NotifyIcon _notifyIcon;
        /// <summary>
        /// The menu items are kept as fields because UpdateNotifyIcon toggles their Enabled and
        /// DefaultItem flags on every status change.
        /// </summary>
        private ContextMenu _contextMenu;
        private MenuItem _startServiceMenuItem;
        private MenuItem _stopServiceMenuItem;
        private MenuItem _showStatusMenuItem;
        private MenuItem _changeSettingsMenuItem;
        private MenuItem _showLogFileMenuItem;
        private MenuItem _showAboutMenuItem;
        private MenuItem _exitMenuItem;

        /// <summary>
        /// Ikoner - decodas bara en gång i applikatinen livscykel
        /// </summary>
        private Icon _indeterminateIcon;
        private Icon _runningIcon;
        private Icon _startingIcon;
        private Icon _stoppedIcon;
        private Icon _stoppingIcon;
        private Icon _errorIcon;
        private Icon _warningIcon;

        /// <summary>
        /// Referens till Program-objektet, så att ett anrop kan göras till dess Exit()-metod
        /// </summary>
        private Program _program;

        /// <summary>
        /// Referens till LogForm-objektet, så att instans-objektet kan öppnas om det inte redan är öppet
        /// (instnsen stängs ned av OS så fort normal User32-ujtrullning av Windows:set startas).
        /// </summary>
        private LogForm _logForm;

        /// <summary>
        /// Referens till AboutBox-objektet, så att instans-objektet kan öppnas om det inte redan är öppet
        /// (instnsen stängs ned av OS så fort normal User32-ujtrullning av Windows:set startas).
        /// </summary>
        private AboutBox _aboutBoxForm;

        /// <summary>
        /// Set only by UpdateNotifyIcon and true only while the service is reported as Stopped;
        /// every other status clears it.
        /// </summary>
        private bool _allowChangeSettings;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="program">En referens till program-objektet som används som anropsadress för Exit</param>
        public TrayController(Program program)
        {
            // Held only so the Exit menu item can call back into Program.Exit.
            _program = program;

            // Hämta de olika ikonerna
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The indeterminate, error and warning states reuse the stopping and starting images,
            // so several fields hold separate Icon objects decoded from the same resource.
            _indeterminateIcon = new Icon(assembly.GetManifestResourceStream("VideoOS.LPR.Server.TrayController.Resources.LPR_server_stopping_16x16.ico"));
            _runningIcon = new Icon(assembly.GetManifestResourceStream("VideoOS.LPR.Server.TrayController.Resources.LPR_server_started_16x16.ico"));
            _startingIcon = new Icon(assembly.GetManifestResourceStream("VideoOS.LPR.Server.TrayController.Resources.LPR_server_starting_16x16.ico"));
            _stoppedIcon = new Icon(assembly.GetManifestResourceStream("VideoOS.LPR.Server.TrayController.Resources.LPR_server_stopped_16x16.ico"));
            _stoppingIcon = new Icon(assembly.GetManifestResourceStream("VideoOS.LPR.Server.TrayController.Resources.LPR_server_stopping_16x16.ico"));
            _errorIcon = new Icon(assembly.GetManifestResourceStream("VideoOS.LPR.Server.TrayController.Resources.LPR_server_stopping_16x16.ico"));
            _warningIcon = new Icon(assembly.GetManifestResourceStream("VideoOS.LPR.Server.TrayController.Resources.LPR_server_starting_16x16.ico"));

            // Skapa meny-elemente, koppla dem till Click-händelser
            _startServiceMenuItem = new MenuItem(Strings.MenuItemStartService, new EventHandler(OnMenuItemStartService));
            _stopServiceMenuItem = new MenuItem(Strings.MenuItemStopService, new EventHandler(OnMenuItemStopService));
            _showStatusMenuItem = new MenuItem(Strings.MenuItemShowStatus, new EventHandler(OnMenuItemShowStatus));
            _showLogFileMenuItem = new MenuItem(Strings.MenuItemShowLogFile, new EventHandler(OnMenuItemShowLogFile));
            _changeSettingsMenuItem = new MenuItem(Strings.MenuItemChangeSettings, new EventHandler(OnMenuItemChangeSettings));
            _showAboutMenuItem = new MenuItem(Strings.MenuItemShowAbout, new EventHandler(OnMenuItemShowAbout));
            // The product name is passed as a format argument, so the localized Exit text must
            // contain a {0} placeholder.
            _exitMenuItem = new MenuItem(string.Format(CultureInfo.CurrentCulture, Strings.MenuItemExit, ProductInfo.ShortProductName), new EventHandler(OnMenuItemExit));

            // Skapa kontext.menyn för tray-ikonen
            _contextMenu = new ContextMenu();
            _contextMenu.MenuItems.Add(_startServiceMenuItem);
            _contextMenu.MenuItems.Add(_stopServiceMenuItem);
            _contextMenu.MenuItems.Add("-");
            _contextMenu.MenuItems.Add(_showStatusMenuItem);
            _contextMenu.MenuItems.Add(_showLogFileMenuItem);
            _contextMenu.MenuItems.Add("-");
            _contextMenu.MenuItems.Add(_changeSettingsMenuItem);
            _contextMenu.MenuItems.Add("-");
            _contextMenu.MenuItems.Add(_showAboutMenuItem);
            _contextMenu.MenuItems.Add("-");
            _contextMenu.MenuItems.Add(_exitMenuItem);

            // Skapa ikonen och visa den
            _notifyIcon = new NotifyIcon();
            // The icon stays hidden until the context menu and double-click handler are attached,
            // so it never appears without its menu.
            _notifyIcon.Visible = false;
            _notifyIcon.ContextMenu = _contextMenu;
            _notifyIcon.DoubleClick += new EventHandler(OnNotifyIconDoubleClick);
            _notifyIcon.Visible = true;

            // Uppdatera ikonen och associerat beteende
            UpdateNotifyIcon(ServiceStatus.Indeterminate, null);
        }

        #region Updating the Notify Icon

        /// <summary>
        /// Metoden används för att via programrutinerna ställa in status för LPR-tjänsten.
        /// </summary>
        /// <param name="serviceExternalStatus">Tjänstens externa status (eller om man inte hunnit uttrulla tjänsten alls)</param>
        /// <param name="serviceInternalStatus">Tjänstens interna status</param>
        internal void SetServiceStatus(ServiceStatus serviceExternalStatus, GetStatusResp serviceInternalStatus)
        {
            // The enabled state of the status item is read right after the icon update, so it
            // reflects the new status; while the service is not running, an open status dialog is
            // closed rather than left showing stale data.
            UpdateNotifyIcon(serviceExternalStatus, serviceInternalStatus);
            if (_showStatusMenuItem.Enabled)
            {
                StatusDialog.SetStatus(serviceInternalStatus);
            }
            else
            {
                StatusDialog.CloseStatusDialog();
            }
        }

        /// <summary>
        /// Stäng-metoden används som avslut av programmet.
        /// </summary>
        internal void Close()
        {
            // Stäng forms som kan vara öppna
            if (_logForm != null) _logForm.Close();
            // Close runs only while the form has not been disposed, so calling it on a form the
            // user already closed is a no-op.
            if (_aboutBoxForm != null) _aboutBoxForm.Close();

            // Stäng nu även öppna dialogrutor
            StatusDialog.CloseStatusDialog();
            SettingsDialog.CloseSettingsDialog();

            // Stäng ned tray-icon-ikonen
            _notifyIcon.Dispose();
        }

        #endregion

        #region NotifyIcon events

        /// <summary>
        /// Hantering av dubbelklick på tray-ikonen
        /// </summary>
        private void OnNotifyIconDoubleClick(object sender, EventArgs e)
        {
            // Öppna upp status, eller visa "About Box" om tjänsten inte är igång
            if (_showStatusMenuItem.Enabled)
            {
                // The status item is enabled only while the service is Running, so a double-click
                // opens the status view then and the about box in every other state.
                OnMenuItemShowStatus(null, null);
            }
            else
            {
                OnMenuItemShowAbout(null, null);
            }
        }

        #endregion

        #region Menu item-hantering

        /// <summary>
        /// StartService-menyalternativet har valts.
        /// </summary>
        /// <param name="sender">Vem har raiseat eventet</param>
        /// <param name="e">Eventtypen</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
        private void OnMenuItemStartService(object sender, EventArgs e)
        {
            // Stäng ned dialogrutan som redigerar tjänsteinställningar om den är igång
            SettingsDialog.CloseSettingsDialog();

            // Anropa STARTSERVICE-argumentet i programmet (som själv köper ja eller nej)
            try
            {
                // Skapa en process och sätt programnamnet
                System.Diagnostics.Process program = new System.Diagnostics.Process();
                // Relaunches this same executable, so the elevated copy handles the -startservice
                // switch itself and this process needs no admin rights.
                program.StartInfo.FileName = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;

                // Använd samma argument som programstarten använder
                program.StartInfo.Arguments = "-startservice";

                // Starta som ny process med förhöjda rättigheter.
                // Med UseShellExecute = true och Verb = "runas" kan UAC visa sin dialog för användaren
                program.StartInfo.UseShellExecute = true;
                // With shell execution, the "runas" verb makes Windows request elevation through
                // UAC; declining it throws, and the empty catch drops that case.
                program.StartInfo.Verb = "runas";

                // Starta programmet som komandoradsargumentet modifierat
                program.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// StopService-menyalternativet har valts.
        /// </summary>
        /// <param name="sender">Vem har raiseat eventet</param>
        /// <param name="e">Eventtypen</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
        private void OnMenuItemStopService(object sender, EventArgs e)
        {
            // Anropa STOPSERVICE-argumentet i programmet
            try
            {
                // Skapa en process och sätt programnamnet
                System.Diagnostics.Process program = new System.Diagnostics.Process();
                // Same relaunch as for starting, but with -stopservice. No wait is done here; the
                // new state shows when the next status arrives.
                program.StartInfo.FileName = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;

                // Använd samma argument som programstarten använder
                program.StartInfo.Arguments = "-stopservice";

                // Starta som ny process med förhöjda rättigheter.
                // Med UseShellExecute = true och Verb = "runas" kan UAC visa sin dialog för användaren
                program.StartInfo.UseShellExecute = true;
                program.StartInfo.Verb = "runas";

                // Starta programmet som komandoradsargumentet modifierat
                program.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// ShowStatus-menyalternativet har valts, starta upp dialogrutan som visar status
        /// </summary>
        /// <param name="sender">Vem har raiseat eventet</param>
        /// <param name="e">Eventtypen</param>
        private void OnMenuItemShowStatus(object sender, EventArgs e)
        {
            StatusDialog.ShowStatusDialog();
        }

        /// <summary>
        /// ChangeSettings-menyalternativet har valts.
        /// </summary>
        /// <param name="sender">Vem har raiseat eventet</param>
        /// <param name="e">Eventtypen</param>
        private void OnMenuItemChangeSettings(object sender, EventArgs e)
        {
            // Changing settings is refused unless the latest status was Stopped.
            if (!_allowChangeSettings)
            {
                MessageBox.Show(Strings.MsgChangeSettingsRequiresServiceToBeStopped, Strings.MsgChangeSettingsRequiresServiceToBeStoppedCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                return;
            }

            SettingsDialog.ShowSettingsDialog();
        }

        /// <summary>
        /// ShowLogFile-menyalternativet har valts.
        /// </summary>
        /// <param name="sender">Vem har raiseat eventet</param>
        /// <param name="e">Eventtypen</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
        private void OnMenuItemShowLogFile(object sender, EventArgs e)
        {
            try
            {
                // Plocka fram LogForm-formen om den inte redan finns
                if (_logForm == null || _logForm.IsDisposed)
                {
                    _logForm = new LogForm();
                    // A fresh form is created once the previous one has been closed and disposed,
                    // because a disposed form cannot be shown again.
                    _logForm.Show();
                }
                else
                {
                    // Make sure the form is shown (not minimized) and in front
                    if (_logForm.WindowState == FormWindowState.Minimized)
                    {
                        _logForm.WindowState = FormWindowState.Normal;
                    }
                    _logForm.Activate();
                }
            }
            catch (Exception)
            {
                // On any failure the reference is dropped so the next click builds a new form
                // instead of reusing a broken one.
                _logForm = null;
            }
        }

        /// <summary>
        /// ShowAbout-menyalternativet har valts.
        /// </summary>
        /// <param name="sender">Vem har raiseat eventet</param>
        /// <param name="e">Eventtypen</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
        private void OnMenuItemShowAbout(object sender, EventArgs e)
        {
            try
            {
                // Plocka fram AboutBox-formen om den inte redan finns
                if (_aboutBoxForm == null || _aboutBoxForm.IsDisposed)
                {
                    _aboutBoxForm = new AboutBox();

                    // Call this after the forms constructor, this will initialize the data in the form
                    _aboutBoxForm.Init();
                    _aboutBoxForm.Show();
                }
                else
                {
                    // Make sure the form is shown (not minimized) and in front
                    if (_aboutBoxForm.WindowState == FormWindowState.Minimized)
                    {
                        _aboutBoxForm.WindowState = FormWindowState.Normal;
                    }
                    _aboutBoxForm.Activate();
                }
            }
            catch (Exception)
            {
                // Same as for the log form: a failed create or activate resets the field for the
                // next try.
                _aboutBoxForm = null;
            }
        }

        /// <summary>
        /// Exit-menyalternativet har valts.
        /// </summary>
        /// <param name="sender">Vem har raiseat eventet</param>
        /// <param name="e">Eventtypen</param>
        private void OnMenuItemExit(object sender, EventArgs e)
        {
            _program.Exit();
        }

        #endregion

        #region Utility functions

        /// <summary>
        /// Sätter status i klienten baserad på viss status från servern
        /// </summary>
        /// <param name="serviceExternalStatus">Tjänstens externa status</param>
        /// <param name="serviceInternalStatus">Tjänstens interna status</param>
        private void UpdateNotifyIcon(ServiceStatus serviceExternalStatus, GetStatusResp serviceInternalStatus)
        {
            // Cleared up front so only the Stopped branch grants settings changes, including the
            // default branch for unknown values.
            _allowChangeSettings = false;

            Icon icon;
            string statusText;
            bool menuStartVisible;
            bool menuStopVisible;
            bool menuStatusVisible;
            switch (serviceExternalStatus)
            {
                case ServiceStatus.Indeterminate:
                default:
                    icon = _indeterminateIcon;
                    statusText = Strings.TrayIconServiceStatusIndeterminate;
                    menuStartVisible = false;
                    menuStopVisible = false;
                    menuStatusVisible = false;
                    break;

                case ServiceStatus.Running:
                    {
                        // Error is checked before Warning, so a status with both flags shows the
                        // error icon and the helper's text.
                        LPRServiceStatusHelper lpr = new LPRServiceStatusHelper(serviceInternalStatus, CultureInfo.CurrentUICulture);
                        if (lpr.Error)
                        {
                            icon = _errorIcon;
                            statusText = lpr.StatusText;
                        }
                        else if (lpr.Warning)
                        {
                            icon = _warningIcon;
                            statusText = lpr.StatusText;
                        }
                        else
                        {
                            icon = _runningIcon;
                            statusText = Strings.TrayIconServiceStatusRunning;
                        }
                    }
                    menuStartVisible = false;
                    menuStopVisible = true;
                    menuStatusVisible = true;
                    break;

                case ServiceStatus.Stopped:
                    icon = _stoppedIcon;
                    statusText = Strings.TrayIconServiceStatusStopped;
                    menuStartVisible = true;
                    menuStopVisible = false;
                    menuStatusVisible = false;
                    _allowChangeSettings = true;
                    break;

                case ServiceStatus.StartPending:
                    icon = _startingIcon;
                    statusText = Strings.TrayIconServiceStatusStartPending;
                    menuStartVisible = false;
                    menuStopVisible = false;
                    menuStatusVisible = false;
                    break;

                case ServiceStatus.StopPending:
                    icon = _stoppingIcon;
                    statusText = Strings.TrayIconServiceStatusStopPending;
                    menuStartVisible = false;
                    menuStopVisible = false;
                    menuStatusVisible = false;
                    break;
            }

            string text = string.Format(CultureInfo.CurrentCulture, Strings.TrayIconToolTipStatus, ProductInfo.ShortProductName, statusText);
            // The tray tooltip text is limited to 63 characters; longer text is cut, for example a
            // 90-character status keeps its first 63.
            if (text.Length > 63)
            {
                text = text.Substring(0, 63);
            }

            _notifyIcon.Icon = icon;
            _notifyIcon.Text = text;
            _startServiceMenuItem.Enabled = menuStartVisible;
            _stopServiceMenuItem.Enabled = menuStopVisible;
            _showStatusMenuItem.Enabled = menuStatusVisible;

            // Exactly one of About or Status is the bold default item, matching what a
            // double-click opens.
            _showAboutMenuItem.DefaultItem = !menuStatusVisible;
            _showStatusMenuItem.DefaultItem = menuStatusVisible;
        }

        #endregion
    }
}
