using System;

namespace DataObjectEx
{
    /// <summary>
    /// One file of the encrypted file store: its hash name, its original name, size and write time.
    /// </summary>
    public class DataObjectItem
    {
        public String HashName = "";
        public String FileName = "";
        public long FileSize;
        public DateTime WriteTime;
    }
}
