/*
 * Keeps two encrypted stores in memory and on disk: a directory of stored files and a password
 * safe. The directory (mCryptoStorageDataSet) maps a hash name to a Base64 file name, a size and a
 * write time, and is saved as XML whose single Directory cell holds that directory's XML,
 * encrypted with the virtual-folder key. The safe (mCurrentDataSet) holds locations, hints with
 * their answers, options and that folder key. SaveDataSet encrypts the safe under a random session
 * key, which is wrapped by the concatenated answers of randomly chosen hints and optionally by an
 * admin password. Every file and directory method calls GetVirtualFolderKey, which reads
 * CurrentDataSet, so a safe must be loaded or initialized first. The registration signature is
 * checked with RSA, and that signature string is also the key that encrypts the stored hint list.
 */
namespace Utilities
{
	using System;
	using System.IO;
	using System.Data;
	using System.Collections;
	using System.Windows.Forms;
	using EZCrypto;
	using DataObjectEx;

	public class CryptoSafeData
	{
		/// <summary>
		/// These strings become table and element names in the saved XML, so changing a value stops
		/// existing files from being read.
		/// </summary>
		public const string Directory_Table = "Directory_Table";

		/// <summary>
		/// The value "UniqueName" is also written literally into the Select filters below; the two
		/// must stay equal.
		/// </summary>
		public const string Field_UniqueHash = "UniqueName";
		public const string Field_FileName = "FileName";
		public const string Field_FileSize = "FileSize";
		public const string Field_WriteTime = "WriteTime";

		public const string Locations_Table = "Locations_Table";

		public const string Field_Location = "Location";
		public const string Field_Password = "Password";
		public const string Field_Id = "Id";
		public const string Field_Note1 = "Note1";
		public const string Field_Note2 = "Note2";
		public const string Field_Remarks = "Remarks";

		public const string Hints_Table = "Hints_Table";

		public const string Field_Hint = "Hint";
		public const string Field_HintKey = "HintKey";

		public const string Options_Table = "Options_Table";

		public const string Field_EnableAdmin = "EnableAdmin";
		public const string Field_AdminPassword = "AdminPassword";
		/// <summary>
		/// The stored column name is this exact value; only the constant's name is spelled out in
		/// full.
		/// </summary>
		public const string Field_DisplayTrayIcon = "DisplayTrayIco";
		public const string Field_HotKeyAlt = "HotKeyAlt";
		public const string Field_HotKeyCrl = "HotKeyCrl";
		public const string Field_HotKeyShift = "HotKeyShift";
		public const string Field_HotKeyWin = "HotKeyWin";
		public const string Field_HotKeyChar = "HotKeyChar";

		public const string VirtualFolder_Table = "VirtualFolder_Table";

		public const string Field_VirtualFolderKey = "VirtualFolderKey";

		/// <summary>
		/// Table that always holds exactly one row, the whole saved safe file.
		/// </summary>
		public const string CryptoSafeFile_Table = "CryptoSafeFile";

		public const string Field_Registered_Email = "Registered_Email";
		public const string Field_Registered_Signature = "Registered_Signature";
		public const string Field_Registered_Date = "Registered_Date";

		public const string Field_File_Version = "File_Version";
		public const string Field_Hints = "Hints";
		public const string Field_Admin = "Admin";
		public const string Field_Crypto = "Crypto";
		public const string Field_Hash = "Hash";
		public const string Field_DataSet = "DataSet";

		/// <summary>
		/// Written in Base64 into every saved safe; LoadCurrentDataSet reads it back into
		/// LoadedFileVirsion.
		/// </summary>
		public const string File_Version = "2.0";
				
		/// <summary>
		/// Set by the directory edit methods and by AddFileToCryptoStorage; cleared only by
		/// LoadCryptoStorageDataSet and by a SaveCryptoStorageDataSet that succeeds.
		/// </summary>
		public bool CryptoStorageDataSetChanged = false;

		public MultiLanguage MultiLanguageData;

		/// <summary>
		/// LoadCurrentDataSet sets this to "1.1" when the file has no File_Version column, and to
		/// File_Version when that column decodes to an empty string.
		/// </summary>
		public string LoadedFileVirsion = File_Version;
		/// <summary>
		/// These hold the Base64 strings as they appear in the file row, not decoded text;
		/// GetRegistrationInfo does the decoding.
		/// </summary>
		public string Registered_Email = "";
		public string Registered_Date = "";
		public string Registered_Signature="";
		public bool IsRegistered = false;

		/// <summary>
		/// Dirty flag for the safe. Every edit method sets it, and so does GetVirtualFolderKey when
		/// it creates a key; only UpdateCryptoSafeFile clears it, after the file is written.
		/// </summary>
		bool bDataSetChanged = false;

		/// <summary>
		/// The hint list decrypted from the last loaded safe, as written by GenerateHintsPassword
		/// with " + " between hints; the next save uses it to steer its choice of hints.
		/// </summary>
		string LastHintSet = "";

		/// <summary>
		/// Each directory method creates this as an empty directory when it is still null, so
		/// lookups before a load simply find nothing.
		/// </summary>
		private DataSet mCryptoStorageDataSet;

        /// <summary>
        /// Every column is a string: the size is held as decimal text, and the name and write time
        /// are held in Base64.
        /// </summary>
        private DataSet GetCryptoStorageDataset()
        {
            DataSet dataSet;		
    
			dataSet = new DataSet("CryptoStorageDataset");

			DataTable aDirectoryTable = dataSet.Tables.Add(Directory_Table);
			aDirectoryTable.Columns.Add(Field_UniqueHash,typeof(string));
			aDirectoryTable.Columns.Add(Field_FileName,typeof(string));
			aDirectoryTable.Columns.Add(Field_FileSize, typeof(string));
			aDirectoryTable.Columns.Add(Field_WriteTime, typeof(string));

            return dataSet;
		}

		/// <summary>
		/// Inverse of EZCryptoAPI.Base64Encode applied to a string, as used for the file names and
		/// write times stored in the directory.
		/// </summary>
		public static String FromBase64(String data)
		{
			byte[] b = EZCryptoAPI.Base64Decode(data);
			return EZCryptoAPI.ByteToString(b);
		}

