// Stand-in for UninstallEZGina.exe, the product's separate uninstaller, which this code does not
// hold. The settings dialog removes the registry entries and the desktop shortcut, copies this
// program to the temp folder and starts it there with the language code as its argument (on XP at
// the next logon, from the current user's Run key). It removes what the install put in place
// beyond that: the logon module in the system folder, the installed program folder and its own
// Run value. The trial marker in the system folder stays, so a trial cannot be installed twice.
// It shows nothing, so the language code goes unused.
using System;
using System.IO;
using Microsoft.Win32;

namespace UninstallEZGina
{
    static class Program
    {
        static void Main(string[] args)
        {
            // EZGina1234.dll is the name the install worker moves a locked old copy to.
            string strWinSystemDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
            foreach (string strFile in new string[] { @"\EZGina.dll", @"\EZGina7.dll", @"\EZGina1234.dll" })
                File.Delete(strWinSystemDir + strFile);

            string strProgramDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\ZenroLia.NET\EZGina";
            if (Directory.Exists(strProgramDir))
                Directory.Delete(strProgramDir, true);

            RegistryKey RegKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
            if (RegKey != null)
            {
                RegKey.DeleteValue("UninstallEZGina.exe", false);
                RegKey.Close();
            }
        }
    }
}
