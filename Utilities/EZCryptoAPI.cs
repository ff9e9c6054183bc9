using System;
using System.Collections;
using System.Text;
using Microsoft.Win32;
using Utilities;

namespace EZCrypto
{
    /// <summary>
    /// The installer's crypto helpers under the name the library and the setup program use, with
    /// the logon module's settings. The settings are values (no subkeys) of
    /// HKLM\Software\ZenroLiaLogon, the key EZGinaRegistryHelper.UnInstallEZGina removes.
    /// </summary>
    public class EZCryptoAPI : EZSetup.ManagedCryptoAPI
    {
        public const string EZGinaRegistrySubkey = "Software\\ZenroLiaLogon";
        public const string EZGinaUserDataValue = "UserData_";
        /// <summary>
        /// The trial account's e-mail token as the trial key carries it (Base64).
        /// </summary>
        public const string EZGinaTrialAccount = "RVpHaW5hVHJpYWxLZXlARVotUHJpdmFjeS5uZXQ=";
        public const int EZGinaTrialDays = 30;

        private static string GetEZGinaValue(string name, string defaultValue)
        {
            using (RegistryKey settings = Registry.LocalMachine.OpenSubKey(EZGinaRegistrySubkey))
            {
                object value = (settings == null) ? null : settings.GetValue(name);
                return (value == null) ? defaultValue : value.ToString();
            }
        }

        private static void SetEZGinaValue(string name, string value)
        {
            using (RegistryKey settings = Registry.LocalMachine.CreateSubKey(EZGinaRegistrySubkey))
            {
                settings.SetValue(name, value);
            }
        }

        /// <summary>
        /// The licence check: the key must carry a signature that verifies under the vendor's
        /// public key, in either form CryptoSafeData.ApplyActivationKey reads. The HMAC is
        /// derived from the verified key; it is empty and isTrial false when the check fails.
        /// </summary>
        public static bool CheckEZGinaActivationKey(string key, out string hmac, out bool isTrial)
        {
            CryptoSafeData keyCheck = new CryptoSafeData();
            bool valid = keyCheck.ApplyActivationKey(key);

            isTrial = valid && keyCheck.Registered_Email == EZGinaTrialAccount;
            hmac = valid ? HashToHexString(SHA1HMAC(keyCheck.Registered_Signature, keyCheck.Registered_Email)) : "";
            return valid;
        }

        public static void SetGinaTrialDate(string date)
        {
            SetEZGinaValue("TrialDate", date);
        }

        /// <summary>
        /// Stores the trial start and the last running date, encrypted under the key's HMAC.
        /// </summary>
        public static void UpdateEZGinaRunningDate(string hmac, string start, string running)
        {
            byte[] dates = new RijndaelCrypto().Encrypt(StringToByte(start + "\\" + running), StringToByte(hmac));
            SetEZGinaValue("RunningDate", Base64Encode(dates));
        }

        /// <summary>
        /// Days left of the trial from the stored trial date, 0 once it has run out (or cannot be
        /// read), -1 when no trial date is stored.
        /// </summary>
        public static int GetEZGinaTrialPeriod()
        {
            string trialDate = GetEZGinaValue("TrialDate", "");
            if (trialDate == String.Empty)
                return -1;

            DateTime start;
            if (!DateTime.TryParse(trialDate, out start))
                return 0;

            return Math.Max(0, EZGinaTrialDays - (DateTime.Now - start).Days);
        }

        /// <summary>
        /// Keeps the option in the product's key and sets Windows' own DisableCAD where that
        /// family reads it: Winlogon on XP, Policies\System on Vista/7.
        /// </summary>
        public static void SetEZGinaCtrlAltDelOption(bool required, bool isWin7)
        {
            SetEZGinaValue("CtrlAltDel", required ? "1" : "0");

            string windowsKey = isWin7 ? "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System" : EZGinaRegistryHelper.ginaRegistrySubkey;
            using (RegistryKey cadKey = Registry.LocalMachine.CreateSubKey(windowsKey))
            {
                cadKey.SetValue("DisableCAD", required ? 0 : 1, RegistryValueKind.DWord);
            }
        }

