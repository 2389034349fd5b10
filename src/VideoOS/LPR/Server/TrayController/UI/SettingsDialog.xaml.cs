using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Forms.Integration;
using VideoOS.LPR.Server.TrayController.UI.Resources;
using VideoOS.LPR.Common.Config;

namespace VideoOS.LPR.Server.TrayController.UI
{
    /// <summary>
    /// Interaction logic for SettingsDialog.xaml
    /// </summary>
    public partial class SettingsDialog : Window
    {
        #region Public functions (supported)

        /// <summary>
        /// Metoden används för att öppna upp dialogen med tjänsteinställningarna.
        /// </summary>
        public static void ShowSettingsDialog()
        {
            // At most one settings dialog exists at a time; a second request only brings the open
            // one forward.
            if (_settingsDialog == null)
            {
                // Skapa och öppna fönstret
                _settingsDialog = new SettingsDialog();

                // This call is required to make the modeless Dialog handle keyboard events (Esc and Return used to close/open Help) - http://support.microsoft.com/kb/304906
                ElementHost.EnableModelessKeyboardInterop(_settingsDialog);

                // The Closed handler resets the static field, so after closing, the next show
                // creates a new window.
                _settingsDialog.Closed += new EventHandler(_settingsDialog_Closed);
                _settingsDialog.Show();
            }
            else
            {
                _settingsDialog.Activate();
            }
        }

        #endregion

        #region Public functions (unsupported, but needed by the TrayController class)

        /// <summary>
        /// Metoden används för att stänga ned dialogen med tjänsteinställningarna.
        /// </summary>
        internal static void CloseSettingsDialog()
        {
            // Safe to call when nothing is open; the field is null then and nothing happens.
            if (_settingsDialog != null)
            {
                _settingsDialog.Close();
            }
        }
        #endregion

        /// <summary>
        /// Instansen av inställningsdialogrutan (null === ingen instans finns)
        /// </summary>
        private static SettingsDialog _settingsDialog;

        /// <summary>
        /// Event som manipulerar objektvariabeln _settingsDialog (för att hålla koll på om objektet R igång eller ej)
        /// </summary>
        private static void _settingsDialog_Closed(object sender, EventArgs e)
        {
            _settingsDialog = null;
        }

        /// <summary>
        /// Contructor.
        /// </summary>
        public SettingsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event som raiseas när dialogrutan har laddats (för att visa de nuvarande inställningarna).
        /// </summary>
        /// <param name="sender">Vilket objekt som har raiseat event</param>
        /// <param name="e">Event som sker när dialogrutan har skapats klart</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _addressTextBox.Text = LPRServerRegistryHelper.GetAddressPart(LPRServerRegistryHelper.ServerUri);
            // The port is written with the invariant culture, matching how _okButton_Click parses
            // it back.
            _portTextBox.Text = LPRServerRegistryHelper.GetPortPart(LPRServerRegistryHelper.ServerUri).ToString(CultureInfo.InvariantCulture);
            _userNameTextBox.Text = LPRServerRegistryHelper.ServerUserName;
            _passwordPasswordBox.Password = LPRServerRegistryHelper.ServerPassword;
        }

        /// <summary>
        /// Event som tas emot när användaren stänger ned dialogrutan med sina nya adress-/portinställningar.
        /// </summary>
        /// <param name="sender">Vilket objekt som har raiseat event</param>
        /// <param name="e">Event som sker när stäng-kontrollen (OK-knappen) trycktes ned</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void _okButton_Click(object sender, RoutedEventArgs e)
        {
            // Försök att parsa strängarna från dialogrutan
            string address = _addressTextBox.Text;
            // TryParse accepts any integer including zero, negatives and values above 65535;
            // out-of-range ports only surface as a failure when the Uri is built.
            int port;

            // Försök att parsa porten (endast giltiga tecken)
            if (!Int32.TryParse(_portTextBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
            {
                System.Windows.Forms.MessageBox.Show(Strings.InvalidPortMessage, Strings.InvalidPortCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                return;
            }

            // Försök att skapa serverns bas URI med de angivna parametrarna, dvs. http://<address>:<port>
            Uri uri;
            try
            {
                // Building the Uri checks the host and port together; an empty or malformed
                // address throws and shows the address error instead of saving.
                uri = new Uri("http://" + address + ":" + port);
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show(Strings.InvalidAddressMessage, Strings.InvalidAddressCaption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                return;
            }

            // Uppdatera inställningarna
            LPRServerRegistryHelper.UpdateServerInfo(uri, _userNameTextBox.Text, _passwordPasswordBox.Password);

            // Stäng formuläret nu när koden i formuläret är korrekt
            Close();
        }

        /// <summary>
        /// Even som hanterar anvndarens avbryt-knapp-val.
        /// </summary>
        /// <param name="sender">Vilket objekt som har raiseat event</param>
        /// <param name="e">Event som sker när stäng-kontrollen (Avbryt-knappen) trycktes ned</param>
        private void _cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Stäng formuläret eftersom dessa inställningar inte ska igenom
            Close();
        }
    }
}
