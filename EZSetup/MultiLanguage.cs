/*
 * Stores translated strings in a DataSet and looks them up by text key and language code.
 * UpdateLanguage creates the text table on first use and inserts or overwrites one row per key and
 * code pair, while the indexers read it back, the one-argument form using CurrentLanguage. SaveXml
 * and LoadXml move the whole DataSet to and from a file as Base64 text that has passed through
 * RijndaelCrypto with a fixed key string. GetLanguages lists a separate language table, or a
 * single English entry with code "0" when that table is absent or empty.
 */
using System;
using System.Data;
using System.Collections;
using System.IO;

namespace EZSetup
{
    public class MultiLanguage
    {
        //////////////////////////////////////////////////////////////////////////
        // DataTable and field name for caching languages
        public const string Language_Table = "Language_Table";
        public const string Field_Language = "Language";
        public const string Field_Language_Code = "Language_Code";

        //////////////////////////////////////////////////////////////////////////
        // DataTable and field name for caching MultiLanguage text
        public const string MultiLanguage_Table = "MultiLanguage_Table";
        public const string Field_Text_Key = "Text_Key";
        public const string Field_Language_Text = "Language_Text";

        /// <summary>
        /// Starts as "0", the code of GetLanguages' English fallback, so lookups work before any
        /// language is chosen.
        /// </summary>
        public String CurrentLanguage = "0";

        // Language Dataset
        public DataSet LanguageDataSet = new DataSet("MultiLanguage");

        ////////////////////////////////////////////////////////////////////////////
        // Constructor
        public MultiLanguage()
        {
            
        }

        // Escapes single quotes for use inside a DataTable filter expression
        private static String EscapeFilterValue(String value)
        {
            if (value == null)
            {
                return value;
            }
            // Doubling quotes keeps a value inside its filter literal; e.g. key "it's" becomes
            // Text_Key='it''s' instead of ending the string early.
            return value.Replace("'", "''");
        }

        ////////////////////////////////////////////////////////////////////////////
        // Loads multi language text from dataset
        public string this[String key, String language]
        {
            get
            {
                string retval = "";

                // Confirm table exists
                if (LanguageDataSet.Tables.Count == 0 ||
                    LanguageDataSet.Tables[MultiLanguage_Table] == null ||
                     LanguageDataSet.Tables[MultiLanguage_Table].Rows.Count == 0)
                {
                    return retval;
                }

                // Key and code must both match exactly; the first matching row supplies the text.
                String selected_string = "Text_Key='" + EscapeFilterValue(key) + "'" + " AND Language_Code='" + EscapeFilterValue(language) + "'";
                DataRow[] LanguageList = LanguageDataSet.Tables[MultiLanguage_Table].Select(selected_string);
                if (LanguageList == null || LanguageList.Length == 0)
                {
                    return retval;
                }

                retval = (String)(LanguageList[0])[Field_Language_Text];
                return retval;
            }
        }

        public String this[String key]
        {
            get
            {
                // CurrentLanguage is read at call time, so changing it switches all later lookups.
                return this[key,CurrentLanguage];
            }
        }

        public void SaveXml(String path)
        {
            // GetXml serializes the data without its schema, and that text is what gets encrypted
            // as UTF-8 bytes.
            String xmlString = LanguageDataSet.GetXml();
            RijndaelCrypto RijndaelEncrypt = new RijndaelCrypto();
            byte[] encrypedStringbytes = RijndaelEncrypt.Encrypt(ManagedCryptoAPI.StringToByte(xmlString), ManagedCryptoAPI.StringToByte("LANGUAGE_FILE_KEY_PLACEHOLDER"));
            xmlString = ManagedCryptoAPI.Base64Encode(encrypedStringbytes);
            // Any existing file is replaced; unlike LoadXml, exceptions here reach the caller.
            using (StreamWriter fs = new StreamWriter(path))
            {
                fs.Write(xmlString);
            }
        }

