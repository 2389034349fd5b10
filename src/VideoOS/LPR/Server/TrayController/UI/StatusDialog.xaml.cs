using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using VideoOS.LPR.Server.TrayController.UI.Resources;
using VideoOS.LPR.Common.UI.LPRServiceStatus;
using VideoOS.LPR.Common.WCF.DataContracts;

namespace VideoOS.LPR.Server.TrayController.UI
{
    /// <summary>
    /// Interaction logic for StatusDialog.xaml
    /// </summary>
    public partial class StatusDialog : Window
    {
        #region Public functions (supported)

        /// <summary>
        /// Metoden används för att öppna upp dialogen med tjänstestatus.
        /// </summary>
        public static void ShowStatusDialog()
        {
            // Only one status dialog exists at a time; a repeat request activates the open one.
            if (_statusDialog == null)
            {
                // Skapa och öppna fönstret
                _statusDialog = new StatusDialog();
                // Resetting the static field on Closed lets SetStatus and CloseStatusDialog treat
                // null as no open dialog.
                _statusDialog.Closed += new EventHandler(_statusDialog_Closed);
                _statusDialog.Show();
            }
            else
            {
                _statusDialog.Activate();
            }
        }

        #endregion

        #region Public functions (unsupported, but needed by the TrayController class)

        /// <summary>
        /// Metoden används för att stänga ned dialogen med tjänstestatus.
        /// </summary>
        internal static void CloseStatusDialog()
        {
            if (_statusDialog != null)
            {
                _statusDialog.Close();
            }
        }

        /// <summary>
        /// Metoden används för att uppdatera status i en eventuellt öppen dialogruta med tjänstestatus.
        /// </summary>
        /// <param name="status">Statusobjektet som ska visas nu</param>
        internal static void SetStatus(GetStatusResp status)
        {
            if (_statusDialog != null)
            {
                // Calls through the property setter so the stored status is also pushed into the
                // view when the window is loaded.
                _statusDialog.Status = status;
            }
        }
        #endregion

        /// <summary>
        /// Instansen av statusdialogrutan (null === ingen instans finns)
        /// </summary>
        private static StatusDialog _statusDialog;

        /// <summary>
        /// Event som manipulerar objektvariabeln _statusDialog (för att hålla koll på om objektet R igång eller ej)
        /// </summary>
        private static void _statusDialog_Closed(object sender, EventArgs e)
        {
            _statusDialog = null;
        }

        private GetStatusResp _status;
        /// <summary>
        /// The last status is kept even before loading, so Window_Loaded can show it once the
        /// controls exist.
        /// </summary>
        protected GetStatusResp Status
        {
            // Set-metoden uppdaterar statusbilden om dialogrutan är öppen
            set { _status = value; UpdateUI(); }
            get { return _status; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public StatusDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event som hanterar anvndarens stäng-knapp-val.
        /// </summary>
        /// <param name="sender">Vilket objekt som har raiseat event</param>
        /// <param name="e">Event som sker när stäng-kontrollen (Stäng-knappen) trycktes ned</param>
        private void _closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Stäng formuläret
            Close();
        }

        /// <summary>
        /// Event som raiseas när dialogrutan har laddats (för att visa den nuvarande statusen).
        /// </summary>
        /// <param name="sender">Vilket objekt som har raiseat event</param>
        /// <param name="e">Event som sker när dialogrutan har skapats klart</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Uppdatera statusen i dialogrutan med ev. ny statusinformation
            UpdateUI();
        }

        /// <summary>
        /// Uppdatera status under dialogrutans problem/information-avsnitt
        /// </summary>
        private void UpdateUI()
        {
            // if the dialog isn't loaded, just return
            if (!IsLoaded)
            {
                // Before Loaded the user control is not ready; the stored status is applied later
                // by Window_Loaded.
                return;
            }

            // Update the Status view
            _serviceStatusUserControl.Status = _status;
        }
    }
}
