/*
 * Keeps a table of product registrations in an XML file and updates it as an order's status
 * changes. The constructor loads the file at the given path, or builds an empty table with twelve
 * string columns when no file exists. UpdateRegistrationDatabase then sends each order's
 * SortedList, keyed by the Field_ constants, down one of three paths: add a row, update the stored
 * amount and status, or update them and mail activation keys. Every change rewrites the whole
 * DataSet to the same path. AddRegistrationWaitHandle is reset while an update runs and set when
 * it finishes, so other threads can wait for it.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Net.Mail;

namespace Utilities
{
    public class EZProductRegistration
    {

        /// <summary>
        /// Table name used when the table is created, searched with Select and given new rows. A
        /// loaded file is not given this schema, so its table must already carry this name.
        /// </summary>
        public const string ZenroLia_RegisteredTable = "ZenroLia_RegisteredTable";
        /// <summary>
        /// GenerateRegistrationEmail also reaches the five product columns by building
        /// "Registered_Product_" plus 1 to 5, so these values must keep that pattern.
        /// </summary>
        public const string Field_Registered_Product_1 = "Registered_Product_1";
        public const string Field_Registered_Product_2 = "Registered_Product_2";
        public const string Field_Registered_Product_3 = "Registered_Product_3";
        public const string Field_Registered_Product_4 = "Registered_Product_4";
        public const string Field_Registered_Product_5 = "Registered_Product_5";

        public const string Field_Registered_Name = "Registered_Name";
        public const string Field_Registered_Email = "Registered_Email";
        /// <summary>
        /// The column name and the SortedList key are both this exact string, so incoming order
        /// data must use it as written.
        /// </summary>
        public const string Field_Registered_Zip = "Field_Registered_Zip";

        public const string Field_Registered_Date = "Registered_Date";
        public const string Field_Order_Id = "Registered_OrderId";
        public const string Field_Order_Status = "Registered_OrderStatus";
        public const string Field_Paid_Amount = "Paid_Amount";

        /// <summary>
        /// A manual-reset event: once an update sets it, it stays signalled until the next update
        /// resets it, so every waiter is released, not just one.
        /// </summary>
        public EventWaitHandle AddRegistrationWaitHandle = new ManualResetEvent(false);

        private string mPath = "";

        /// <summary>
        /// Called once for each non-empty product column to produce the key text placed in the
        /// email; when it is null, no product blocks are written.
        /// </summary>
        public ActivationKeyFunctionType ActivationKeyFunction;
        public SortedList PayPalIPN;
        public Stream RequestStream;
        /// <summary>
        /// Holds every registration in memory, and each save writes all rows back to mPath.
        /// </summary>
        public DataSet RegistrationDatabase;

        /// <summary>
        /// The stored status column is copied as text from the order data, not from this value,
        /// which only chooses the path taken.
        /// </summary>
        public enum OrderStatus
        {
            NewOrderStatus = 0,
            PaidOrderStatus = 1,
            RefundedOrderStatus = 2,
            CancelledOrderStatus = 3
        }

        public EZProductRegistration(string path)
        {
            // The path is set before loading because InitRegistrationDataSet reads from it and
            // every later save writes to it.
            mPath = path;
            InitRegistrationDataSet();
        }

        private void InitRegistrationDataSet()
        {
            try
            {
                // The DataSet name becomes the root element of the XML that WriteXml produces.
                RegistrationDatabase = new DataSet("ZenroLiaRegistrationDataBase");

                if (File.Exists(mPath))
                {
                    // ReadXml infers the table and its columns from the file contents.
                    RegistrationDatabase.ReadXml(mPath);
                }
                else
                {
                    // Nothing is written to disk for a new file until the first update saves the
                    // DataSet.
                    DataTable RegisteredTable = RegistrationDatabase.Tables.Add(ZenroLia_RegisteredTable);

                    RegisteredTable.Columns.Add(Field_Registered_Product_1, typeof(String));
                    RegisteredTable.Columns.Add(Field_Registered_Product_2, typeof(String));
                    RegisteredTable.Columns.Add(Field_Registered_Product_3, typeof(String));
                    RegisteredTable.Columns.Add(Field_Registered_Product_4, typeof(String));
                    RegisteredTable.Columns.Add(Field_Registered_Product_5, typeof(String));
                    RegisteredTable.Columns.Add(Field_Registered_Name, typeof(String));
                    RegisteredTable.Columns.Add(Field_Registered_Email, typeof(String));
                    RegisteredTable.Columns.Add(Field_Registered_Zip, typeof(String));
                    RegisteredTable.Columns.Add(Field_Registered_Date, typeof(String));
                    RegisteredTable.Columns.Add(Field_Order_Id, typeof(String));
                    RegisteredTable.Columns.Add(Field_Order_Status, typeof(String));
                    RegisteredTable.Columns.Add(Field_Paid_Amount, typeof(String));
                }
            }
            catch (Exception)
            {
            }
        }


        public void UpdateRegistrationDatabase(OrderStatus status, SortedList orderInfo)
        {
            // Reset comes first so that a thread starting to wait during this update blocks until
            // the Set at the end.
            AddRegistrationWaitHandle.Reset();

            switch (status)
            {
                case OrderStatus.NewOrderStatus:
                    // New orders are appended even when the same order id already exists; later
                    // lookups use only the first match.
                    AddRegistration(orderInfo);
                    break;

                case OrderStatus.RefundedOrderStatus:
                // Refunds and cancellations only change the stored amount and status of an
                // existing order; no email is sent.
                case OrderStatus.CancelledOrderStatus:
                    {
                        // A null SortedList or a missing or empty order id skips the lookup, and
                        // nothing is saved.
                        if (orderInfo != null && orderInfo[Field_Order_Id] != null
                            && (String)orderInfo[Field_Order_Id] != String.Empty)
                        {
                            // Single quotes are doubled so the id stays one literal in the
                            // DataTable filter; for example, id AB'1 gives Registered_OrderId=
                            // 'AB''1'.
                            string filter = Field_Order_Id + "= '" + ((String)orderInfo[Field_Order_Id]).Replace("'", "''") + "'";
                            DataRow[] rows = RegistrationDatabase.Tables[ZenroLia_RegisteredTable].Select(filter);

                            // Only the first matching row is updated, and an unknown order id
                            // leaves the file untouched.
                            if (rows != null && rows.Length > 0)
                            {
                                rows[0][Field_Paid_Amount] = (String)orderInfo[Field_Paid_Amount];
                                rows[0][Field_Order_Status] = (String)orderInfo[Field_Order_Status];
                                RegistrationDatabase.WriteXml(mPath);
                            }
                        }
                    }
                    break;

                case OrderStatus.PaidOrderStatus:
                    // Paid orders get the same amount and status update as refunds, followed by
                    // the activation email.
                    GenerateRegistrationEmail(orderInfo);
                    break;

                default:
                    break;
            }

            // Signals any thread waiting on the handle that this update has completed.
            AddRegistrationWaitHandle.Set();
        }


        /// <summary>
        /// Finds the stored row for the paid order and saves its new amount and status. It then
        /// builds a plain-text message with one key block per product and sends it by SMTP to the
        /// stored email address.
        /// </summary>
        private void GenerateRegistrationEmail(SortedList orderInfo)
        {
            if (orderInfo == null
                || orderInfo[Field_Order_Id] == null
                || (String)orderInfo[Field_Order_Id] == String.Empty)
            {
                return;
            }

            string filter = Field_Order_Id + "= '" + ((String)orderInfo[Field_Order_Id]).Replace("'", "''") + "'";

            DataRow[] rows = RegistrationDatabase.Tables[ZenroLia_RegisteredTable].Select(filter);

            // An order id that was never added as a new order produces no update and no email.
            if (rows == null || rows.Length == 0)
            {
                return;
            }

            rows[0][Field_Paid_Amount] = (String)orderInfo[Field_Paid_Amount];
            rows[0][Field_Order_Status] = (String)orderInfo[Field_Order_Status];

            // The row is saved before the email is built, so the stored payment state does not
            // depend on the send succeeding.
            RegistrationDatabase.WriteXml(mPath);

            string product = "";

            // Email and date come from the stored row, not from the paid order data. They are the
            // same inputs passed to the key function for every product.
            string email = (string)rows[0][Field_Registered_Email];
            string date = (string)rows[0][Field_Registered_Date];

            String strEmail = "Thanks for using Our Product(s)\r\n\r\n";

            strEmail += "Name: " + (string)rows[0][Field_Registered_Name] + "\r\n";
            strEmail += "Email: " + email + "\r\n\r\n";
            strEmail += "For customer support email your questions to: support@vendor.example\r\n\r\n";
            strEmail += "or visit our support page at: http://www.vendor.example/default.aspx?PAGE=3&PRODUCT=ZENROLIA&LAN=0&\r\n\r\n";
            strEmail += "By installing or activating the ZenroLia software you agree to comply with the attached\r\n";
            strEmail += "End-user License Agreement (EULA).\r\n\r\n";

            string key = "";

            // Walks the five product columns in order; for example, products "A", "", "C", "", ""
            // produce key blocks for A and C only.
            for (int i = 1; i <= 5; i++)
            {
                product = (string)rows[0]["Registered_Product_" + i.ToString()];

                if (product != null && product != String.Empty && ActivationKeyFunction != null)
                {
                    key = ActivationKeyFunction(email, date, product);

                    strEmail += product + "\r\n";
                    strEmail += "Copy only the text in between these lines and paste it in the activation box of the program:\r\n\r\n";
                    strEmail += "-------------------------------------------------------------------------\r\n";

                    // An empty key still writes the dashed block, just with nothing between the
                    // lines.
                    if (key != String.Empty)
                    {
                        strEmail += key;
                    }

                    strEmail += "\r\n-------------------------------------------------------------------------\r\n\r\n";
                }
            }

            strEmail += "End-user License Agreement (EULA)\r\n\r\n";
            strEmail += "NO WARRANTY\r\n\r\n";
            strEmail += "ZENROLIA IS DISTRIBUTED \"AS IS\", WITHOUT WARRANTY OF ANY KIND, EXPRESS OR IMPLIED, \r\n";
            strEmail += "INCLUDING BUT NOT LIMITED TO THE WARRANTIES OF MERCHANTABILITY, FITNESS FOR A PARTICULAR \r\n";
            strEmail += "PURPOSE AND NONINFRINGEMENT OF THIRD PARTY RIGHTS. IN NO EVENT SHALL THE COPYRIGHT HOLDER \r\n";
            strEmail += "OR HOLDERS INCLUDED IN THIS NOTICE BE LIABLE FOR ANY CLAIM, OR ANY SPECIAL INDIRECT OR \r\n";
            strEmail += "CONSEQUENTIAL DAMAGES, OR ANY DAMAGES WHATSOEVER RESULTING FROM LOSS OF USE, DATA OR \r\n";
            strEmail += "PROFITS, WHETHER IN AN ACTION OF CONTRACT, NEGLIGENCE OR OTHER TORTIOUS ACTION, ARISING \r\n";
            strEmail += "OUT OF OR IN CONNECTION WITH THE USE OR PERFORMANCE OF THIS SOFTWARE.\r\n\r\n";
            strEmail += "Any attempt to reverse-engineer or to thwart the license protection of this software is \r\n";
            strEmail += "prohibited. \r\n\r\n";
            strEmail += "Distribution of the Shareware Edition \r\n\r\n";
            strEmail += "You may use the shareware version of this program for personal non-commercial purpose. You \r\n";
            strEmail += "may copy the Evaluation Edition distribution files, without any modifications; distribute \r\n";
            strEmail += "the Evaluation Edition of the software and documentation via electronic means without \r\n";
            strEmail += "charging for such service. \r\n\r\n";
            strEmail += "Registered Edition \r\n\r\n";
            strEmail += "Pelvalio Software Solutions grants you the following rights provided that you comply with \r\n";
            strEmail += "all terms and conditions of this EULA: \r\n\r\n";
            strEmail += "You may install and use the Software on an unlimited number of computers so long as you are \r\n";
            strEmail += "the only individual using the Software. ZenroLia's activation key entitles the holder to \r\n";
            strEmail += "use the program and obtain all program updates and email customer support. The activation \r\n";
            strEmail += "key does not expire. The purchase price of the activation key is US$9.95. \r\n\r\n";
            strEmail += "The activation key, which is necessary to enable all the supported features of this \r\n";
            strEmail += "software, will be emailed to you upon completion of your purchase order. You shall not \r\n";
            strEmail += "distribute the activation key or the program files which has been activated with your \r\n";
            strEmail += "activation key. Doing so will be in non-compliance with this agreement and will result in \r\n";
            strEmail += "black-listing of your activation key. It will not be possible to obtain program updates and \r\n";
            strEmail += "customer support with black-listed activation key. It is your responsibility to safeguard \r\n";
            strEmail += "and protect your activation key.";

            // The message has a plain-text UTF-8 subject and body and high priority.
            MailMessage mailMessage = new MailMessage();

            mailMessage.To.Add(email);
            mailMessage.From = new MailAddress("mailadmin@vendor.example", "vendor.example", Encoding.UTF8);
            mailMessage.Subject = "Pelvalio Software Solutions Product Activation Key(s)";
            mailMessage.SubjectEncoding = Encoding.UTF8;
            mailMessage.Body = strEmail;
            mailMessage.BodyEncoding = Encoding.UTF8;
            mailMessage.IsBodyHtml = false;
            mailMessage.Priority = MailPriority.High;
            // Host and credentials are set here in code rather than taken from the client's
            // defaults.
            SmtpClient client = new SmtpClient();

            client.Host = "mail.vendor.example";
            client.UseDefaultCredentials = false;
            NetworkCredential basicCredential = new NetworkCredential("mailadmin@vendor.example", "<SMTP_PASSWORD>");
            client.Credentials = basicCredential;

            // A failed send is caught and its message is kept only in the local string. The caller
            // sees no error, and the saved status stays as updated above.
            try
            {
                client.Send(mailMessage);
            }
            catch (Exception ex)
            {
                strEmail = ex.Message;
            }
        }

        /// <summary>
        /// Appends one row with every column taken from the order data and saves the file. A
        /// SortedList indexer returns null for an absent key, so absent keys become empty strings.
        /// </summary>
        private void AddRegistration(SortedList orderInfo)
        {
            DataTable registeredTable = RegistrationDatabase.Tables[ZenroLia_RegisteredTable];
            DataRow newRow = registeredTable.NewRow();

            // The row is attached to the table before its fields are filled, so each assignment
            // below edits the attached row.
            registeredTable.Rows.Add(newRow);
            newRow[Field_Registered_Product_1] = orderInfo[Field_Registered_Product_1] == null ? "" : (String)orderInfo[Field_Registered_Product_1];
            newRow[Field_Registered_Product_2] = orderInfo[Field_Registered_Product_2] == null ? "" : (String)orderInfo[Field_Registered_Product_2];
            newRow[Field_Registered_Product_3] = orderInfo[Field_Registered_Product_3] == null ? "" : (String)orderInfo[Field_Registered_Product_3];
            newRow[Field_Registered_Product_4] = orderInfo[Field_Registered_Product_4] == null ? "" : (String)orderInfo[Field_Registered_Product_4];
            newRow[Field_Registered_Product_5] = orderInfo[Field_Registered_Product_5] == null ? "" : (String)orderInfo[Field_Registered_Product_5];
            newRow[Field_Registered_Name] = orderInfo[Field_Registered_Name] == null ? "" : (String)orderInfo[Field_Registered_Name];
            newRow[Field_Registered_Email] = orderInfo[Field_Registered_Email] == null ? "" : (String)orderInfo[Field_Registered_Email];
            newRow[Field_Registered_Date] = orderInfo[Field_Registered_Date] == null ? "" : (String)orderInfo[Field_Registered_Date];
            newRow[Field_Registered_Zip] = orderInfo[Field_Registered_Zip] == null ? "" : (String)orderInfo[Field_Registered_Zip];
            newRow[Field_Order_Id] = orderInfo[Field_Order_Id] == null ? "" : (String)orderInfo[Field_Order_Id];
            newRow[Field_Order_Status] = orderInfo[Field_Order_Status] == null ? "" : (String)orderInfo[Field_Order_Status];
            newRow[Field_Paid_Amount] = orderInfo[Field_Paid_Amount] == null ? "" : (String)orderInfo[Field_Paid_Amount];

            // Rewrites the whole file, so each new registration is saved as soon as it is added.
            RegistrationDatabase.WriteXml(mPath);
        }

        /// <summary>
        /// Signature of the key generator: it takes the stored email, date and product name and
        /// returns the text to paste; an empty result leaves the key block blank.
        /// </summary>
        public delegate String ActivationKeyFunctionType(String email, String date, String product);
    }
}