        public bool LoadXml(string path)
        {
            bool retval = true;

            try
            {
                String loadedXML = File.ReadAllText(path);
                byte[] encrypedStringbytes = ManagedCryptoAPI.Base64Decode(loadedXML);
                RijndaelCrypto RijndaelDecrypt = new RijndaelCrypto();
                // Reverses SaveXml step by step: Base64 decode, then Decrypt with the same key
                // string, then UTF-8 decoding.
                encrypedStringbytes = RijndaelDecrypt.Decrypt(encrypedStringbytes, ManagedCryptoAPI.StringToByte("LANGUAGE_FILE_KEY_PLACEHOLDER"));
                loadedXML = ManagedCryptoAPI.ByteToString(encrypedStringbytes);

                TextReader textReader = new StringReader(loadedXML);
                // ReadXml adds the file's tables and rows to whatever LanguageDataSet already
                // holds; any exception along the way makes the method return false.
                LanguageDataSet.ReadXml(textReader);
            }
            catch (Exception ex)
            {
                retval = false;
            }

            return retval;
        }

        public ArrayList GetLanguages()
        {
            ArrayList retval = new ArrayList();
            
            LanguageListItem new_item = null;

            // Indexing a missing table name returns null, so both an absent and an empty table
            // take the English fallback.
            if (LanguageDataSet.Tables.Count == 0 ||
                    LanguageDataSet.Tables[Language_Table] == null ||
                     LanguageDataSet.Tables[Language_Table].Rows.Count == 0)
            {
                new_item = new LanguageListItem();
                new_item.Language = "English";
                new_item.Language_Code = "0";
                retval.Add(new_item);
                return retval;
            }

            DataRow dr = null;
            // Yields one item per row in table order; each row needs string Language and
            // Language_Code values for the casts to succeed.
            for (int i = 0; i < LanguageDataSet.Tables[Language_Table].Rows.Count; i++)
            {
                dr = LanguageDataSet.Tables[Language_Table].Rows[i];

                new_item = new LanguageListItem();
                new_item.Language = (String)dr[Field_Language];
                new_item.Language_Code = (String)dr[Field_Language_Code];
                retval.Add(new_item);
            }

            return retval;
        }

        public void UpdateLanguage(String key,String lancode,String lantext)
        {
            // A null or empty key, code or text makes the call do nothing, so an entry can never
            // be set to an empty string.
            if( key == null || key == String.Empty ||
                lancode == null || lancode == String.Empty ||
                lantext == null || lantext == String.Empty )
            {
                return;
            }

            DataTable languageTable = null;

            // Create a new dataTable if the dataTable does not exist.
            if (LanguageDataSet.Tables.Count == 0 ||
                LanguageDataSet.Tables[MultiLanguage_Table] == null)
            {
                // The three string columns carry the names the indexer filters and reads.
                languageTable = new DataTable(MultiLanguage_Table);
                languageTable.Columns.Add(Field_Text_Key, typeof(String));
                languageTable.Columns.Add(Field_Language_Code, typeof(String));
                languageTable.Columns.Add(Field_Language_Text, typeof(String));
                LanguageDataSet.Tables.Add(languageTable);
            }
            languageTable = LanguageDataSet.Tables[MultiLanguage_Table];

            String selectString = "Text_Key='" + EscapeFilterValue(key) + "'" + " AND Language_Code='" + EscapeFilterValue(lancode) + "'";
            DataRow[] rows = languageTable.Select(selectString);

            // No item exist in database, so create new row
            if (rows == null || rows.Length == 0)
            {
                DataRow dr = languageTable.NewRow();
                languageTable.Rows.Add(dr);
                dr[Field_Text_Key] = key;
                dr[Field_Language_Code] = lancode;
                dr[Field_Language_Text] = lantext;
            }
            else
            {
                // Only the first matching row changes; this method never adds a second row for a
                // pair, so duplicates can only come from loaded data.
                rows[0][Field_Language_Text] = lantext;
            }
        }
    }
}