        public static bool GetEZGinaCtrlAltDelOption()
        {
            return GetEZGinaValue("CtrlAltDel", "1") == "1";
        }

        public static void SetEZGinaLanguage(string language)
        {
            SetEZGinaValue("Language", language);
        }

        public static string GetEZGinaLanguage()
        {
            return GetEZGinaValue("Language", "0");
        }

        public static void SetEZGenaInstaller(string installer)
        {
            SetEZGinaValue("Installer", installer);
        }

        public static string GetEZGenaInstaller()
        {
            return GetEZGinaValue("Installer", "");
        }

        public static void UpdateEZGinaActivationKey(string key, string hmac)
        {
            SetEZGinaValue("ActivationKey", key);
            SetEZGinaValue("ActivationHMAC", hmac);
        }

        /// <summary>
        /// A newly verified full key replaces the trial on an installed copy: every user's hints
        /// are re-encrypted from the old HMAC and trial date to the new HMAC, the key is stored and
        /// the trial dates removed. False, with nothing changed, when a user's hints cannot be
        /// decrypted or the settings cannot be written.
        /// </summary>
        public static bool ApplyNewEZGinaActivationKey(string key, string hmac)
        {
            try
            {
                byte[] oldHintsKey = StringToByte(GetEZGinaValue("ActivationHMAC", "") + GetEZGinaValue("TrialDate", ""));
                RijndaelCrypto rijndael = new RijndaelCrypto();
                SortedList newUserData = new SortedList();

                using (RegistryKey settings = Registry.LocalMachine.OpenSubKey(EZGinaRegistrySubkey, true))
                {
                    foreach (string name in settings.GetValueNames())
                    {
                        if (!name.StartsWith(EZGinaUserDataValue))
                            continue;

                        // domain \ hints \ data
                        string[] fields = ((string)settings.GetValue(name)).Split('\\');
                        byte[] hints = rijndael.Decrypt(Base64Decode(fields[1]), oldHintsKey);
                        if (hints == null)
                            return false;

                        fields[1] = Base64Encode(rijndael.Encrypt(hints, StringToByte(hmac)));
                        newUserData[name] = String.Join("\\", fields);
                    }

                    foreach (DictionaryEntry userData in newUserData)
                        settings.SetValue((string)userData.Key, userData.Value);

                    settings.DeleteValue("TrialDate", false);
                    settings.DeleteValue("RunningDate", false);
                }
                UpdateEZGinaActivationKey(key, hmac);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores "hints\data" for the account as "domain\hints\data".
        /// </summary>
        public static void WriteGenaUserData(string user, string domain, string data)
        {
            SetEZGinaValue(EZGinaUserDataValue + user, domain + "\\" + data);
        }

        /// <summary>
        /// Reads back what WriteGenaUserData stored: "hints\data", or "" when the account has none.
        /// </summary>
        public static string ReadGenaUserData(string user, out string domain)
        {
            string stored = GetEZGinaValue(EZGinaUserDataValue + user, "");
            int separator = stored.IndexOf('\\');
            domain = (separator < 0) ? "" : stored.Substring(0, separator);
            return stored.Substring(separator + 1);
        }

        public static byte[] StringToUTF16ByteArray(string src)
        {
            return Encoding.Unicode.GetBytes(src);
        }

        /// <summary>
        /// XP only: the logon desktop's wallpaper is the installed LogonBackground.bmp, or none.
        /// </summary>
        public static void UpdateEZGinaLogonWallPaper(bool set)
        {
            string wallPaper = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\ZenroLia.NET\\EZGina\\LogonBackground.bmp";
            using (RegistryKey desktop = Registry.Users.OpenSubKey(".DEFAULT\\Control Panel\\Desktop", true))
            {
                desktop.SetValue("Wallpaper", set ? wallPaper : "");
            }
        }
    }
}