		/// <summary>
		/// Doubles single quotes so the value stays one literal inside a quoted DataTable filter:
		/// O'Neil becomes O''Neil and matches a row holding O'Neil.
		/// </summary>
		private static String EscapeFilterValue(String value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

        /// <summary>
        /// When the hash is not found, returns a new item with its default fields. Only the first
        /// matching row is read. A size or time that fails to parse leaves that field at its
        /// default, while a file name that fails to decode throws to the caller.
        /// </summary>
        public DataObjectItem GetCryptoFileProperty(String filehash)
        {
            DataObjectItem idtag = new DataObjectItem();

            if (mCryptoStorageDataSet == null)
            {
                mCryptoStorageDataSet = GetCryptoStorageDataset();
            }

            string filter = "UniqueName= '" + EscapeFilterValue(filehash) + "'";
            DataRow[] dr = mCryptoStorageDataSet.Tables[Directory_Table].Select(filter);
   
            if (dr == null || dr.Length == 0)
                return idtag;

            idtag.HashName = filehash;
            idtag.FileName = CryptoSafeData.FromBase64((String)dr[0][Field_FileName]);

            try
            {
                // The size is stored as plain decimal text by AddCryptoStorageFileName, so "1024"
                // comes back as 1024.
                idtag.FileSize = Convert.ToInt64((String)dr[0][Field_FileSize]);
            }
            catch (Exception e0)
            {
            }

            try
            {
                // The time was stored as Base64 of DateTime.ToString() and is parsed under the
                // current culture; text that does not parse leaves WriteTime at its default.
                idtag.WriteTime = DateTime.Parse(CryptoSafeData.FromBase64((String)dr[0][Field_WriteTime]));
            }
            catch (Exception e)
            {
            }

            return idtag;
        }

        /// <summary>
        /// Only the stored name changes, so the hash key and the encrypted file on disk stay valid.
        /// Returns oldhash on success and "" when no row matches, which lets the caller tell the
        /// two apart.
        /// </summary>
        public String RenameCryptoStorageItem(String filename, String oldhash)
        {
            if (mCryptoStorageDataSet == null)
            {
                mCryptoStorageDataSet = GetCryptoStorageDataset();
            }

            string filter = "UniqueName= '" + EscapeFilterValue(oldhash) + "'";
            DataRow[] dr = mCryptoStorageDataSet.Tables[Directory_Table].Select(filter);

            if (dr == null || dr.Length == 0)
                return "";

            dr[0][Field_FileName] = EZCryptoAPI.Base64Encode(filename);

            CryptoStorageDataSetChanged = true;

            return oldhash;
        }

        /// <summary>
        /// Returns "" when no row matches, the same value a stored empty name would decode to.
        /// </summary>
        public String GetCryptoStorageFileName(String hash)
        {
            String filename = "";

            if (mCryptoStorageDataSet == null)
            {
                mCryptoStorageDataSet = GetCryptoStorageDataset();
            }

            string filter = "UniqueName= '" + EscapeFilterValue(hash) + "'";
            DataRow[] dr = mCryptoStorageDataSet.Tables[Directory_Table].Select(filter);

            if (dr == null || dr.Length == 0)
                return filename;

            filename = CryptoSafeData.FromBase64((String)dr[0][Field_FileName]);
            return filename;
        }

        /// <summary>
        /// Removes only the first matching row; when nothing matches, the dirty flag is left
        /// untouched.
        /// </summary>
        public void RemoveCryptoStorageFileName(String hash)
        {
            if (mCryptoStorageDataSet == null)
            {
                mCryptoStorageDataSet = GetCryptoStorageDataset();
            }

            string filter = "UniqueName= '" + EscapeFilterValue(hash) + "'";
            DataRow[] dr = mCryptoStorageDataSet.Tables[Directory_Table].Select(filter);

            if (dr == null || dr.Length == 0)
                return;
   
            mCryptoStorageDataSet.Tables[Directory_Table].Rows.Remove(dr[0]);
            CryptoStorageDataSetChanged = true;
        }

        /// <summary>
        /// Appends without checking for an existing hash; every lookup above reads the first match,
        /// so a duplicate row would be shadowed. The row is attached before it is filled, and each
        /// value is written into the attached row.
        /// </summary>
        public void AddCryptoStorageFileName(DataObjectItem lvitag)
        {
            if (mCryptoStorageDataSet == null)
            {
                mCryptoStorageDataSet = GetCryptoStorageDataset();
            }

            DataTable aTable = null;
            DataRow aRow = null;

            aTable = mCryptoStorageDataSet.Tables[Directory_Table];
            aRow = aTable.NewRow();
            aTable.Rows.Add(aRow);
            aRow[Field_UniqueHash] = lvitag.HashName;
            aRow[Field_FileName] = EZCryptoAPI.Base64Encode(lvitag.FileName);
            aRow[Field_FileSize] = lvitag.FileSize.ToString();
            aRow[Field_WriteTime] = EZCryptoAPI.Base64Encode(lvitag.WriteTime.ToString());

            CryptoStorageDataSetChanged = true;
        }

        /// <summary>
        /// Reads the whole file, then decrypts it with the folder key taken as bytes. Returns null
        /// on any failure, such as a missing file or a decryption exception, and closes the stream
        /// on both paths.
        /// </summary>
        public byte[] DecryptExecIconFromDisk(String dstPath)
        {
            byte[] inputByteArray = null;

            String folderKey = GetVirtualFolderKey();

            FileStream fs = null;
            try
            {
                fs = new FileStream(dstPath, FileMode.Open, FileAccess.Read);
                inputByteArray = new byte[fs.Length];
                fs.Read(inputByteArray, 0, inputByteArray.Length);

                RijndaelCrypto rc = new RijndaelCrypto();
                inputByteArray = rc.Decrypt(inputByteArray, EZCryptoAPI.StringToByte(folderKey));
            }
            catch (Exception ex)
            {
                inputByteArray = null;
            }

            if (fs != null)
            {
                fs.Close();
            }

            return inputByteArray;
        }

        /// <summary>
        /// Encrypts the stream's whole buffer, whatever its current position, with the folder key.
        /// Exceptions are caught and not rethrown, so the caller cannot tell whether the file was
        /// written.
        /// </summary>
        public void EncryptExecIconToDisk(MemoryStream ms, String dstPath)
        {
            String folderKey = GetVirtualFolderKey();

            FileStream fs = null;
            try
            {
                byte[] ba = ms.ToArray();

                RijndaelCrypto rc = new RijndaelCrypto();
                ba = rc.Encrypt(ba, EZCryptoAPI.StringToByte(folderKey));

                // Create truncates an existing file, so no tail of a longer one is left.
                fs = new FileStream(dstPath, FileMode.Create, FileAccess.Write);
                fs.Write(ba, 0, ba.Length);
            }
            catch (Exception ex)
            {
            }

            if (fs != null)
            {
                fs.Close();
            }
        }

        /// <summary>
        /// Undoes AddFileToCryptoStorage in reverse order: it decrypts the whole file into memory,
        /// then gunzips it. The result is rewound so readers start at its first byte. Any failure
        /// returns null.
        /// </summary>
        public MemoryStream DecryptFromDisk(String srcPath)
        {
            String folderKey = GetVirtualFolderKey();

            MemoryStream plainTextMS = null;
            try
            {
                // Throws if no safe is loaded, because GetVirtualFolderKey dereferences
                // CurrentDataSet.
                plainTextMS = RijndaelCrypto.DecryptFileToMemoryStream(srcPath, folderKey);
                plainTextMS = EZCryptoAPI.GZipDecompressMemoryToMemory(plainTextMS);
                plainTextMS.Seek(0, SeekOrigin.Begin);
            }
            catch (Exception ex)
            {
                plainTextMS = null;
            }
            return plainTextMS;
        }

        /// <summary>
        /// Runs the same decryption, then decompresses straight to dstPath. A false result is
        /// turned into an exception, so the caller sees a single failure path.
        /// </summary>
        public void DecryptFileToTempFolder(String srcPath, String dstPath)
        {
            String folderKey = GetVirtualFolderKey();
            try
            {
                MemoryStream plainTextMS = RijndaelCrypto.DecryptFileToMemoryStream(srcPath, folderKey);
                if (!EZCryptoAPI.GZipDecompressMemoryToFile(plainTextMS, dstPath))
                    throw new Exception("The file could not be decrypted to " + dstPath);
            }
            catch (Exception ex)
            {
                // The caller learns that there is no usable file.
                throw;
            }
        }

        /// <summary>
        /// Compresses the file and then encrypts it under the folder key into dstPath. It adds no
        /// directory row; the caller records the item with AddCryptoStorageFileName. The dirty flag
        /// is set only once the write has succeeded.
        /// </summary>
        public void AddFileToCryptoStorage(String srcPath, String dstPath)
        {
            String folderKey = GetVirtualFolderKey();
            try
            {
                MemoryStream compressedMs = EZCryptoAPI.GZipCompressFileToMemory(srcPath);
                RijndaelCrypto rc = new RijndaelCrypto();
                if (!rc.EncryptMemoryStreamToFile(compressedMs, dstPath, folderKey))
                    throw new Exception("The file could not be stored as " + dstPath);
            }
            catch (Exception ex)
            {
                // Nothing was stored: the caller learns it, and the directory stays unchanged.
                throw;
            }
            CryptoStorageDataSetChanged = true;
        }

        /// <summary>
        /// The outer file is a one-row dataset whose Directory cell holds Base64 of the encrypted
        /// directory XML, the mirror of SaveCryptoStorageDataSet. The inner XML is read with an
        /// inferred schema. The dirty flag is cleared on both the loaded and the fresh-empty path.
        /// </summary>
        public void LoadCryptoStorageDataSet(String filenamepath)
        {
            String directoryXML = "";

            try
            {
                DataSet tempDataSetLoad = new DataSet("CryptoStorageDirectoryDataset");
                tempDataSetLoad.ReadXml(filenamepath);

                // An outer file with no row throws here; because the file exists, the catch below
                // rethrows.
                byte[] ba = EZCryptoAPI.Base64Decode((String)tempDataSetLoad.Tables[Directory_Table].Rows[0]["Directory"]);
                String folderKey = GetVirtualFolderKey();
                RijndaelCrypto rc = new RijndaelCrypto();
                ba = rc.Decrypt(ba, EZCryptoAPI.StringToByte(folderKey));
                directoryXML = EZCryptoAPI.ByteToString(ba);

                TextReader tr = new StringReader(directoryXML);

                mCryptoStorageDataSet = new DataSet("CryptoStorageDataset");
                mCryptoStorageDataSet.ReadXml(tr);
            }
            catch (Exception ex)
            {
                // A directory file that cannot be read is not replaced by an empty directory, which
                // a later save would write over it; only a missing one starts empty.
                if (File.Exists(filenamepath))
                    throw;
                // Reached only when the directory file does not exist, as on first use.
                mCryptoStorageDataSet = GetCryptoStorageDataset();
            }
            CryptoStorageDataSetChanged = false;
        }

        /// <summary>
        /// Does nothing when no directory was ever loaded or created. Otherwise it wraps the
        /// directory's XML, without schema, in the encrypted one-cell format that
        /// LoadCryptoStorageDataSet reads.
        /// </summary>
        public void SaveCryptoStorageDataSet(String filenamepath)
        {
            if (mCryptoStorageDataSet == null)
            {
                return;
            }

            try
            {
                String folderKey = GetVirtualFolderKey();
                DataSet tempDataSetSave = new DataSet("CryptoStorageDirectoryDataset");

                DataTable tmpTable = tempDataSetSave.Tables.Add(Directory_Table);
                tmpTable.Columns.Add("Directory",typeof(string));

                DataRow tmpRow = tmpTable.NewRow();
                tmpTable.Rows.Add(tmpRow);

                String directoryXML = mCryptoStorageDataSet.GetXml();
                byte[] ba = EZCryptoAPI.StringToByte(directoryXML);
                RijndaelCrypto rc = new RijndaelCrypto();
                ba = rc.Encrypt(ba, EZCryptoAPI.StringToByte(folderKey));

                tmpRow["Directory"] = EZCryptoAPI.Base64Encode(ba);

                tempDataSetSave.WriteXml(filenamepath);
            }
            catch (Exception ex)
            {
                // Not saved: the caller learns it, and the changes stay marked.
                throw;
            }

            CryptoStorageDataSetChanged = false;
        }

        /// <summary>
        /// Accepts two key formats. If the key contains the uppercase hex of a fixed SHA1 hash, it
        /// is read as plain text split on '&amp;', with fields starting at index 1. Otherwise the
        /// whole key is Base64 that ezrsa.DoPublic turns into text split on carriage returns, with
        /// fields starting at index 0. Either way the three fields are Base64 email, date and
        /// signature. Any failure, including too few tokens, returns false and leaves the
        /// registration fields unchanged.
        /// </summary>
        public bool ApplyActivationKey(String encryptedkey)
        {
            bool retCode = false;
            try
            {
                byte[] key = EZCryptoAPI.SHA1Hash("pelvalio-virtual.com");

                String message = encryptedkey;
                int lead = 0;
                char sep = (char)0x0d;

                if (encryptedkey.IndexOf(EZCryptoAPI.HashToHexString(key).ToUpper()) < 0)
                {
                    EZRSA ezrsa = new EZRSA();
                    ezrsa.FromXmlString("<RSAKeyValue><Modulus>pq5pTB+wZELdNoFxg5zFjgO+f/HpJCBqWeh8Nv7Eo6MGDBPSbbDh+cgJ/q15EYqVOnQdbQrpQrjp44Uurfj+n+0dyGHMxdoNlMHUPtU3Ahkil74m3gTPYxg5TbpwlUIEYOyZbTMEx65hCrdSaJxMBtzhAMskm6RRJVCmTLJQ0Ok=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
                    key = ezrsa.DoPublic(EZCryptoAPI.Base64Decode(encryptedkey));
                    message = EZCryptoAPI.ByteToString(key);
                }
                else
                {
                    lead = 1;
                    sep = '&';
                }

                // For the marker form, "X&E&D&S" splits into X, E, D, S and lead 1 selects E, D
                // and S. For the other form, "E\rD\rS" with lead 0 selects the same three fields.
                String[] tokens = message.Split(sep);

                key = EZCryptoAPI.Base64Decode(tokens[lead]);
                message = EZCryptoAPI.ByteToString(key);

                key = EZCryptoAPI.Base64Decode(tokens[lead + 1]);
                message = message + " " + EZCryptoAPI.ByteToString(key);

                key = EZCryptoAPI.Base64Decode(tokens[lead + 2]);

            // The signed text is the decoded email, a space, then the decoded date, built the same
            // way as in VerifyRegistration, so a key accepted here also verifies when the saved
            // file is reloaded.
            RSACrypto rsa = new RSACrypto();
            rsa.PublicKeyXML = "<RSAKeyValue><Modulus>pq5pTB+wZELdNoFxg5zFjgO+f/HpJCBqWeh8Nv7Eo6MGDBPSbbDh+cgJ/q15EYqVOnQdbQrpQrjp44Uurfj+n+0dyGHMxdoNlMHUPtU3Ahkil74m3gTPYxg5TbpwlUIEYOyZbTMEx65hCrdSaJxMBtzhAMskm6RRJVCmTLJQ0Ok=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

                if (rsa.VerifySignature(EZCryptoAPI.StringToByte(message), key))
                {
                    // Stores the Base64 tokens unchanged, in the same form as the file row uses.
                    Registered_Email = tokens[lead];
                    Registered_Date = tokens[lead + 1];
                    Registered_Signature = tokens[lead + 2];
                    IsRegistered = true;
                    retCode = true;
                }
            }
            catch (Exception ex)
            {
                retCode = false;
            }

            return retCode;
        }

        /// <summary>
        /// Builds a fresh one-row safe-file dataset. When registered, it writes the current
        /// registration into the row; otherwise it copies the row's fixed fallback values into the
        /// Registered_* fields. After any call, those fields therefore hold either the applied
        /// registration or the fallback.
        /// </summary>
        private System.Data.DataSet InitializePasswordFileDataset()
        {
            DataSet PasswordFileDataset;

            PasswordFileDataset = new DataSet("CryptoSafeFileDataSet");

            DataTable aCryptoSafeFileTable = new DataTable(CryptoSafeFile_Table);
            PasswordFileDataset.Tables.Add(aCryptoSafeFileTable);

            aCryptoSafeFileTable.Columns.Add(Field_Registered_Email, typeof(string));
            aCryptoSafeFileTable.Columns.Add(Field_Registered_Signature, typeof(string));
            aCryptoSafeFileTable.Columns.Add(Field_Registered_Date, typeof(string));
            aCryptoSafeFileTable.Columns.Add(Field_File_Version, typeof(string));
            aCryptoSafeFileTable.Columns.Add(Field_Hints, typeof(string));
            aCryptoSafeFileTable.Columns.Add(Field_Admin, typeof(string));
            aCryptoSafeFileTable.Columns.Add(Field_Crypto, typeof(string));
            aCryptoSafeFileTable.Columns.Add(Field_Hash, typeof(string));
            aCryptoSafeFileTable.Columns.Add(Field_DataSet, typeof(string));

            DataRow aRow = aCryptoSafeFileTable.NewRow();
            aCryptoSafeFileTable.Rows.Add(aRow);
            // Fallback registration values, kept in the same Base64 form as a file row.
            aRow[Field_Registered_Email] =        "bm90LXJlZ2lzdGVyZWRAZXotcHJpdmFjeS5uZXQ=";
            aRow[Field_Registered_Date] =        "MTIvMi8yMDA5IDQ6MTc6MzMgUE0g";
            aRow[Field_Registered_Signature] =        "nBe1en7GhZJkfCOkAn6W/9eWgea+6VbqsNo4XIcEOrAe4yEGLuzhfeOrW1nbnb4Vyacw3eDyvlFKaHwQNfD6x3GqnEK6Oq0dIxzXCHH7He2CAKznpK7KMBRotlJZfJCQ5ylh2UTfHVYzq2BsKsyfkOMijbr2XRu225p/DuvmUww=";
            aRow[Field_File_Version] = EZCryptoAPI.Base64Encode(File_Version);

            if (IsRegistered)
            {
                aRow[Field_Registered_Email] = Registered_Email;
                aRow[Field_Registered_Date] = Registered_Date;
                aRow[Field_Registered_Signature] = Registered_Signature;
            }
            else
            {
                Registered_Email = (String)aRow[Field_Registered_Email];
                Registered_Date = (String)aRow[Field_Registered_Date];
                Registered_Signature = (String)aRow[Field_Registered_Signature];
            }

            return PasswordFileDataset;
        }

        /// <summary>
        /// Checks the RSA signature over the row's decoded email and date. On success it adopts the
        /// row's values; on failure it overwrites the row with the current values, which changes
        /// the caller's dataset. signature then receives the row's signature, which the callers use
        /// as the key for the hints. A missing table or row returns false with signature "".
        /// </summary>
        public bool VerifyRegistration(ref String signature, System.Data.DataSet theCryptoFile)
        {
            signature = "";

            bool retCode = false;

            try
            {
                // Called only for its side effect: the Registered_* fields must be filled before
                // the failure branch copies them into the row.
                InitializePasswordFileDataset();
                DataRow aRow = theCryptoFile.Tables[CryptoSafeFile_Table].Rows[0];

                String email = (String)aRow[Field_Registered_Email];
                byte[] inputByteArray = EZCryptoAPI.Base64Decode(email);
                String document = EZCryptoAPI.ByteToString(inputByteArray);

                email = (String)aRow[Field_Registered_Date];
                inputByteArray = EZCryptoAPI.Base64Decode(email);
                document = document + " " + EZCryptoAPI.ByteToString(inputByteArray);

                inputByteArray = EZCryptoAPI.Base64Decode((String)aRow[Field_Registered_Signature]);

                RSACrypto rsa = new RSACrypto();
                rsa.PublicKeyXML = "<RSAKeyValue><Modulus>pq5pTB+wZELdNoFxg5zFjgO+f/HpJCBqWeh8Nv7Eo6MGDBPSbbDh+cgJ/q15EYqVOnQdbQrpQrjp44Uurfj+n+0dyGHMxdoNlMHUPtU3Ahkil74m3gTPYxg5TbpwlUIEYOyZbTMEx65hCrdSaJxMBtzhAMskm6RRJVCmTLJQ0Ok=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                if (rsa.VerifySignature(EZCryptoAPI.StringToByte(document), inputByteArray))
                {
                    Registered_Email = (String)aRow[Field_Registered_Email];
                    Registered_Date = (String)aRow[Field_Registered_Date];
                    Registered_Signature = (String)aRow[Field_Registered_Signature];
                    IsRegistered = true;
                    retCode = true;
                }
                else
                {
                    aRow[Field_Registered_Email] = Registered_Email;
                    aRow[Field_Registered_Date] = Registered_Date;
                    aRow[Field_Registered_Signature] = Registered_Signature;
                    IsRegistered = false;
                }

                signature = (String)aRow[Field_Registered_Signature];
            }
            catch (Exception ex)
            {
                retCode = false;
            }

            return retCode;
        }

        /// <summary>
        /// Refreshes the Registered_* fields, then decodes them; malformed Base64 throws, because
        /// nothing here catches it.
        /// </summary>
        public void GetRegistrationInfo(ref String email, ref String date)
        {
            InitializePasswordFileDataset();
            byte[] b = EZCryptoAPI.Base64Decode(Registered_Email);
            email = EZCryptoAPI.ByteToString(b);
            b = EZCryptoAPI.Base64Decode(Registered_Date);
            date = EZCryptoAPI.ByteToString(b);
        }

        /// <summary>
        /// Any read or parse failure of the file returns false with signature "".
        /// </summary>
        public bool VerifyRegistration(ref String signature, String filepath)
        {
            signature = "";

            bool retCode = false;

            try
            {
                DataSet tempDataSetLoad = new DataSet("CryptoSafeFileDataSet");
                tempDataSetLoad.ReadXml(filepath);

                retCode = VerifyRegistration(ref signature, tempDataSetLoad);
            }
            catch (Exception ex)
            {
                retCode = false;
            }

            return retCode;
        }

        /// <summary>
        /// Builds a fresh dataset instead of reading the existing file, so every field is rewritten
        /// and WriteXml replaces the whole file.
        /// </summary>
        private void UpdateCryptoSafeFile(String filepath, String hints, byte[] adminpassword, byte[] sessionid, byte[] hash, byte[] xml)
        {
            DataRow aRow = null;

            DataSet mPasswordFileDataset = InitializePasswordFileDataset();
            if (mPasswordFileDataset.Tables[CryptoSafeFile_Table].Rows.Count == 0)
            {
                DataTable aCryptoSafeFileTable = mPasswordFileDataset.Tables[CryptoSafeFile_Table];
                aRow = aCryptoSafeFileTable.NewRow();
                aCryptoSafeFileTable.Rows.Add(aRow);
            }

            aRow = mPasswordFileDataset.Tables[CryptoSafeFile_Table].Rows[0];
            String thekeytoken = "";
            // Yields the signature string that becomes the hint key. Readers obtain the same key
            // from the saved row, because this call leaves the current registration in it.
            VerifyRegistration(ref thekeytoken, mPasswordFileDataset);

            RijndaelCrypto rijndaelCrypto = new RijndaelCrypto();
              
            // The signature text, taken as bytes, is the encryption key for the hint list.
            byte[] encryptedCryptoHints = rijndaelCrypto.Encrypt(EZCryptoAPI.StringToByte(hints), EZCryptoAPI.StringToByte(thekeytoken));

            /// Save the cryptosafe
            aRow[Field_File_Version] = EZCryptoAPI.Base64Encode(File_Version);
            aRow[Field_Hints] = EZCryptoAPI.Base64Encode(encryptedCryptoHints);
            // Admin holds either the session key wrapped by the admin password or a placeholder
            // hash (see SaveDataSet); Crypto holds the session key wrapped by the hint-answer
            // password.
            aRow[Field_Admin] = EZCryptoAPI.Base64Encode(adminpassword);
            aRow[Field_Crypto] = EZCryptoAPI.Base64Encode(sessionid);
            aRow[Field_Hash] = EZCryptoAPI.Base64Encode(hash);
            aRow[Field_DataSet] = EZCryptoAPI.Base64Encode(xml);

            mPasswordFileDataset.WriteXml(filepath);

            // Reached only after WriteXml returns, so a failed write leaves the safe marked as
            // changed.
            bDataSetChanged = false;
        }

		public bool DataSetChanged
		{
			get { return bDataSetChanged; }
		}

		DataSet mCurrentDataSet = null;

		public DataSet CurrentDataSet
		{
			get { return mCurrentDataSet; }
		}

		/// <summary>
		/// Picks up to four distinct hints at random while skipping those in the exclusion list. It
		/// returns them joined by " + ", together with their answers concatenated in the same order
		/// as the password. With no hints, both outputs stay empty.
		/// </summary>
		void GenerateHintsPassword(out string hints, out string password)
		{
			hints = "";
			password = "";

			ArrayList hintsList = new ArrayList();
	
			int count = CurrentDataSet.Tables[Hints_Table].Rows.Count;
			if (count == 0)
			{
				return;
			}

			for (int i = 0; i < count; i++)
			{
				hintsList.Add((String)CurrentDataSet.Tables[Hints_Table].Rows[i][Field_Hint]);
			}

			ArrayList lastHintsList = new ArrayList();
			String[] tokens = LastHintSet.Split('+');
			for (int i = 0; i < tokens.Length; i++)
			{
				lastHintsList.Add(tokens[i]);
			}

			// With exactly five hints and more than three remembered tokens, drops the entries at
			// positions 1, 2 and 3: [t0, t1, t2, t3, t4] becomes [t0, t4].
			if (hintsList.Count == 5 && lastHintsList.Count > 3)
			{
				lastHintsList.RemoveAt(1);
				lastHintsList.RemoveAt(1);
				lastHintsList.RemoveAt(1);
			}

			int nHint = 0;
			int randpos = 0;
			String hintitem = "";

			// Each random byte chooses one index. The loop ends after four picks or after 300
			// bytes, so fewer hints are returned when most are excluded or when fewer than four
			// exist.
			byte[] ba = EZCryptoAPI.GenerateCryptoRandomBuffer(300);
			for (int i = 0; i < ba.Length; i++)
			{
				if (nHint > 3)
				{
					return;
				}

				// With count 6, a byte of 200 gives 200 % 6 = 2, which is the third hint.
				randpos = ba[i] % count;
				hintitem = (String) hintsList[randpos];

				if (!lastHintsList.Contains(hintitem))
				{
					if (hints != string.Empty)
					{
						hints += " + ";
					}

					hints += hintitem;
					password += GetHintPassword(hintitem);
					// Adding the pick to the exclusion list stops the same hint from being chosen
					// twice in one password.
					lastHintsList.Add(hintitem);
					nHint++;
				}
			}
		}

		/// <summary>
		/// Joins hints and answers with "\r" in the same row order, so line i of hintspasswords
		/// answers line i of hints. Rows whose Hint is empty are filtered out.
		/// </summary>
		public void GetEZGinaLogonCrypto(out string hints, out string hintspasswords)
		{
			hints = "";
			hintspasswords = "";
			string condition = "Hint<> ''";
			DataRow[] dr = CurrentDataSet.Tables[Hints_Table].Select(condition);

			if (dr == null || dr.Length == 0)
				return;

            DataRow item;
			for (int i=0;i<dr.Length;i++)
			{
				if (hints != string.Empty)
				{
					hints += "\r";
				}
				if (hintspasswords != string.Empty)
				{
					hintspasswords += "\r";
				}

				item = dr[i];
				hints += (String)item[Field_Hint];
				hintspasswords += (String)item[Field_HintKey];
			}
		}

		/// <summary>
		/// Hashes the safe's XML, encrypts it under a fresh 32-byte session key, then wraps that
		/// key with the concatenated answers of the hints chosen now. Unlocking needs those answers
		/// in the same order, and the chosen hints are saved encrypted so they can be shown at the
		/// unlock prompt.
		/// </summary>
		public void SaveDataSet(String filepath)
		{
			try
			{
				string hints;
				string password;

				bool adminflag;
				String adminpassword;
				GetAdminOptions(out adminflag, out adminpassword);
				GenerateHintsPassword(out hints, out password);

				string xml = CurrentDataSet.GetXml();
				byte[] hash = EZCryptoAPI.SHA256Hash(xml);
				RijndaelCrypto rc = new RijndaelCrypto();
				byte[] sessionkey = EZCryptoAPI.GenerateCryptoRandomBuffer(32);
				byte[] encryptedXml = rc.Encrypt(EZCryptoAPI.StringToByte(xml), sessionkey);
				byte[] encryptedSessionkey = rc.Encrypt(sessionkey, EZCryptoAPI.StringToByte(password));
				byte[] encryptedadminsessionkey = null;
				if (adminflag)
				{
					encryptedadminsessionkey = rc.Encrypt(sessionkey, EZCryptoAPI.StringToByte(adminpassword));
				}
				else
				{
					// With admin disabled, the Admin slot holds the SHA256 of the content hash
					// instead of a copy of the session key.
					encryptedadminsessionkey = EZCryptoAPI.SHA256Hash(hash);
				}
                
				UpdateCryptoSafeFile(filepath, hints, encryptedadminsessionkey,encryptedSessionkey, hash, encryptedXml);
			}
			catch (Exception ex)
			{
				// Not saved: the caller learns it, and DataSetChanged stays set.
				throw;
			}
		}

		/// <summary>
		/// Needs only the registration signature, not the password, so the hint prompt can be read
		/// before unlocking. Any failure returns "".
		/// </summary>
		public String GetCryptoSafePasswordHints(String filepath)
		{
			String hints = "";

			try
			{
                DataSet tempPasswordFileDataset = new DataSet("CryptoSafeFileDataSet");
				tempPasswordFileDataset.ReadXml(filepath);

                String thekeytoken = "";
				VerifyRegistration(ref thekeytoken, tempPasswordFileDataset);

				DataRow aRow = tempPasswordFileDataset.Tables[CryptoSafeFile_Table].Rows[0];

				String p = (String) aRow[Field_Hints];
				byte[] ba = EZCryptoAPI.Base64Decode(p);

                RijndaelCrypto rc = new RijndaelCrypto();

				ba = rc.Decrypt(ba,EZCryptoAPI.StringToByte(thekeytoken));
				hints = EZCryptoAPI.ByteToString(ba);
			}
			catch (Exception ex)
			{
				hints = "";
			}

			return hints;
		}

		/// <summary>
		/// Decrypts the hint list, reads the version, unwraps the session key with the password,
		/// decrypts the XML and checks its hash. Any failure sets CurrentDataSet to null, which
		/// callers must check, because most methods here dereference it. LastHintSet is set before
		/// the password is tried, so it is updated even when the password is wrong.
		/// </summary>
		public void LoadCurrentDataSet(String filepath, String password)
		{
			try
			{
				DataSet tempPasswordFileDataset = new DataSet("CryptoSafeFileDataSet");
				tempPasswordFileDataset.ReadXml(filepath);

                DataTable tempCryptoSafeFileTable = tempPasswordFileDataset.Tables[CryptoSafeFile_Table];
                
                DataRow aRow = tempCryptoSafeFileTable.Rows[0];

                String thekeytoken = "";
				VerifyRegistration(ref thekeytoken, tempPasswordFileDataset);

                RijndaelCrypto rc = new RijndaelCrypto();

				String p = (String) aRow[Field_Hints];
				byte[] ba = EZCryptoAPI.Base64Decode(p);
				ba = rc.Decrypt(ba,EZCryptoAPI.StringToByte(thekeytoken));
				LastHintSet = EZCryptoAPI.ByteToString(ba);

				LoadedFileVirsion = "1.1";
				if (tempCryptoSafeFileTable.Columns.Contains(Field_File_Version))
				{
					p = (String) aRow[Field_File_Version];
					ba = EZCryptoAPI.Base64Decode(p);
					p = EZCryptoAPI.ByteToString(ba);
					LoadedFileVirsion = (p == null || p == string.Empty) ? File_Version : p;
				}

				p = (String) aRow[Field_Admin];
				byte[] adminpassword = EZCryptoAPI.Base64Decode(p);

				p = (String) aRow[Field_Crypto];
				byte[] sessionkey = EZCryptoAPI.Base64Decode(p);

				p = (String) aRow[Field_Hash];
				byte[] hash = EZCryptoAPI.Base64Decode(p);
                String base64Hash = EZCryptoAPI.HashToHexString(hash).ToUpper();

				p = (String) aRow[Field_DataSet];
				byte[] encryptedxml = EZCryptoAPI.Base64Decode(p);

                // A null result counts as the wrong password; the admin slot is then tried with
                // the same password, and a second null aborts the load.
                sessionkey = rc.Decrypt(sessionkey, EZCryptoAPI.StringToByte(password));

                if (sessionkey == null)
                {
                    sessionkey = rc.Decrypt(adminpassword, EZCryptoAPI.StringToByte(password));
                    if (sessionkey == null)
                    {
                        throw new Exception();
                    }
                }
				byte[] xml = rc.Decrypt(encryptedxml, sessionkey);

				hash = EZCryptoAPI.SHA256Hash(xml);
				// Compares the uppercase hex of the stored hash with that of the decrypted
				// content; any difference aborts the load, so tampered or wrongly decrypted data
				// is never loaded.
				if (base64Hash != EZCryptoAPI.HashToHexString(hash).ToUpper())
				{
					throw new Exception();
				}

				p = EZCryptoAPI.ByteToString(xml);

				TextReader tr = new StringReader(p);

				// Unnamed dataset whose schema is inferred from the decrypted XML.
				mCurrentDataSet = new DataSet();
				mCurrentDataSet.ReadXml(tr);
			}
			catch (Exception ex)
			{
				mCurrentDataSet = null;
			}
		}

		/// <summary>
		/// Keys the list by location, so entries come back sorted by name and a later row with the
		/// same location replaces an earlier one. Returns an empty list when the table is missing
		/// or empty.
		/// </summary>
		public SortedList LocationPasswordList()
		{
			SortedList myLocationList = new SortedList();

			if (CurrentDataSet.Tables[Locations_Table] == null ||
				CurrentDataSet.Tables[Locations_Table].Rows.Count == 0)
			{
				return myLocationList;
			}
			
			string condition = "Location<> ''";
			DataRow[] dr = CurrentDataSet.Tables[Locations_Table].Select(condition);

			if (dr == null || dr.Length == 0)
				return myLocationList;

            DataRow item = null;
			LocationListItem myListItem = null;
			for (int i=0;i<dr.Length;i++)
			{
				item = dr[i];
				myListItem = new LocationListItem();
				myListItem.Location = (string) item[Field_Location];
				myListItem.Password = (string) item[Field_Password];
				myListItem.Id = (string) item[Field_Id];
				myListItem.Note1 = (string) item[Field_Note1];
				myListItem.Note2 = (string) item[Field_Note2];
				myListItem.Remarks = (string) item[Field_Remarks];

				myLocationList[myListItem.Location] = myListItem;
			}

			return myLocationList;
		}

		/// <summary>
		/// When answers are hidden, each one is replaced by the hex SHA1 of the answer plus the
		/// current tick count, so the shown text reveals neither the answer nor its length and
		/// changes on every refresh.
		/// </summary>
		public void RefreshHintListView(System.Windows.Forms.ListView hintsListView, bool bShowHintPassword)
		{
			hintsListView.Items.Clear();

			string condition = "Hint<> ''";
			DataRow[] dr = CurrentDataSet.Tables[Hints_Table].Select(condition);

			if (dr == null || dr.Length == 0)
				return;

			string thehint = "";
			string theHintPassword = "";
            byte[] theHintPasswordHash=null;

			string[] items = null;
            DataRow item = null;
			System.Windows.Forms.ListViewItem it = null;
			for (int i=0;i<dr.Length;i++)
			{
				item = dr[i];
				thehint = (string) item[Field_Hint];
				theHintPassword = (String) item[Field_HintKey];

				if (!bShowHintPassword)
				{
                    theHintPasswordHash = EZCryptoAPI.SHA1Hash(theHintPassword+DateTime.Now.Ticks.ToString());
                    theHintPassword = EZCryptoAPI.HashToHexString(theHintPasswordHash);
				}

				items = new string[] {thehint,theHintPassword};
				it = new System.Windows.Forms.ListViewItem(items);
				hintsListView.Items.Add(it);
			}

		}

		/// <summary>
		/// Same filter as the ListView overload, but collects only the hint texts.
		/// </summary>
		public void RefreshHintListView(System.Collections.ArrayList hintsList)
		{
			hintsList.Clear();

			string condition = "Hint<> ''";
			DataRow[] dr = CurrentDataSet.Tables[Hints_Table].Select(condition);

			if (dr == null || dr.Length == 0)
				return;

			string thehint = "";
            DataRow item = null;
			for (int i=0;i<dr.Length;i++)
			{
				item = dr[i];
				thehint = (string) item[Field_Hint];

				hintsList.Add(thehint);
			}
		}

		/// <summary>
		/// Replaces the current safe with four empty tables and default options: admin off, tray
		/// icon on, no modifier keys, hot key "k". No folder key is created; GetVirtualFolderKey
		/// makes one on first use. The option calls also set the dirty flag.
		/// </summary>
		public void InitializeCryptoSafeDataset()
		{
			mCurrentDataSet = new DataSet("ZenroLiaCryptoSafe");

			DataTable myLocationTable = mCurrentDataSet.Tables.Add(Locations_Table);
			myLocationTable.Columns.Add(Field_Location,typeof(string));
			myLocationTable.Columns.Add(Field_Password,typeof(string));
			myLocationTable.Columns.Add(Field_Id,typeof(string));
			myLocationTable.Columns.Add(Field_Note1,typeof(string));
			myLocationTable.Columns.Add(Field_Note2,typeof(string));
			myLocationTable.Columns.Add(Field_Remarks,typeof(string));

			DataTable myHintsTable = mCurrentDataSet.Tables.Add(Hints_Table);
			myHintsTable.Columns.Add(Field_Hint,typeof(string));
			myHintsTable.Columns.Add(Field_HintKey,typeof(string));

			DataTable myFolderTable = mCurrentDataSet.Tables.Add(VirtualFolder_Table);
			myFolderTable.Columns.Add(Field_VirtualFolderKey,typeof(string));

			DataTable myOptionsTable = mCurrentDataSet.Tables.Add(Options_Table);
			myOptionsTable.Columns.Add(Field_EnableAdmin,typeof(string));
			myOptionsTable.Columns.Add(Field_AdminPassword,typeof(string));
			myOptionsTable.Columns.Add(Field_DisplayTrayIcon,typeof(string));
			myOptionsTable.Columns.Add(Field_HotKeyAlt,typeof(string));
			myOptionsTable.Columns.Add(Field_HotKeyCrl,typeof(string));
			myOptionsTable.Columns.Add(Field_HotKeyShift,typeof(string));
			myOptionsTable.Columns.Add(Field_HotKeyWin,typeof(string));
			myOptionsTable.Columns.Add(Field_HotKeyChar,typeof(string));

			UpdateAdminOptions(false,"");
			UpdateHotKeyOptions(true,false,false,false,false,"k");
		}

		/// <summary>
		/// Adds the table if a loaded safe lacks it. On first use it creates a key, the hex of 64
		/// random bytes (128 characters), and marks the safe changed. That safe must be saved, or
		/// files encrypted with the key cannot be decrypted after a reload. Always reads the first
		/// row.
		/// </summary>
		public string GetVirtualFolderKey()
		{
			DataRow item = null;
			DataTable myFolderTable= null;

			if (CurrentDataSet.Tables[VirtualFolder_Table] == null)
			{
				myFolderTable = mCurrentDataSet.Tables.Add(VirtualFolder_Table);
				myFolderTable.Columns.Add(Field_VirtualFolderKey,typeof(string));
			}

			if (CurrentDataSet.Tables[VirtualFolder_Table].Rows == null || 
				CurrentDataSet.Tables[VirtualFolder_Table].Rows.Count == 0)
			{
				myFolderTable = CurrentDataSet.Tables[VirtualFolder_Table];
				item = myFolderTable.NewRow();
				myFolderTable.Rows.Add(item);
                byte[] keyBytes = EZCryptoAPI.GenerateCryptoRandomBuffer(64);
                item[Field_VirtualFolderKey] = EZCryptoAPI.HashToHexString(keyBytes);
				bDataSetChanged = true;
			}

			item = CurrentDataSet.Tables[VirtualFolder_Table].Rows[0];
			string folderkey = (string) item[Field_VirtualFolderKey];

			return folderkey;
		}

		/// <summary>
		/// Writes "1" or "0" into the single options row, creating that row if it is missing; the
		/// admin password is held as-is inside the safe, which is encrypted as a whole.
		/// </summary>
		public void UpdateAdminOptions(bool enableadmin, String adminpassword)
		{
			DataRow item = null;

			if (CurrentDataSet.Tables[Options_Table].Rows == null || 
				CurrentDataSet.Tables[Options_Table].Rows.Count == 0)
			{
				DataTable optionsTable = CurrentDataSet.Tables[Options_Table];
				item = optionsTable.NewRow();
				optionsTable.Rows.Add(item);
			}

			item = CurrentDataSet.Tables[Options_Table].Rows[0];

			item[Field_EnableAdmin] = enableadmin ? "1" : "0";
			item[Field_AdminPassword] = adminpassword;
			bDataSetChanged = true;
		}

		/// <summary>
		/// Uses the same single options row as UpdateAdminOptions; each flag is stored as "1" or
		/// "0".
		/// </summary>
		public void UpdateHotKeyOptions(bool displaytrayicon, bool hotkeyalt, bool hotkeyctrl, bool hotkeyshift, bool hotkeywin, string hotkeychar)
		{
			DataRow item = null;

			if (CurrentDataSet.Tables[Options_Table].Rows == null || 
				CurrentDataSet.Tables[Options_Table].Rows.Count == 0)
			{
				DataTable optionsTable = CurrentDataSet.Tables[Options_Table];
				item = optionsTable.NewRow();
				optionsTable.Rows.Add(item);
			}

			item = CurrentDataSet.Tables[Options_Table].Rows[0];

			item[Field_DisplayTrayIcon] = displaytrayicon ? "1" : "0";
			item[Field_HotKeyAlt] = hotkeyalt ? "1" : "0";
			item[Field_HotKeyCrl] = hotkeyctrl ? "1" : "0";
			item[Field_HotKeyShift] = hotkeyshift ? "1" : "0";
			item[Field_HotKeyWin] = hotkeywin ? "1" : "0";
			item[Field_HotKeyChar] = hotkeychar;
			bDataSetChanged = true;
		}

		/// <summary>
		/// Returns admin off and an empty password when the options table is missing or empty.
		/// </summary>
		public void GetAdminOptions(out bool enableadmin, out String adminpassword)
		{
			enableadmin=false;
			adminpassword="";

			if (CurrentDataSet.Tables[Options_Table] == null || 
				CurrentDataSet.Tables[Options_Table].Rows.Count == 0)
			{
				return;
			}

			DataRow item = CurrentDataSet.Tables[Options_Table].Rows[0];

			// Only the exact string "1" reads as true; any other value, including "0", reads as
			// false.
			enableadmin = ((String) item[Field_EnableAdmin] == "1") ? true : false;
			adminpassword = (String) item[Field_AdminPassword];
		}

		/// <summary>
		/// These defaults apply only when no options row exists, and they differ from
		/// InitializeCryptoSafeDataset's in having Ctrl on.
		/// </summary>
		public void GetCurrentOptions(out bool enableadmin, out String adminpassword, out bool displayprayicon, out bool hotkeyalt, out bool hotkeyctrl, out bool hotkeyshift, out bool hotkeywin, out String hotkeychar)
		{
			enableadmin=false;
			adminpassword="";
			displayprayicon=true;
			hotkeyalt=false;
			hotkeyctrl=true;
			hotkeyshift=false;
			hotkeywin=false;
			hotkeychar="k";

			if (CurrentDataSet.Tables[Options_Table] == null || 
				CurrentDataSet.Tables[Options_Table].Rows.Count == 0)
			{
				return;
			}

			DataRow item = CurrentDataSet.Tables[Options_Table].Rows[0];

			enableadmin = ((String) item[Field_EnableAdmin] == "1") ? true : false;
			adminpassword = (String) item[Field_AdminPassword];

			displayprayicon = ((String) item[Field_DisplayTrayIcon] == "1") ? true : false;
			hotkeyalt = ((String) item[Field_HotKeyAlt] == "1") ? true : false;
			hotkeyctrl = ((String) item[Field_HotKeyCrl] == "1") ? true : false;
			hotkeyshift = ((String) item[Field_HotKeyShift] == "1") ? true : false;
			hotkeywin = ((String) item[Field_HotKeyWin] == "1") ? true : false;
			hotkeychar = (String) item[Field_HotKeyChar];
		}

		/// <summary>
		/// Removes only the first row with this location; the dirty flag is set only when a row is
		/// removed.
		/// </summary>
		public void RemoveLocation(string location)
		{
			if (CurrentDataSet == null || location == null || location == string.Empty)
			{
				return;
			}
			
			string condition = "Location = '" + EscapeFilterValue(location) + "'";
			DataRow[] dr = CurrentDataSet.Tables[Locations_Table].Select(condition);

			if (dr != null && dr.Length > 0)
			{
				CurrentDataSet.Tables[Locations_Table].Rows.Remove(dr[0]);
				bDataSetChanged = true;
			}
		}

		/// <summary>
		/// Runs the same checks as AddLocation before removing, so an invalid call deletes nothing.
		/// As a remove followed by an add, it moves the entry to the end of the table.
		/// </summary>
		public void ModifyLocation(string location, string password, string id, string note1, string note2, string remarks)
		{
			if (CurrentDataSet == null || location == null || location == string.Empty ||
				password == null || password == string.Empty || id == null || id == string.Empty)
			{
				return;
			}
			
			RemoveLocation(location);
			AddLocation( location,  password,  id,  note1,  note2,  remarks);
		}

		/// <summary>
		/// Location, password and id must be non-empty, while the notes may be anything. The table
		/// is created if a loaded safe lacks it. Duplicates are not checked; LocationPasswordList
		/// keeps the last one.
		/// </summary>
		public void AddLocation(string location, string password, string id, string note1, string note2, string remarks)
		{
			if (CurrentDataSet == null || location == null || location == string.Empty ||
				password == null || password == string.Empty || id == null || id == string.Empty)
			{
				return;
			}

			DataTable locationTable = CurrentDataSet.Tables[Locations_Table];
			if (locationTable == null)
			{
				locationTable = CurrentDataSet.Tables.Add(Locations_Table);
				locationTable.Columns.Add(Field_Location,typeof(string));
				locationTable.Columns.Add(Field_Password,typeof(string));
				locationTable.Columns.Add(Field_Id,typeof(string));
				locationTable.Columns.Add(Field_Note1,typeof(string));
				locationTable.Columns.Add(Field_Note2,typeof(string));
				locationTable.Columns.Add(Field_Remarks,typeof(string));
			}

			DataRow item = locationTable.NewRow();
			locationTable.Rows.Add(item);

			item[Field_Location] = location;
			item[Field_Password] = password;
			item[Field_Id] = id;
			item[Field_Note1] = note1;
			item[Field_Note2] = note2;
			item[Field_Remarks] = remarks;
			bDataSetChanged = true;
		}

		/// <summary>
		/// Returns the answer from the first row with this hint, or "" when there is none.
		/// </summary>
		public string GetHintPassword(string hint)
		{
			if (CurrentDataSet == null || hint == null || hint == string.Empty)
			{
				return "";
			}
			
			string condition = "Hint = '" + EscapeFilterValue(hint) + "'";
			DataRow[] dr = CurrentDataSet.Tables[Hints_Table].Select(condition);

			return (dr == null || dr.Length == 0) ? "" : (string) dr[0][Field_HintKey];
		}

		public void RemoveHint(string hint)
		{
			if (CurrentDataSet == null || hint == null || hint == string.Empty)
			{
				return;
			}
			
			string condition = "Hint = '" + EscapeFilterValue(hint) + "'";
			DataRow[] dr = CurrentDataSet.Tables[Hints_Table].Select(condition);

			if (dr != null && dr.Length > 0)
			{
				CurrentDataSet.Tables[Hints_Table].Rows.Remove(dr[0]);
				bDataSetChanged = true;
			}
		}

		public void AddHint(string hint, string hintkey)
		{
			AddHint(hint,hintkey,false);
		}

		/// <summary>
		/// With forceLoad, a missing safe is first replaced by an empty initialized one; otherwise
		/// the call does nothing. Duplicate hints are allowed, and GetHintPassword reads the first.
		/// </summary>
		public void AddHint(string hint, string hintkey,bool forceLoad)
		{
			if (CurrentDataSet == null)
			{
				if (forceLoad)
				{
					InitializeCryptoSafeDataset();
				}
				else
				{
					return;
				}
			}

			if (hint == null || hint == string.Empty || hintkey == null || hintkey == string.Empty)
			{
				return;
			}

			DataTable hintsTable = CurrentDataSet.Tables[Hints_Table];
			DataRow item = hintsTable.NewRow();
			hintsTable.Rows.Add(item);

			item[Field_Hint] = hint;
			item[Field_HintKey] = hintkey;
			bDataSetChanged = true;
		}

		public bool HintExists(string hint)
		{
			// A null hint leaves the quotes empty and gives the filter "Hint = ''". This method
			// requires CurrentDataSet to be non-null.
			string condition = "Hint = '" + EscapeFilterValue(hint) + "'";
			DataRow[] dr = CurrentDataSet.Tables[Hints_Table].Select(condition);

			bool retCode = (dr != null && dr.Length > 0);
			return retCode;
		}

	}
}
