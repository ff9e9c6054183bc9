/*
 * Checks how ItemRecordset and PatronRecordset sort a stream of MARC records by position. For an
 * item set the stream runs item, barcode, group, bibliographic, then transactions; a patron set
 * has no bibliographic slot, so its fourth record is already a transaction. Transactions are
 * listed per set by control number in stream order, and their records go into
 * M3Recordset.TransactionRecords, a static table that every set shares and that outlives each
 * Initialize. Related records are kept in lists keyed by field 001.
 */
using System.Collections;
using System.IO;
using System.Linq;
using M3CircEnhanced;
using M3CircExample;
using MLAClient;
using Xunit;

namespace Security.Tests
{
    public class M3CircEnhancedTests
    {
        private static byte[] Record(string id, string field)
        {
            return MarcRecords.Record("001 " + id, field);
        }

        [Fact]
        public void ItemAndPatronRecordSetsPutEachRecordInItsPlace()
        {
            ItemRecordset item = new ItemRecordset();
            item.Initialize(MarcRecords.Stream(Record("item", "852   \u001Fp123"), Record("barcode", "852   \u001Fp123"),
                Record("group", "100   \u001FaBooks"), Record("bib", "245 10\u001FaTitle"),
                Record("t2", "010   \u001Fmp1"), Record("t1", "010   \u001Fmp2")));
            Assert.True(item.IsCurrent);
            Assert.Equal("item", item.PatronOrItem.GetField("001"));
            Assert.Equal("  \u001Fp123", item.BarcodeRecord.GetField("852"));
            Assert.Equal("group", item.GroupRecord.GetField("001"));
            Assert.Equal("10\u001FaTitle", item.BibliographicRecord.GetField("245"));
            // The order is the stream's, t2 before t1, not sorted by key.
            Assert.Equal(new[] { "t2", "t1" }, item.RecordsetTransactions.Cast<string>());
            // The transaction record is found through the static table by its control number, not
            // through the item set.
            Assert.Equal("  \u001Fmp2", ((USMarcRecord)M3Recordset.TransactionRecords["t1"]).GetField("010"));

            // A null or empty stream leaves the set as it was.
            item.Initialize(null);
            item.Initialize(new MemoryStream());
            Assert.Equal("item", item.PatronOrItem.GetField("001"));
            // Both transactions from the first stream are still listed.
            Assert.Equal(2, item.RecordsetTransactions.Count);

            PatronRecordset patron = new PatronRecordset();
            patron.Initialize(MarcRecords.Stream(Record("patron", "100 1 \u001FaName"), Record("pbarcode", "852   \u001Fp9"),
                Record("pgroup", "100   \u001FaAdults"), Record("t3", "010   \u001Flitem")));
            Assert.Equal("patron", patron.PatronOrItem.GetField("001"));
            Assert.Equal("pgroup", patron.GroupRecord.GetField("001"));
            Assert.Equal(new[] { "t3" }, patron.RecordsetTransactions.Cast<string>());
            // Loading the patron set does not clear t1, which the item set put into the shared
            // table.
            Assert.True(M3Recordset.TransactionRecords.ContainsKey("t1"));
        }

        [Fact]
        public void ItemStreamWithoutItsBibliographicRecordKeepsNoOldTransactions()
        {
            ItemRecordset item = new ItemRecordset();
            item.Initialize(MarcRecords.Stream(Record("item", "852   \u001Fp1"), Record("barcode", "852   \u001Fp1"),
                Record("group", "100   \u001Fa"), Record("bib", "245 10\u001Fa"), Record("t9", "010   \u001Fm")));
            item.Initialize(MarcRecords.Stream(Record("item2", "852   \u001Fp2"), Record("barcode2", "852   \u001Fp2"), Record("group2", "100   \u001Fa")));
            // Three records fill only the item, barcode and group slots, so no transactions are
            // listed and the earlier t9 is not kept.
            Assert.Empty(item.RecordsetTransactions);
            Assert.Equal("item2", item.PatronOrItem.GetField("001"));
            // The missing bibliographic slot reads as an empty control number.
            Assert.Equal("", item.BibliographicRecord.GetField("001"));
        }

        [Fact]
        public void RelatedRecordsAreKeyedByTheirControlNumberTheLastOneWinning()
        {
            ItemRecordset item = new ItemRecordset();
            item.InitializeRelatedRecordsForItem(MarcRecords.Stream(Record("p1", "100   \u001Faold"), Record("p2", "100   \u001Fa"), Record("p1", "100   \u001Fanew")));
            // The duplicate p1 is stored once.
            Assert.Equal(new[] { "p1", "p2" }, item.RelatedPatronRecords.Keys.Cast<string>());
            // The second p1 record replaced the first.
            Assert.Equal("  \u001Fanew", ((USMarcRecord)item.RelatedPatronRecords["p1"]).GetField("100"));

            PatronRecordset patron = new PatronRecordset();
            patron.InitializePatronRelatedBibliographics(MarcRecords.Stream(Record("b1", "245 10\u001Fa"), Record("b2", "245 10\u001Fa")));
            patron.InitializePatronRelatedHoldings(MarcRecords.Stream(Record("h1", "852   \u001Fp1")));
            // A null stream leaves the holdings list as it was.
            patron.InitializePatronRelatedHoldings(null);
            Assert.Equal(new[] { "b1", "b2" }, patron.RelatedBibRecords.Keys.Cast<string>());
            Assert.Equal(new[] { "h1" }, patron.RelatedHoldingRecords.Keys.Cast<string>());

            // A stream without a whole record clears the list.
            patron.InitializePatronRelatedBibliographics(new MemoryStream(new byte[] { 1, 2, 3 }));
            Assert.Empty(patron.RelatedBibRecords);
        }
    }
}
