using System;
using Microsoft.Win32;
using LPRServerCustomUIWizardPage;

namespace VideoOS.LPR.Common.Config
{
    /// <summary>
    /// The LPR server's settings in the registry: its id and how it reaches the management server. The
    /// password is stored encrypted. A missing value gives a default that points at this machine.
    /// </summary>
    public static class LPRServerRegistryHelper
    {
        private const string KeyPath = @"SOFTWARE\VideoOS\LPR\Server";
        private const string DefaultServerUri = "http://localhost:80/";

        /// <summary>
        /// Id of this LPR server, as a Guid string. A missing id is created once and stored.
        /// </summary>
        public static string LPRServerId
        {
            get
            {
                string id = ReadValue("LPRServerId");
                Guid guid;
                if (!Guid.TryParse(id, out guid))
                {
                    id = Guid.NewGuid().ToString();
                    WriteValue("LPRServerId", id);
                }
                return id;
            }
        }

        /// <summary>Base URI of the management server.</summary>
        public static Uri ServerUri
        {
            get
            {
                Uri uri;
                if (!Uri.TryCreate(ReadValue("ServerUri"), UriKind.Absolute, out uri))
                {
                    uri = new Uri(DefaultServerUri);
                }
                return uri;
            }
        }

        public static string ServerUserName
        {
            get { return ReadValue("ServerUserName") ?? string.Empty; }
        }

        /// <summary>The decrypted password; empty when none is stored or it cannot be decrypted.</summary>
        public static string ServerPassword
        {
            get
            {
                string encrypted = ReadValue("ServerPassword");
                if (string.IsNullOrEmpty(encrypted))
                {
                    return string.Empty;
                }
                try
                {
                    return EncryptionHelper.DecryptValue(encrypted);
                }
                catch (FormatException)
                {
                    return string.Empty;
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>True when the user is an Active Directory user, false for a basic user.</summary>
        public static bool ServerADUser
        {
            get
            {
                bool adUser;
                return bool.TryParse(ReadValue("ServerADUser"), out adUser) && adUser;
            }
        }

        public static string GetAddressPart(Uri uri)
        {
            return uri.Host;
        }

        public static int GetPortPart(Uri uri)
        {
            return uri.Port;
        }

        /// <summary>Stores the management server URI and credentials; the password is encrypted.</summary>
        public static void UpdateServerInfo(Uri serverUri, string userName, string password)
        {
            WriteValue("ServerUri", serverUri.ToString());
            WriteValue("ServerUserName", userName ?? string.Empty);
            WriteValue("ServerPassword", EncryptionHelper.EncryptValue(password ?? string.Empty));
        }

        private static string ReadValue(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath))
            {
                return key == null ? null : key.GetValue(name) as string;
            }
        }

        private static void WriteValue(string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath))
            {
                key.SetValue(name, value);
            }
        }
    }
}
