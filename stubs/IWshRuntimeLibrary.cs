// Stand-in for Windows Script Host's COM library (Interop.IWshRuntimeLibrary), which only Windows
// has: the members the setup program calls for its desktop shortcut. Save writes a small text
// file that names the target, not Windows' binary .lnk format.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string PathLink;

        public WshShortcut(string pathLink)
        {
            PathLink = pathLink;
            TargetPath = "";
        }

        public string TargetPath { get; set; }

        public void Save()
        {
            File.WriteAllText(PathLink, "[Shortcut]\r\nTargetPath=" + TargetPath + "\r\n");
        }
    }
}
