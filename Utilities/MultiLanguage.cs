/*
 * Stores translated UI strings in a DataSet. One table maps a text key plus a language code to
 * text, and another lists the available languages. UpdateLanguage adds or replaces entries, the
 * indexers look them up by key and language (or CurrentLanguage), and GetLanguages lists the
 * languages with a fallback default. SaveXml and LoadXml move the DataSet to and from disk as its
 * XML, encrypted with RijndaelCrypto under a fixed key and Base64-encoded, so both sides must use
 * the same key.
 */
#region System Directives

using System;
using System.Data;
using System.IO;
using System.Collections;

using EZCrypto;

#endregion

namespace Utilities
{
    /// <summary>
    /// Provides multiple language text retrieving from a single XML string
    /// </summary>
    public class MultiLanguage
    {
        #region Variables

        public const string Language_Table = "Language_Table";
        public const string Field_Language = "Language";
        public const string Field_Language_Code = "Language_Code";

        public const string MultiLanguage_Table = "MultiLanguage_Table";
        public const string Field_Text_Key = "Text_Key";
        public const string Field_Language_Text = "Language_Text";

        /// <summary>
        /// Language code used by the one-argument indexer. "0" matches the default entry that
        /// GetLanguages returns when no language table exists.
        /// </summary>
        public string CurrentLanguage = "0";

        public bool UpdateLanguageDataFile;

        /// <summary>
        /// Holds both tables, which LoadXml or UpdateLanguage fill.
        /// </summary>
        public DataSet LanguageDataSet = new DataSet("MultiLanguage");

        #endregion

        #region Constructor-Destructor

        public MultiLanguage() : base()
        {

        }

        #endregion

        #region Public Voids

        /// <summary>
        /// Writes the XML text encrypted and then Base64-encoded; StreamWriter creates or
        /// overwrites the file. Unlike LoadXml, encryption and write errors reach the caller.
        /// </summary>
        public void SaveXml(string path)
        {
            string xml = LanguageDataSet.GetXml();

            RijndaelCrypto rc = new RijndaelCrypto();
            byte[] ciphertextBytes = rc.Encrypt(
                EZCryptoAPI.StringToByte(xml),
                EZCryptoAPI.StringToByte("LANGUAGE_FILE_KEY_PLACEHOLDER"));

            xml = EZCryptoAPI.Base64Encode(ciphertextBytes);

            using (StreamWriter outfile = new StreamWriter(path))
                outfile.Write(xml);
        }

