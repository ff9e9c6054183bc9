/*
 * Registers and unregisters a logon module in the Windows registry, and reports which one is
 * active. SetCurrentGina first checks that the DLL in the system folder carries the expected
 * company name. It then writes either a COM credential provider entry under a fixed CLSID or the
 * Winlogon GinaDLL value, and finally an Add/Remove Programs entry. GetCurrentGina reads the same
 * locations back, and UnInstallEZGina deletes the settings key, the provider or GINA entries and
 * the uninstall entry. Each method closes its keys on the normal path and again after the catch,
 * and returns a status instead of throwing.
 */
using System;
using System.Security.Principal;
using System.IO;
using System.Security.AccessControl;
using System.Diagnostics;

namespace Utilities
{
    public class EZGinaRegistryHelper
    {
        /// <summary>
        /// Winlogon key under HKEY_LOCAL_MACHINE whose GinaDLL value selects the module when the
        /// credential provider layout is not used; the set, get and uninstall methods all share it.
        /// </summary>
        public const string ginaRegistrySubkey = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon";
 
        /// <summary>
        /// Private because every member is static, so no instances are made.
        /// </summary>
        private EZGinaRegistryHelper()
	    {
	    }

        /// <summary>
        /// Returns true only when every registry write succeeds. It returns false without touching
        /// the registry when the DLL is absent or its company name doesn't match, and false after
        /// any exception. isWin7 chooses the credential provider layout over the Winlogon value.
        /// </summary>
        static public bool SetCurrentGina(bool isWin7)
        {
            bool success = true;
            // Up to three nested keys are open at once (parent, CLSID subkey, InprocServer32).
            // Each is set to null after closing, so the cleanup after the catch only closes what
            // an exception left open.
            Microsoft.Win32.RegistryKey regKey1 = null, regKey2 = null, regKey3 = null;

            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.System);
                FileVersionInfo info = null;

                if (isWin7)
                {
                    if(System.IO.File.Exists(path + "\\EZGina7.dll"))
                        info = FileVersionInfo.GetVersionInfo(path + "\\EZGina7.dll");

                    // A missing file leaves info null. IndexOf < 0 means the company name lacks
                    // the expected text, so a DLL under this file name from another publisher is
                    // not registered.
                    if (info == null || (info.CompanyName.IndexOf("Pelvalio Software Solutions") < 0))
                        return false;

                    // Opened writable. A null result, from a key that is absent or inaccessible,
                    // is turned into an exception so that the catch reports false.
                    regKey1 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Authentication\\Credential Providers", true);
                    if (regKey1 == null)
                        throw new Exception();
                    // CreateSubKey opens the key when it already exists, so running this again
                    // rewrites the same values instead of failing.
                    regKey2 = regKey1.CreateSubKey("{A3EBFEC2-E1E1-4af6-A7B1-0A319E12A03C}");
                    if (regKey2 == null)
                        throw new Exception();
                    regKey2.SetValue("", "EZGinaCredentialProvider");
                    regKey2.Close();
                    regKey2 = null;
                    regKey1.Close();

                    // The same CLSID is registered as a COM class: its default value names the
                    // class, InprocServer32 names the DLL that hosts it, and ThreadingModel is set
                    // to Apartment.
                    regKey1 = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("CLSID", true);
                    if (regKey1 == null)
                        throw new Exception();
                    regKey2 = regKey1.CreateSubKey("{A3EBFEC2-E1E1-4af6-A7B1-0A319E12A03C}");
                    if (regKey2 == null)
                        throw new Exception();
                    regKey2.SetValue("", "EZGinaCredentialProvider");
                    regKey3 = regKey2.CreateSubKey("InprocServer32");
                    if (regKey3 == null)
                        throw new Exception();
                    regKey3.SetValue("", "EZGina7.dll");
                    regKey3.SetValue("ThreadingModel", "Apartment");
                    regKey2.Close();
                    regKey2 = null;
                    regKey1.Close();
                    regKey1 = null;

                }
                else // WinXP
                {
                    // Same publisher check as above, applied to the GINA DLL.
                    if (System.IO.File.Exists(path + "\\EZGina.dll"))
                        info = FileVersionInfo.GetVersionInfo(path + "\\EZGina.dll");

                    if (info == null || (info.CompanyName.IndexOf("Pelvalio Software Solutions") < 0))
                        return false;

                    // If the Winlogon key can't be opened, SetValue on null throws and the catch
                    // returns false.
                    regKey1 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ginaRegistrySubkey, true);
                    regKey1.SetValue("GinaDLL", "EZGina.dll");
                    regKey1.Close();
                    regKey1 = null;
                }
       
                // Builds the uninstaller path under Program Files and wraps it in double quotes,
                // so a path such as one under "C:\Program Files" stays a single command despite
                // its space.
                path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                path += "\\ZenroLia.NET\\EZGina\\EvvoFen.exe";
                path = '"' + path + '"';

