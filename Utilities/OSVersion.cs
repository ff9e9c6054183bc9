/*
 * Enumerates WinXP, Win7 and WinNone, implicitly numbered 0, 1 and 2.
 */
using System.Windows.Forms;

namespace Utilities
{
    public enum OSVersion
    {
        WinXP,
        Win7,
        WinNone,
    }
}
