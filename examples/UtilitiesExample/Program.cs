/*
 * Each job's output is read back by a fresh object: one safe object saves the file, and new ones
 * ask it for its hints and open it. The registration gets the same order list twice, first as new
 * and then, with status and amount changed, as paid. The fake SMTP server runs only around the
 * second call. All files go to one temp folder.
 */
using System;
using System.Collections;
using System.IO;
using netDumbster.smtp;
using Utilities;

namespace UtilitiesExample
{
    /// <summary>
    /// The library's main jobs, one after another: the password safe, its encrypted file store, a
    /// registration with its activation e-mail (received by a fake SMTP server on this machine,
    /// where a hosts entry points the mail host), and an invoice line.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            // The folder name is fixed, so a second run reuses the folder and overwrites
            // letter.txt.
            string folder = Path.Combine(Path.GetTempPath(), "utilities-example");
            Directory.CreateDirectory(folder);

            CryptoSafeData safe = new CryptoSafeData();
            safe.InitializeCryptoSafeDataset();
            string[] hints = { "pet", "street", "school", "color", "city" };
            foreach (string hint in hints)
                safe.AddHint(hint, hint.ToUpper());
            safe.AddLocation("bank", "s3cret", "me@example.com", "", "", "savings");
            string safeFile = Path.Combine(folder, "safe.dat");
            safe.SaveDataSet(safeFile);

            string asked = new CryptoSafeData().GetCryptoSafePasswordHints(safeFile);
            CryptoSafeData opened = new CryptoSafeData();
            // This works only because each answer here is its hint in capitals: if the hints come
            // back as "pet + city", removing the separators and upper-casing gives "PETCITY".
            opened.LoadCurrentDataSet(safeFile, asked.Replace(" + ", "").ToUpper());
            Console.WriteLine("Safe asks for the passwords of: " + asked);
            Console.WriteLine("Opened with them, bank password: " + ((LocationListItem)opened.LocationPasswordList()["bank"]).Password);
            // A failed open shows up as CurrentDataSet being null afterwards, not as an exception.
            opened.LoadCurrentDataSet(safeFile, "wrong");
            Console.WriteLine("Opened with a wrong password: " + (opened.CurrentDataSet == null ? "refused" : "opened"));

            string plain = Path.Combine(folder, "letter.txt");
            File.WriteAllText(plain, "Dear customer, ...");
            string stored = Path.Combine(folder, "letter.enc");
            // The file store is written through the first safe object, which also decrypts it
            // below.
            safe.AddFileToCryptoStorage(plain, stored);
            Console.WriteLine("File store gives back: " + new StreamReader(safe.DecryptFromDisk(stored)).ReadToEnd());

            EZProductRegistration registration = new EZProductRegistration(Path.Combine(folder, "orders.xml"));
            // For product EZGINA this gives "KEY-FOR-EZGINA", which the mail loop picks out by its
            // "KEY-" start.
            registration.ActivationKeyFunction = (email, date, product) => "KEY-FOR-" + product;
            SortedList order = new SortedList();
            order[EZProductRegistration.Field_Order_Id] = "1001";
            order[EZProductRegistration.Field_Registered_Name] = "Pat Buyer";
            order[EZProductRegistration.Field_Registered_Email] = "pat@example.com";
            order[EZProductRegistration.Field_Registered_Product_1] = "EZGINA";
            order[EZProductRegistration.Field_Order_Status] = "0";
            registration.UpdateRegistrationDatabase(EZProductRegistration.OrderStatus.NewOrderStatus, order);

            // The server starts only after the new order is recorded, so only mail sent for the
            // paid update is caught.
            SimpleSmtpServer server = SimpleSmtpServer.Start(25);
            order[EZProductRegistration.Field_Order_Status] = "1";
            order[EZProductRegistration.Field_Paid_Amount] = "9.95";
            registration.UpdateRegistrationDatabase(EZProductRegistration.OrderStatus.PaidOrderStatus, order);
            foreach (SmtpMessage mail in server.ReceivedEmail)
            {
                Console.WriteLine("Mail to " + mail.ToAddresses[0].Address + ": " + mail.Headers["Subject"]);
                // Only the first message part is scanned, and Trim drops any carriage return left
                // after splitting on newlines.
                foreach (string line in mail.MessageParts[0].BodyData.Split('\n'))
                    if (line.StartsWith("KEY-"))
                        Console.WriteLine("  activation key: " + line.Trim());
            }
            Console.WriteLine("Mails received: " + server.ReceivedEmailCount);
            server.Stop();

            InvoiceItem invoice = new InvoiceItem(Product.EZGinaProduct(), "INV-1001", 3);
            Console.WriteLine("Invoice: " + invoice.Quantity + " x " + invoice.ProductName + " at " + invoice.UnitPrice + " = " + invoice.Price + ", taxes " + invoice.Taxes);
        }
    }
}