                // Both branches end here, adding an Uninstall entry with a display name, the
                // uninstall command and a help link.
                regKey1 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true);
                if (regKey1 == null)
                    throw new Exception();
                regKey2 = regKey1.CreateSubKey("EZGina Logon");
                if (regKey2 == null)
                    throw new Exception();
                regKey2.SetValue("DisplayName", "EZGina Logon -- Pelvalio Software Solutions");
                regKey2.SetValue("UninstallString", path);
                regKey2.SetValue("HelpLink", "http://support.example/default.aspx?PRODUCT=EZGINA&PAGE=3&LAN=0");
                regKey2.Close();
                regKey2 = null;
                regKey1.Close();
                regKey1 = null;
            }
            catch (Exception)
            {
                success = false;
            }

            // Reached after success or failure. Any key still non-null was left open by an
            // exception.
            if (regKey1 != null)
                regKey1.Close();

            if (regKey2 != null)
                regKey2.Close();

            if (regKey3 != null)
                regKey3.Close();

            return success;
        }

        /// <summary>
        /// Returns the registered module name: the provider DLL name if the provider key exists, or
        /// empty otherwise. In the GINA branch it returns the GinaDLL value, or empty when that
        /// value is unset. Null means the registry could not be read, which includes a Winlogon key
        /// that fails to open, because GetValue on null throws into the catch.
        /// </summary>
        static public string GetCurrentGina(bool isWin7)
        {
            string value = ""; // even a null dll is valid if reading the registry was possible
            Microsoft.Win32.RegistryKey regKey = null;

            try
            {
                if (isWin7)
                {
                    string providerKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Authentication\\Credential Providers\\{A3EBFEC2-E1E1-4af6-A7B1-0A319E12A03C}";
                    // Only the presence of the provider key is checked; its values are not read.
                    regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(providerKey);

                    if (regKey != null)
                    {
                        value = "EZGina7.dll";
                    }
                }
                else
                {
                    regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ginaRegistrySubkey);
                    value = (string)regKey.GetValue("GinaDLL");
                    value = (value == null) ? "" : value;
                }
            }
            catch (Exception)
            {
                value = null;
            }
     
            if (regKey != null)
                regKey.Close();

            return value;
        }

        /// <summary>
        /// Reverses SetCurrentGina and also removes the settings subkey. Missing provider, CLSID
        /// and uninstall entries are skipped. Returns true only if no exception occurs.
        /// </summary>
        static public bool UnInstallEZGina(bool isWin7)
        {
            bool success = true;
            string value;
            Microsoft.Win32.RegistryKey regKey = null, settingsKey = null;

            try
            {
                // Remove settings from HKEY_LOCAL_MACHINE\Software\ZenroLiaLogon
                regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software", true);
                settingsKey = regKey.OpenSubKey("ZenroLiaLogon", true);
                // A settings key that has no values (ValueCount 0) is left in place. Otherwise its
                // values are deleted one by one before the key itself.
                if (settingsKey != null && settingsKey.ValueCount > 0)
                {
                    string[] settings = settingsKey.GetValueNames();
                    for (int i = 0; i < settings.Length; i++)
                        settingsKey.DeleteValue(settings[i]);
    
                    regKey.DeleteSubKey("ZenroLiaLogon");
                    regKey.Close();
                    regKey = null;
                }
                // An empty or missing settings key leaves the Software key open here.
                if (regKey != null)
                    regKey.Close();

                if (isWin7)
                {
                    // Unregistering provider
                    regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Authentication\\Credential Providers", true);
                    if (regKey != null)
                    {
                        // A provider key that an earlier partial install or uninstall left absent
                        // is skipped, so the rest of the uninstall still runs.
                        regKey.DeleteSubKey("{A3EBFEC2-E1E1-4af6-A7B1-0A319E12A03C}", false);
                        regKey.Close();
                    }
                    // InprocServer32 is removed before its CLSID parent, because DeleteSubKey
                    // throws while a key still has subkeys.
                    regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("CLSID\\{A3EBFEC2-E1E1-4af6-A7B1-0A319E12A03C}", true);
                    if (regKey != null)
                    {
                        regKey.DeleteSubKey("InprocServer32", false);
                        regKey.Close();
                    }
                    regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("CLSID", true);
                    if (regKey != null)
                    {
                        regKey.DeleteSubKey("{A3EBFEC2-E1E1-4af6-A7B1-0A319E12A03C}", false);
                        regKey.Close();
                        regKey = null;
                    }
                }
                else // WinXP
                {
                    regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ginaRegistrySubkey, true);
                    value = (string)regKey.GetValue("GinaDLL");
                    // The comparison is case-insensitive, and GinaDLL is removed only when it
                    // names this module, so a different module stays registered.
                    if (value != null && value.ToUpper() == "EZGina.dll".ToUpper())
                    {
                        // Checking if EZGINA is gina module is being used
                        regKey.DeleteValue("GinaDLL");
                    }
                    regKey.Close();
                    regKey = null;
                }

                //Deleting installer
                regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true);
                if (regKey == null)
                    throw new Exception();
                // A missing entry is skipped, like the provider key above.
                regKey.DeleteSubKey("EZGina Logon", false);
                regKey.Close();
                regKey = null;
            }
            catch (Exception)
            {
                success = false;
            }
            // settingsKey is closed here in both outcomes, including after its subkey was deleted.
            if (settingsKey != null)
                settingsKey.Close();
            if (regKey != null)
                regKey.Close();

            return success;
        }

    }
}
