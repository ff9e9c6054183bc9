/*
 * Names five message button sets with fixed integer values 0 through 4.
 */
using System.Windows.Forms;

namespace Utilities
{
    public enum MyMessageMode
    {
        mode_ok = 0,
        mode_yesno = 1,
        mode_okcancel = 2,
        mode_yesnocancel = 3,
        mode_yesyesallnocancel = 4,
    }
}