        /// <summary>
        /// Reverses SaveXml: decodes the Base64, decrypts, then parses the XML into
        /// LanguageDataSet. Any exception, such as a missing file, bad Base64 or a failed decrypt,
        /// gives false.
        /// </summary>
        public bool LoadXml(string path)
        {
            bool status = true;

            try
            {
                string xml = File.ReadAllText(path);

                byte[] ciphertextBytes = EZCryptoAPI.Base64Decode(xml);
                RijndaelCrypto rc = new RijndaelCrypto();
                ciphertextBytes = rc.Decrypt(
                    ciphertextBytes,
                    EZCryptoAPI.StringToByte("LANGUAGE_FILE_KEY_PLACEHOLDER"));

                xml = EZCryptoAPI.ByteToString(ciphertextBytes);

                TextReader reader = new StringReader(xml);
                LanguageDataSet.ReadXml(reader);
            }
            catch (Exception)
            {
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Adds or updates one translation, and does nothing if any argument is null or empty.
        /// </summary>
        public void UpdateLanguage(string key,string lancode,string lantext)
        {
            if (key == null || key == string.Empty ||
                lancode == null || lancode == string.Empty ||
                lantext == null || lantext == string.Empty)
                return;

            DataTable table = null;

            // The table is created with three string columns on first use, so the Select below
            // always has a table to search.
            if (LanguageDataSet.Tables.Count == 0 ||
                LanguageDataSet.Tables[MultiLanguage_Table] == null)
            {
                // Create table if there is none currently available
                table = new DataTable(MultiLanguage_Table);
                table.Columns.Add(Field_Text_Key, typeof(string));
                table.Columns.Add(Field_Language_Code, typeof(string));
                table.Columns.Add(Field_Language_Text, typeof(string));
                LanguageDataSet.Tables.Add(table);
            }

            table = LanguageDataSet.Tables[MultiLanguage_Table];

            // Single quotes in the key or code are doubled before going into the filter, so a key
            // of it's becomes Text_Key='it''s'.
            string critery = "Text_Key='" + EscapeFilterValue(key) + "' AND Language_Code='" + EscapeFilterValue(lancode) + "'";
            DataRow[] found = table.Select(critery);

            if (found == null || found.Length == 0)
            {
                //If not found create new one
                DataRow row = table.NewRow();
                // The row is added first and its three fields are filled in afterwards.
                table.Rows.Add(row);
                row[Field_Text_Key] = key;
                row[Field_Language_Code] = lancode;
                row[Field_Language_Text] = lantext;
            }
            else
            {
                // Only the first match is updated. Because this method adds a row only when none
                // matches, it never creates a second row for the same key and code.
                found[0][Field_Language_Text] = lantext;
            }
        }

        #endregion

        #region Public Accessors

        /// <summary>
        /// Returns the language string that matched the given key and language in the
        /// LanguageDataSet dataset
        /// </summary>
        /// <returns>Empty string if the key value doesn't exist</returns>
        public string this[string key, string language]
        {
            get
            {
                // A missing table, an empty table and no match all return "", so callers can't
                // tell these cases apart.
                string str = "";

                if (LanguageDataSet.Tables.Count == 0 ||
                    LanguageDataSet.Tables[MultiLanguage_Table] == null ||
                    LanguageDataSet.Tables[MultiLanguage_Table].Rows.Count == 0)
                    return str;

                string critery = "Text_Key='" + EscapeFilterValue(key) + "' AND Language_Code='" + EscapeFilterValue(language) + "'";
                DataRow[] found = LanguageDataSet.Tables[MultiLanguage_Table].Select(critery);

                if (found == null || found.Length == 0)
                    return str;
                str = (string) found[0][Field_Language_Text];

                return str;
            }
        }

        public string this[string key]
        {
            get
            {
                // Looks the key up in CurrentLanguage.
                return this[key, CurrentLanguage];
            }
        }

        #endregion

        #region Public Functions

        // Returns the list of languages supported by the text database
        public ArrayList GetLanguages()
        {
            ArrayList langs = new ArrayList();
            LanguageListItem lstItem = null;

            // With no language table, or an empty one, a single English entry with code "0" is
            // returned.
            if (LanguageDataSet.Tables.Count == 0 ||
                LanguageDataSet.Tables[Language_Table] == null ||
                LanguageDataSet.Tables[Language_Table].Rows.Count == 0)
            {
                lstItem = new LanguageListItem();
                lstItem.Language = "English";
                lstItem.Language_Code = "0";
                langs.Add(lstItem);
                return langs;
            }

            DataRow row = null;
            // Items keep the row order of the language table.
            for (int i = 0; i < LanguageDataSet.Tables[Language_Table].Rows.Count; i++)
            {
                row = LanguageDataSet.Tables[Language_Table].Rows[i];
                lstItem = new LanguageListItem();
                lstItem.Language = (string)row[Field_Language];
                lstItem.Language_Code = (string)row[Field_Language_Code];
                langs.Add(lstItem);
            }

            return langs;
        }

        #endregion

        #region Private Functions

        // Doubles single quotes so a value can be used inside a quoted filter literal
        private static string EscapeFilterValue(string value)
        {
            // Null returns null, which string concatenation in the callers turns into an empty
            // literal.
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion

    }
}
