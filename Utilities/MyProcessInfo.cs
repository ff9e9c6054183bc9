/*
 * Couples a DataObjectEx.DataObjectItem with a Process in one object.
 */
using System.Diagnostics;

namespace Utilities
{
    public class MyProcessInfo
    {
        public DataObjectEx.DataObjectItem item;
        public Process process;
    }
}
