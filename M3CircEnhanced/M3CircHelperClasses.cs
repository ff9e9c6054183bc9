/*
 * Turns byte streams of concatenated MARC records into item and patron recordsets. GetRecords cuts
 * a stream at each record-terminator byte. Each Initialize then reads the leading records in a
 * fixed order and treats every later one as a transaction. Transactions go into the static
 * TransactionRecords keyed by their 001 field, while each recordset keeps only its own keys.
 * Related-record methods fill per-instance lists keyed the same way, and parse failures are
 * swallowed.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows;
using System.Windows.Forms;
using MLAClient;

namespace M3CircEnhanced
{
    public class M3Recordset
    {
        /// <summary>
        /// Field addresses are written as a three-digit tag, '#' and a subfield letter; the
        /// TRANSACTION_ ones all point into tag 010.
        /// </summary>
        public const string BARCODE = "852#p";
        public const string TRANSACTION_DATE_BOOKING_START = "010#c";
        public const string TRANSACTION_DATE_OPEN = "010#d";
        public const string TRANSACTION_DATE_CLOSE = "010#e";
        public const string TRANSACTION_DATE_OVERRIDE = "010#f";
        public const string TRANSACTION_DATE_DUE = "010#g";
        public const string TRANSACTION_RENEWAL_COUNT = "010#h";
        public const string TRANSACTION_ITEM_ISN = "010#l";
        public const string TRANSACTION_PATRON_ISN = "010#m";
        public const string TRANSACTION_BIBLIOGRAPHIC_ISN = "010#n";

        /// <summary>
        /// Initialize sets this to true when a non-empty stream arrives, and back to false when
        /// parsing it then fails.
        /// </summary>
        public bool IsCurrent = false;
        /// <summary>
        /// Each record starts as an empty USMarcRecord, so reading one before Initialize gives an
        /// empty record rather than null.
        /// </summary>
        public USMarcRecord PatronOrItem = new USMarcRecord();
        public USMarcRecord BarcodeRecord = new USMarcRecord();
        public USMarcRecord GroupRecord = new USMarcRecord();
        /// <summary>
        /// Holds 001 keys, not records; look each key up in TransactionRecords to get its record.
        /// </summary>
        public ArrayList RecordsetTransactions = new ArrayList();

        /// <summary>
        /// Static, so every ItemRecordset and PatronRecordset writes into the same list. A repeated
        /// key replaces the earlier record, and nothing in these classes removes entries, so keys
        /// from earlier loads stay.
        /// </summary>
        public static SortedList TransactionRecords = new SortedList();

        public M3Recordset() {}

        //------------------------------------------
        //given a memory stream of records, split it into binary marc
        //records at each record terminator
        //------------------------------------------
        public ArrayList GetRecords(MemoryStream streamdata)
        {
            ArrayList records = new ArrayList();
            // Rewinds first because a stream that was just written to is positioned at its end.
            streamdata.Seek(0, System.IO.SeekOrigin.Begin);
            byte byt = 0;
            MemoryStream record = new MemoryStream();
            // The comparison uses i before incrementing, so the body runs exactly Length times,
            // once per byte.
            for (int i = 0; i++ < streamdata.Length; )
            {
                byt = (byte)streamdata.ReadByte();
                record.WriteByte(byt);
                // Byte 29 (0x1D) is the MARC record terminator and is kept as each record's last
                // byte. For bytes A B 29 C 29 D this yields [A B 29] and [C 29]; the trailing D
                // has no terminator and is dropped.
                if (byt == 29)
                {
                    byte[] data = record.ToArray();
                    records.Add(data);
                    record.Seek(0, System.IO.SeekOrigin.Begin);
                    record.SetLength(0);
                }
            }
            return records;
        }

    }//end M3Recordset class

    public class ItemRecordset : M3Recordset
    {
        public USMarcRecord BibliographicRecord = new USMarcRecord();

        public ItemRecordset()
        {
        }

        public void Initialize(MemoryStream streamdata)
        {
            // A null or empty stream returns at once, leaving every record and IsCurrent as they
            // were.
            if (streamdata == null || streamdata.Length == 0) return;
            // Any exception, even partway through the transactions, keeps whatever was already
            // stored and only sets IsCurrent back to false.
            try
            {
                this.IsCurrent = true;
                ArrayList records = this.GetRecords(streamdata);
                // With fewer than three records the leading records keep their old values, yet the
                // transaction keys below are still cleared.
                if (records.Count >= 3)
                {
                    this.PatronOrItem = new USMarcRecord((byte[])records[0]);
                    this.BarcodeRecord = new USMarcRecord((byte[])records[1]);
                    this.GroupRecord = new USMarcRecord((byte[])records[2]);
                    // A stream without its bibliographic record leaves no earlier one in place.
                    this.BibliographicRecord = (records.Count > 3) ? new USMarcRecord((byte[])records[3]) : new USMarcRecord();
                }
                String key = "";
                USMarcRecord transactionRecord = null;
                // Only this recordset's keys are cleared; their entries in the shared
                // TransactionRecords remain.
                RecordsetTransactions.Clear();

                // Starts at index 4 because indexes 0 to 3 are item, barcode, group and
                // bibliographic records, so a stream of exactly four records has no transactions.
                for (int i = 4; i < records.Count; i++)
                {
                    transactionRecord = new USMarcRecord((byte[])records[i]);
                    // A key seen twice is listed twice here but keeps one entry in the shared
                    // list, and the later record wins.
                    key = transactionRecord.GetField("001");
                    RecordsetTransactions.Add(key);
                    M3Recordset.TransactionRecords[key] = transactionRecord;
                }
            }
            catch (Exception e) { this.IsCurrent = false; }
        }

        /// <summary>
        /// Replaces RelatedPatronRecords with one entry per record in the stream, keyed by its 001
        /// field. A parse failure is ignored, keeps the entries stored so far and leaves IsCurrent
        /// unchanged.
        /// </summary>
        public void InitializeRelatedRecordsForItem(MemoryStream streamdata)
        {
            if (streamdata == null || streamdata.Length == 0) return;
            try
            {
                String key = "";
                USMarcRecord record = null;
                RelatedPatronRecords.Clear();
                ArrayList records = GetRecords(streamdata);
                for (int i = 0; i < records.Count; i++)
                {
                    record = new USMarcRecord((byte[])records[i]);
                    key = record.GetField("001");
                    RelatedPatronRecords[key] = record;
                }
            }
            catch (Exception e) { }
        }

        public SortedList RelatedPatronRecords = new SortedList();
    }//end ItemRecordset class

    public class PatronRecordset : M3Recordset
    {
        public SortedList RelatedBibRecords = new SortedList();
        public SortedList RelatedHoldingRecords = new SortedList();

        public PatronRecordset() { }

        /// <summary>
        /// Works like the item version but has no bibliographic record, so transactions begin at
        /// index 3.
        /// </summary>
        public void Initialize(MemoryStream streamdata)
        {
            if (streamdata == null || streamdata.Length == 0) return;
            try
            {
                this.IsCurrent = true;
                ArrayList records = GetRecords(streamdata);
                if (records.Count >= 3)
                {
                    this.PatronOrItem = new USMarcRecord((byte[])records[0]);
                    this.BarcodeRecord = new USMarcRecord((byte[])records[1]);
                    this.GroupRecord = new USMarcRecord((byte[])records[2]);
                }
                String key = "";
                USMarcRecord transactionRecord = null;
                RecordsetTransactions.Clear();

                for (int i = 3; i < records.Count; i++)
                {
                    transactionRecord = new USMarcRecord((byte[])records[i]);
                    key = transactionRecord.GetField("001");
                    RecordsetTransactions.Add(key);
                    M3Recordset.TransactionRecords[key] = transactionRecord;
                }
            }
            catch (Exception e) { this.IsCurrent = false; }
        }

        /// <summary>
        /// Rebuilds RelatedBibRecords keyed by each record's 001 field; on failure the entries
        /// already added stay.
        /// </summary>
        public void InitializePatronRelatedBibliographics(MemoryStream streamdata)
        {
            if (streamdata == null || streamdata.Length == 0) return;
            try
            {
                String key = "";
                USMarcRecord record = null;
                RelatedBibRecords.Clear();
                ArrayList records = GetRecords(streamdata);
                for (int i = 0; i < records.Count; i++)
                {
                    record = new USMarcRecord((byte[])records[i]);
                    key = record.GetField("001");
                    RelatedBibRecords[key] = record;
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Rebuilds RelatedHoldingRecords in the same way.
        /// </summary>
        public void InitializePatronRelatedHoldings(MemoryStream streamdata)
        {
            if (streamdata == null || streamdata.Length == 0) return;
            try
            {
                String key = "";
                USMarcRecord record = null;
                RelatedHoldingRecords.Clear();
                ArrayList records = GetRecords(streamdata);
                for (int i = 0; i < records.Count; i++)
                {
                    record = new USMarcRecord((byte[])records[i]);
                    key = record.GetField("001");
                    RelatedHoldingRecords[key] = record;
                }
            }
            catch (Exception e) { }
        }
    }//end PatronRecordset class

    /// <summary>
    /// Carries no state; it has only an empty constructor.
    /// </summary>
    public class OperationStatus
    {
        public OperationStatus()
        {
        }
    }

}//end M3CircEnhanced namespace
