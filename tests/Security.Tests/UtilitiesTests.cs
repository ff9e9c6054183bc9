/*
 * Tests the Utilities library. The password safe (CryptoSafeData) is covered for hints, locations,
 * the admin password, options, its encrypted file store and directory, and registration. Other
 * tests cover RSA signature checks and raw public-key blocks, the MultiLanguage string table, an
 * order database that mails a key once an order is paid, invoice pricing, a background worker
 * thread, equality of location items and the on-screen keyboard. Most tests start from NewSafe,
 * and each test writes its files to a fresh folder from TestPlatform.NewFolder.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using EZCrypto;
using DataObjectEx;
using netDumbster.smtp;
using Utilities;
using Xunit;

namespace Security.Tests
{
    public class UtilitiesTests
    {
        /// <summary>
        /// An activation key that ApplyActivationKey is expected to reject.
        /// </summary>
        public const string TrialKey = "9C4B9110F91EF89281139FEE0C4859565CC14128&RVpHaW5hVHJpYWxLZXlARVotUHJpdmFjeS5uZXQ=&My8xMi8yMDEwIDQ6NDk6NDggUE0=&F9JxVYfmpw3Ql2jjr1EWkDnqASKciMJTxTMZKhw3vqBuRhJoxJmWurCMz0IB9M2zeLaqc8Y4ScX+10NUmaagteIHtpHlYM7a7AzVfdZA2S0w8dxIb78PR6tPTRBYVkgbHnmmS9M5t6IcRNUbCHmg6vnTvoKtsCjNSgryylK91Fg=";

        /// <summary>
        /// Gives a safe with hints hint1 to hint5 whose passwords are pw1 to pw5; two safes built
        /// this way have different keys, as the file store tests show.
        /// </summary>
        private static CryptoSafeData NewSafe()
        {
            CryptoSafeData safe = new CryptoSafeData();
            safe.InitializeCryptoSafeDataset();
            for (int i = 1; i <= 5; i++)
                safe.AddHint("hint" + i, "pw" + i);
            return safe;
        }

        // The safe asks for the passwords of the hints it chose when it was saved, in their order.
        private static string PasswordFor(string hints)
        {
            // For "hint2 + hint4 + hint1 + hint5" the split gives four names, Substring(4) drops
            // "hint" from each, and the result is "pw2pw4pw1pw5".
            return String.Concat(hints.Split(new[] { " + " }, StringSplitOptions.None).Select(h => "pw" + h.Substring(4)));
        }

        [Fact]
        public void PasswordSafeOpensOnlyWithThePasswordsOfItsHints()
        {
            CryptoSafeData safe = NewSafe();
            safe.AddLocation("bank", "secret", "me", "n1", "n2", "remarks");
            string file = Path.Combine(TestPlatform.NewFolder("safe"), "safe.dat");
            safe.SaveDataSet(file);

            string hints = new CryptoSafeData().GetCryptoSafePasswordHints(file);
            // Four of the five hints are chosen, so splitting on '+' gives four parts.
            Assert.Equal(4, hints.Split('+').Length);

            CryptoSafeData opened = new CryptoSafeData();
            opened.LoadCurrentDataSet(file, PasswordFor(hints));
            LocationListItem bank = (LocationListItem)opened.LocationPasswordList()["bank"];
            Assert.Equal("secret", bank.Password);
            Assert.Equal("remarks", bank.Remarks);

            // One extra character is enough to fail, and a failed load leaves CurrentDataSet null
            // rather than throwing.
            opened.LoadCurrentDataSet(file, PasswordFor(hints) + "x");
            Assert.Null(opened.CurrentDataSet);

            // A safe that cannot be written says so.
            Assert.ThrowsAny<Exception>(() => safe.SaveDataSet(Path.Combine(file, "missing", "safe.dat")));
        }

        [Fact]
        public void AdminPasswordAlsoOpensTheSafeAndOptionsAreKept()
        {
            CryptoSafeData safe = NewSafe();
            safe.UpdateAdminOptions(true, "admin");
            // The flags are tray icon, Alt, Ctrl, Shift and Win, in the same order that
            // GetCurrentOptions returns them.
            safe.UpdateHotKeyOptions(false, true, false, true, false, "q");
            string file = Path.Combine(TestPlatform.NewFolder("safe"), "safe.dat");
            safe.SaveDataSet(file);

            CryptoSafeData opened = new CryptoSafeData();
            // With the admin option on, the admin password alone opens the safe in place of the
            // hint passwords.
            opened.LoadCurrentDataSet(file, "admin");
            bool enableAdmin, trayIcon, alt, ctrl, shift, win;
            string adminPassword, hotKey;
            opened.GetCurrentOptions(out enableAdmin, out adminPassword, out trayIcon, out alt, out ctrl, out shift, out win, out hotKey);
            Assert.True(enableAdmin && alt && shift);
            Assert.False(trayIcon || ctrl || win);
            Assert.Equal("admin", adminPassword);
            Assert.Equal("q", hotKey);

            // Without the admin option the admin password opens nothing.
            safe.UpdateAdminOptions(false, "admin");
            safe.SaveDataSet(file);
            opened.LoadCurrentDataSet(file, "admin");
            Assert.Null(opened.CurrentDataSet);
        }

        [Fact]
        public void LocationsAndHintsAreAddedModifiedAndRemoved()
        {
            CryptoSafeData safe = NewSafe();
            safe.AddLocation("mail", "p1", "id", "", "", "");
            safe.AddLocation("nopassword", "", "id", "", "", "");
            safe.ModifyLocation("mail", "p2", "id2", "", "", "");
            SortedList locations = safe.LocationPasswordList();
            // A location with an empty password does not appear in the list.
            Assert.Equal(new[] { "mail" }, locations.Keys.Cast<string>());
            Assert.Equal("p2", ((LocationListItem)locations["mail"]).Password);
            safe.RemoveLocation("mail");
            Assert.Empty(safe.LocationPasswordList());

            Assert.Equal("pw3", safe.GetHintPassword("hint3"));
            safe.RemoveHint("hint3");
            Assert.False(safe.HintExists("hint3"));
            // An unknown hint gives an empty password; the name holds an apostrophe, so a quote
            // character in a name must not break the lookup.
            Assert.Equal("", safe.GetHintPassword("it's"));
            ArrayList hints = new ArrayList();
            safe.RefreshHintListView(hints);
            // The remaining hint names come back in order, with hint3 gone.
            Assert.Equal(new[] { "hint1", "hint2", "hint4", "hint5" }, hints.Cast<string>());
        }

        [Fact]
        public void FileStoreGivesTheOriginalBytesBack()
        {
            CryptoSafeData safe = NewSafe();
            string folder = TestPlatform.NewFolder("store");
            string original = Path.Combine(folder, "plain.bin");
            // 5000 bytes of i*7 taken mod 256, so the pattern repeats and contains every byte
            // value.
            byte[] bytes = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(original, bytes);

            string stored = Path.Combine(folder, "stored.bin");
            safe.AddFileToCryptoStorage(original, stored);
            // The stored copy must differ from the plain bytes.
            Assert.NotEqual(bytes, File.ReadAllBytes(stored));
            Assert.Equal(bytes, safe.DecryptFromDisk(stored).ToArray());
            safe.DecryptFileToTempFolder(stored, Path.Combine(folder, "copy.bin"));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, "copy.bin")));

            // Another safe has another folder key.
            Assert.Null(NewSafe().DecryptFromDisk(stored));
            Assert.ThrowsAny<Exception>(() => NewSafe().DecryptFileToTempFolder(stored, Path.Combine(folder, "other.bin")));

            // A file that cannot be stored is not marked as stored.
            safe.CryptoStorageDataSetChanged = false;
            Assert.ThrowsAny<Exception>(() => safe.AddFileToCryptoStorage(Path.Combine(folder, "missing.bin"), Path.Combine(folder, "missing.enc")));
            // The changed flag is raised only after a successful add.
            Assert.False(safe.CryptoStorageDataSetChanged);

            // A shorter icon written over a longer one leaves none of it behind.
            safe.EncryptExecIconToDisk(new MemoryStream(bytes), Path.Combine(folder, "icon"));
            MemoryStream icon = new MemoryStream();
            icon.Write(bytes, 0, 100);
            safe.EncryptExecIconToDisk(icon, Path.Combine(folder, "icon"));
            // After 5000 bytes are overwritten by 100, decryption returns exactly those 100 bytes,
            // so the file was cut to its new length.
            Assert.Equal(bytes.Take(100), safe.DecryptExecIconFromDisk(Path.Combine(folder, "icon")));
        }

        [Fact]
        public void FileStoreDirectoryIsKeptEncrypted()
        {
            CryptoSafeData safe = NewSafe();
            DataObjectItem item = new DataObjectItem();
            item.HashName = "h1";
            item.FileName = "report.doc";
            item.FileSize = 1234;
            item.WriteTime = new DateTime(2020, 5, 6, 7, 8, 9);
            safe.AddCryptoStorageFileName(item);
            // A rename returns the hash name of the item; an unknown hash name gives an empty
            // string.
            Assert.Equal("h1", safe.RenameCryptoStorageItem("renamed.doc", "h1"));
            Assert.Equal("", safe.RenameCryptoStorageItem("x", "missing"));

            string file = Path.Combine(TestPlatform.NewFolder("store"), "directory.xml");
            safe.SaveCryptoStorageDataSet(file);
            Assert.DoesNotContain("renamed.doc", File.ReadAllText(file));
            // Neither the plain file name nor its Base64 form appears on disk.
            Assert.DoesNotContain(EZCryptoAPI.Base64Encode("renamed.doc"), File.ReadAllText(file));

            safe.LoadCryptoStorageDataSet(file);
            DataObjectItem loaded = safe.GetCryptoFileProperty("h1");
            Assert.Equal("renamed.doc", loaded.FileName);
            Assert.Equal(1234, loaded.FileSize);
            Assert.Equal(item.WriteTime, loaded.WriteTime);

            safe.RemoveCryptoStorageFileName("h1");
            Assert.Equal("", safe.GetCryptoStorageFileName("h1"));
            // After removal the lookup gives an item with an empty FileName, not null.
            Assert.Equal("", safe.GetCryptoFileProperty("h1").FileName);

            // Another safe's key opens no directory, and says so; a missing directory starts empty.
            CryptoSafeData other = NewSafe();
            Assert.ThrowsAny<Exception>(() => other.LoadCryptoStorageDataSet(file));
            // A missing directory file raises nothing and leaves the directory empty.
            other.LoadCryptoStorageDataSet(file + ".missing");
            Assert.Equal("", other.GetCryptoStorageFileName("h1"));

            // A directory that cannot be written says so, and keeps its changes marked.
            safe.RemoveCryptoStorageFileName("h1");
            Assert.ThrowsAny<Exception>(() => safe.SaveCryptoStorageDataSet(Path.Combine(file, "missing.xml")));
            // The removal marked the directory as changed, and the failed save does not clear that
            // mark.
            Assert.True(safe.CryptoStorageDataSetChanged);
        }

        [Fact]
        public void RegistrationRejectsSignaturesThatDoNotVerify()
        {
            CryptoSafeData safe = NewSafe();
            Assert.False(safe.ApplyActivationKey(TrialKey));
            // A plain Base64 string is rejected just as the key above is.
            Assert.False(safe.ApplyActivationKey("bm90IGEga2V5"));
            Assert.False(safe.IsRegistered);

            string file = Path.Combine(TestPlatform.NewFolder("safe"), "safe.dat");
            safe.SaveDataSet(file);
            string signature = "";
            // An unregistered safe fails the check but still fills in the signature through the
            // ref argument.
            Assert.False(new CryptoSafeData().VerifyRegistration(ref signature, file));
            Assert.NotEqual("", signature);

            string email = "", date = "";
            safe.GetRegistrationInfo(ref email, ref date);
            Assert.Contains("@", email);
            Assert.NotEqual("", date);
        }

        [Fact]
        public void SignaturesAndPublicKeyBlocksAreCheckedForReal()
        {
            RSACryptoServiceProvider key = new RSACryptoServiceProvider(1024);
            byte[] data = EZCryptoAPI.StringToByte("someone@example.com 1/2/2020");
            RSACrypto rsa = new RSACrypto();
            // RSACrypto is given only the public half of the key.
            rsa.PublicKeyXML = key.ToXmlString(false);
            byte[] signature = key.SignData(data, new SHA1CryptoServiceProvider());
            Assert.True(rsa.VerifySignature(data, signature));
            // Changing one bit of the data must make the same signature fail.
            data[0] ^= 1;
            Assert.False(rsa.VerifySignature(data, signature));

            // A type 1 block made with the private key: 00 01 FF.. 00 message.
            RSAParameters p = key.ExportParameters(true);
            byte[] message = EZCryptoAPI.StringToByte("token\rtoken");
            // For a 1024-bit key the block has 128 bytes. With an 11-byte message, index 0 stays
            // 0, index 1 is 1, 0xFF fills indexes 2 to 115, index 116 stays 0 as the separator,
            // and the message takes 117 to 127.
            byte[] block = new byte[p.Modulus.Length];
            block[1] = 1;
            for (int i = 2; i < block.Length - message.Length - 1; i++)
                block[i] = 0xFF;
            Array.Copy(message, 0, block, block.Length - message.Length, message.Length);
            // Turns big-endian bytes into a BigInteger: reversing makes them little-endian, and
            // the extra zero byte keeps the number positive.
            Func<byte[], BigInteger> number = b => new BigInteger(b.Reverse().Concat(new byte[] { 0 }).ToArray());
            // Raw private-key exponentiation, block^D mod Modulus, turned back to big-endian with
            // leading zero bytes dropped.
            byte[] encrypted = BigInteger.ModPow(number(block), number(p.D), number(p.Modulus)).ToByteArray().Reverse().SkipWhile(b => b == 0).ToArray();

            EZRSA ezrsa = new EZRSA();
            ezrsa.FromXmlString(key.ToXmlString(false));
            Assert.Equal(message, ezrsa.DoPublic(encrypted));
            // An unencrypted block does not produce a valid type 1 block under the public key, so
            // DoPublic returns null.
            Assert.Null(ezrsa.DoPublic(block));
        }

        [Fact]
        public void LanguagesAreLookedUpSavedAndLoaded()
        {
            MultiLanguage language = new MultiLanguage();
            Assert.Equal("English", ((LanguageListItem)language.GetLanguages()[0]).Language);
            language.UpdateLanguage("Title", "0", "Setup");
            language.UpdateLanguage("Title", "1", "Instalar");
            language.UpdateLanguage("Title", "0", "Setup 2");
            // An empty text does not overwrite the stored one, so "Setup 2" stays.
            language.UpdateLanguage("Title", "0", "");
            Assert.Equal("Setup 2", language["Title"]);
            Assert.Equal("Instalar", language["Title", "1"]);
            // An unknown key gives an empty string.
            Assert.Equal("", language["it's"]);

            string file = Path.Combine(TestPlatform.NewFolder("language"), "lang.dat");
            language.SaveXml(file);
            // The saved file does not hold the text in plain form.
            Assert.DoesNotContain("Instalar", File.ReadAllText(file));
            MultiLanguage loaded = new MultiLanguage();
            Assert.True(loaded.LoadXml(file));
            // Setting CurrentLanguage changes what the one-argument indexer returns.
            loaded.CurrentLanguage = "1";
            Assert.Equal("Instalar", loaded["Title"]);

            File.WriteAllText(file, "not a language file");
            Assert.False(new MultiLanguage().LoadXml(file));
        }

        [Fact]
        public void OrdersAreStoredAndPaidOrdersGetTheirKeyByMail()
        {
            string file = Path.Combine(TestPlatform.NewFolder("orders"), "orders.xml");
            EZProductRegistration registration = new EZProductRegistration(file);
            // A fixed key function makes the mailed key predictable for the check below.
            registration.ActivationKeyFunction = (email, date, product) => "KEY-" + product + "-" + email;
            SortedList order = new SortedList();
            // The order id contains an apostrophe, which storing and looking up the order must
            // survive.
            order[EZProductRegistration.Field_Order_Id] = "A'1";
            order[EZProductRegistration.Field_Registered_Email] = "buyer@example.com";
            order[EZProductRegistration.Field_Registered_Name] = "Buyer";
            order[EZProductRegistration.Field_Registered_Product_1] = "EZGINA";
            order[EZProductRegistration.Field_Order_Status] = "0";
            registration.UpdateRegistrationDatabase(EZProductRegistration.OrderStatus.NewOrderStatus, order);
            Assert.Contains("buyer@example.com", File.ReadAllText(file));

            order[EZProductRegistration.Field_Order_Status] = "2";
            order[EZProductRegistration.Field_Paid_Amount] = "0";
            new EZProductRegistration(file).UpdateRegistrationDatabase(EZProductRegistration.OrderStatus.RefundedOrderStatus, order);
            // The refund is written through a separate instance and read back through a third one,
            // so the status has reached the file, and the order is updated in row 0 rather than
            // added again.
            Assert.Equal("2", new EZProductRegistration(file).RegistrationDatabase.Tables[0].Rows[0][EZProductRegistration.Field_Order_Status]);

            // A local SMTP server on port 25 receives the mail; the port must be free for the test
            // to run.
            SimpleSmtpServer server = SimpleSmtpServer.Start(25);
            try
            {
                order[EZProductRegistration.Field_Order_Status] = "1";
                order[EZProductRegistration.Field_Paid_Amount] = "9.95";
                registration.UpdateRegistrationDatabase(EZProductRegistration.OrderStatus.PaidOrderStatus, order);
                // A paid order sends exactly one mail, to the registered address, and the body
                // carries the key.
                Assert.Equal(1, server.ReceivedEmailCount);
                SmtpMessage mail = server.ReceivedEmail[0];
                Assert.Equal("buyer@example.com", mail.ToAddresses[0].Address);
                Assert.Contains("KEY-EZGINA-buyer@example.com", mail.MessageParts[0].BodyData);
            }
            finally
            {
                server.Stop();
            }
            // The paid amount is also saved to the file.
            Assert.Contains("9.95", File.ReadAllText(file));
        }

        [Fact]
        public void InvoiceLinesPriceQuantityAndTax()
        {
            Product product = Product.EZGinaProduct();
            InvoiceItem line = new InvoiceItem(product, "INV-1", 3);
            // Three units at 9.95 each.
            Assert.Equal(29.85m, line.Price);
            Assert.Equal(0m, line.Taxes);
            product.Taxable = true;
            product.TaxRate = 8;
            // The tax is read from the product when asked: 8% of 29.85 is 2.388, even though the
            // rate was set after the line was made.
            Assert.Equal(2.388m, line.Taxes);
            line.AddToQuantity(-1);
            // Two units remain, 2 × 9.95.
            Assert.Equal(19.90m, line.Price);
            Assert.Equal("EZGINA Activation Key", line.ProductName);
        }

        [Fact]
        public void FunctionThreadRunsItsCallbackInTheBackground()
        {
            ManualResetEvent done = new ManualResetEvent(false);
            object seen = null;
            bool background = false;
            ExcuteFunctionThread worker = new ExcuteFunctionThread("parameter");
            worker.ExcuteFunctionCallback = p => { seen = p; background = Thread.CurrentThread.IsBackground; done.Set(); };
            worker.Start();
            Assert.True(done.WaitOne(5000));
            Assert.Equal("parameter", seen);
            // The callback gets the constructor's parameter and runs on a background thread.
            Assert.True(background);

            ExcuteFunctionThread noParameter = new ExcuteFunctionThread(null);
            noParameter.ExcuteFunctionCallback = p => done.Reset();
            noParameter.Start();
            noParameter.mWorkerThread.Join();
            // The event is still set, so with a null parameter the thread ends without calling the
            // callback.
            Assert.True(done.WaitOne(0));
        }

        [Fact]
        public void LocationsAreEqualByName()
        {
            LocationListItem a = new LocationListItem { Location = "bank", Password = "1" };
            LocationListItem b = new LocationListItem { Location = "bank", Password = "2" };
            // Equality and the hash code depend on Location only, so differing passwords do not
            // matter.
            Assert.True(a == b && a.Equals(b) && a.GetHashCode() == b.GetHashCode());
            // Comparing with null works from either side, and an item is never equal to a plain
            // string.
            Assert.True(a != null && null != a && !a.Equals(null) && !a.Equals("bank"));
            Assert.True((LocationListItem)null == null);
        }

        [Fact]
        public void KeyboardTypesIntoItsBox()
        {
            TextBox box = new TextBox();
            new Dialogs().Run(() =>
            {
                ezKeyboard keyboard = new ezKeyboard();
                keyboard.EditingBox = box;
                keyboard.Show();
                // Each button is named "Button" followed by the index of its key in the private
                // KeyRectMap list, so pressing a key clicks that button.
                Action<string> press = key => keyboard.Controls.OfType<Button>()
                    .First(b => b.Name == "Button" + Private.Get<SortedList>(keyboard, "KeyRectMap").IndexOfKey(key)).PerformClick();
                press("a");
                // Shift applies to the next key only, giving "B" and then "c".
                press("SHIFT"); press("b"); press("c");
                // Caps lock makes "d" into "D", leaves "-" as it is, and the second LOCK turns it
                // off.
                press("LOCK"); press("d"); press("-"); press("LOCK");
                press("SHIFT"); press("1");
                // SHIFT then 1 gave "!"; SPACE adds a space, and backspace removes the "e" again.
                press("SPACE"); press("e"); press("BKSP");
                keyboard.Close();
            });
            // Adding up the presses above gives "aBcD-! ".
            Assert.Equal("aBcD-! ", box.Text);
        }
    }
}
