/*
 * Builds two record sets from hand-made streams of MARC records and prints which record landed in
 * which role. The patron set takes one stream for its own records, then one each for related
 * bibliographic records and holdings. Transactions are looked up by key in the static
 * M3Recordset.TransactionRecords, so the count printed at the end spans whatever both sets put
 * there.
 */
using System;
using System.Linq;
using M3CircEnhanced;
using MLAClient;

namespace M3CircExample
{
    /// <summary>
    /// Loads an item's record set and a patron's from streams of MARC records, as the circulation
    /// server sends them, and prints what the record sets hold.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            ItemRecordset item = new ItemRecordset();
            // The stream runs item, barcode, group, bibliographic record, then two transactions,
            // and the lines below read those roles back in that order.
            item.Initialize(MarcRecords.Stream(
                MarcRecords.Record("001 item-1", "852   \u001Fp31234000012345"),
                MarcRecords.Record("001 barcode-1", "852   \u001Fp31234000012345"),
                MarcRecords.Record("001 group-2", "100   \u001FaAdult books"),
                MarcRecords.Record("001 bib-7", "245 10\u001FaMoby Dick /\u001FcHerman Melville."),
                MarcRecords.Record("001 loan-100", "010   \u001Fd2026-12-01\u001Fg2026-12-22\u001Fmpatron-9"),
                MarcRecords.Record("001 hold-101", "010   \u001Fc2026-12-23\u001Fmpatron-4")));

            Console.WriteLine("Item " + item.PatronOrItem.GetField("001") + ", barcode field " + Show(item.BarcodeRecord.GetField("852")));
            Console.WriteLine("  group " + item.GroupRecord.GetField("001") + ", title " + Show(item.BibliographicRecord.GetField("245")));
            foreach (string key in item.RecordsetTransactions)
                Console.WriteLine("  transaction " + key + ": " + Show(((USMarcRecord)M3Recordset.TransactionRecords[key]).GetField("010")));

            PatronRecordset patron = new PatronRecordset();
            patron.Initialize(MarcRecords.Stream(
                MarcRecords.Record("001 patron-9", "100 1 \u001FaIshmael"),
                MarcRecords.Record("001 barcode-9", "852   \u001Fp21234000099999"),
                MarcRecords.Record("001 group-1", "100   \u001FaAdults"),
                MarcRecords.Record("001 loan-100", "010   \u001Fd2026-12-01\u001Fg2026-12-22\u001Flitem-1")));
            // These two streams come after Initialize and hold the item that the patron's loan
            // names in subfield l, and that item's title.
            patron.InitializePatronRelatedBibliographics(MarcRecords.Stream(MarcRecords.Record("001 bib-7", "245 10\u001FaMoby Dick")));
            patron.InitializePatronRelatedHoldings(MarcRecords.Stream(MarcRecords.Record("001 item-1", "852   \u001Fp31234000012345")));

            Console.WriteLine("Patron " + patron.PatronOrItem.GetField("001") + ", " + Show(patron.PatronOrItem.GetField("100")));
            Console.WriteLine("  transactions: " + String.Join(", ", patron.RecordsetTransactions.ToArray()));
            Console.WriteLine("  related bibliographic records: " + String.Join(", ", patron.RelatedBibRecords.Keys.Cast<string>()));
            Console.WriteLine("  related holdings: " + String.Join(", ", patron.RelatedHoldingRecords.Keys.Cast<string>()));
            Console.WriteLine("Transactions held in all: " + M3Recordset.TransactionRecords.Count);
        }

        // Subfield delimiters shown as '$'.
        private static string Show(string field)
        {
            return field.Replace('\u001F', '$');
        }
    }
}
