/*
 * Builds binary MARC records. Each field's data is appended to a byte body while a directory entry
 * records its tag, byte length and offset, and the leader is then computed from those sizes.
 * Stream joins finished records one after another.
 */
using System;
using System.IO;
using System.Text;

namespace M3CircExample
{
    /// <summary>
    /// Writes MARC records as ISO 2709 lays them out: leader, directory, fields, record terminator.
    /// </summary>
    public static class MarcRecords
    {
        /// <summary>
        /// One record from fields given as "tag data", e.g. "001 item-1" or "852   \u001Fp12345".
        /// </summary>
        public static byte[] Record(params string[] fields)
        {
            StringBuilder directory = new StringBuilder();
            MemoryStream data = new MemoryStream();
            foreach (string field in fields)
            {
                // Substring(4) skips the three-character tag and one separator, and the field
                // terminator is counted in the length.
                byte[] bytes = Encoding.UTF8.GetBytes(field.Substring(4) + "\u001E");
                // These widths allow fields under 10000 bytes and offsets under 100000; a larger
                // value adds digits and shifts every position after it.
                directory.Append(field.Substring(0, 3)).Append(bytes.Length.ToString("D4")).Append(data.Length.ToString("D5"));
                data.Write(bytes, 0, bytes.Length);
            }
            directory.Append('\u001E');
            // Example: the single field "001 item-1" takes 7 bytes, so the directory is 12+1
            // characters, the base address 37, and the length 37+7+1 = 45.
            int baseAddress = 24 + directory.Length;
            int length = baseAddress + (int)data.Length + 1;
            string leader = length.ToString("D5") + "nam a22" + baseAddress.ToString("D5") + "   4500";
            MemoryStream record = new MemoryStream();
            byte[] head = Encoding.ASCII.GetBytes(leader + directory);
            record.Write(head, 0, head.Length);
            data.WriteTo(record);
            record.WriteByte(0x1D);
            return record.ToArray();
        }

        public static MemoryStream Stream(params byte[][] records)
        {
            MemoryStream stream = new MemoryStream();
            foreach (byte[] record in records)
                stream.Write(record, 0, record.Length);
            // The position stays at the end after writing, so a reader must seek back to 0 before
            // reading.
            return stream;
        }
    }
}
