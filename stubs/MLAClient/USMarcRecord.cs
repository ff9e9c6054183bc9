// Stand-in for the circulation system's client library (MLAClient), which is not to be had: only
// the record members the circulation classes call. A record is read as ISO 2709 lays it out:
// a 24-byte leader, a directory of tag, length and start entries, then the fields.
using System;
using System.Collections;
using System.Text;

namespace MLAClient
{
    public class USMarcRecord
    {
        private const byte FieldTerminator = 0x1E;

        private readonly ArrayList Tags = new ArrayList();
        private readonly ArrayList Fields = new ArrayList();

        public USMarcRecord()
        {
        }

        public USMarcRecord(byte[] record)
        {
            string leader = Encoding.ASCII.GetString(record, 0, 24);
            int baseAddress = Int32.Parse(leader.Substring(12, 5));
            int lengthDigits = leader[20] - '0';
            int startDigits = leader[21] - '0';
            int entrySize = 3 + lengthDigits + startDigits + (leader[22] - '0');

            for (int entry = 24; record[entry] != FieldTerminator; entry += entrySize)
            {
                int length = Int32.Parse(Encoding.ASCII.GetString(record, entry + 3, lengthDigits));
                int start = Int32.Parse(Encoding.ASCII.GetString(record, entry + 3 + lengthDigits, startDigits));
                Tags.Add(Encoding.ASCII.GetString(record, entry, 3));
                // A field's length counts its terminator, which is not part of its data.
                Fields.Add(Encoding.UTF8.GetString(record, baseAddress + start, length - 1));
            }
        }

        /// <summary>
        /// The data of the first field with this tag, or "" when the record has none.
        /// </summary>
        public string GetField(string tag)
        {
            int index = Tags.IndexOf(tag);
            return (index < 0) ? "" : (string)Fields[index];
        }
    }
}
