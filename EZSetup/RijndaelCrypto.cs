/*
 * Encrypts and decrypts files, memory streams and byte arrays with Rijndael using a 256-bit key, a
 * 128-bit block and PKCS7 padding. Every public operation first calls DeriveKey with the password,
 * which overwrites the shared Key and IV fields from two rounds of ManagedCryptoAPI.SHA1HMAC. It
 * then builds a RijndaelManaged from those fields and pushes the data through a CryptoStream in
 * write mode. Because Key and IV depend only on the password, decrypting with the same password
 * rebuilds the same pair. Failures come back as false or null rather than as exceptions.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace EZSetup
{
	public class RijndaelCrypto
	{
		/// <summary>
		/// Length of Key in bytes; DeriveKey fills it as 20 bytes from stage2 followed by 12 bytes
		/// from stage1.
		/// </summary>
		private const int KEYSIZE = 32;		//256 / 8 bits
		/// <summary>
		/// Length of IV in bytes, matching the BlockSize of 128 set on every RijndaelManaged.
		/// </summary>
		private const int BLOCKSIZE = 16;	//128 / 8 bits
		
		/// <summary>
		/// IV and Key stay null until DeriveKey runs, and each later operation replaces both before
		/// reading them.
		/// </summary>
		protected byte[] IV;
		protected byte[] Key;
		
		// Constructor
		public RijndaelCrypto() { }
		
		//------------------------------------------------------------------------------------
		
		#region Member functions
		
		// Get the BASE64 string of the IV byte array
		public string GetBase64IV()
		{
			string sBase64IV = "";
			
			// Before any encrypt or decrypt call, IV is still null, so an empty string is returned
			// instead of calling Base64Encode.
			if(IV == null || IV.Length == 0)
			{ return sBase64IV; }
			
			sBase64IV = ManagedCryptoAPI.Base64Encode(IV);
			
			return sBase64IV;
		}
		
		//------------------------------------------------------------------------------------
		
		// Get the BASE64 string of the Key byte array
		public string GetBase64Key()
		{
			string sBase64Key = "";
			// Same rule as GetBase64IV: an empty string is returned until DeriveKey has filled
			// Key.
			if(Key == null || Key.Length == 0)
			{ return sBase64Key; }
			
			sBase64Key = ManagedCryptoAPI.Base64Encode(Key);
			
			return sBase64Key;
		}
		
		//------------------------------------------------------------------------------------
		
		// Derive the AES key for our encryption
		protected void DeriveKey(string passphrase)
		{
			//	(1) Get the hash of the password, and combine it with the base64 of the password string:
			string saltVal	= ManagedCryptoAPI.HashToHexString(ManagedCryptoAPI.StringToByte(passphrase));
			// The salt string is the hex form of the passphrase's hash with the Base64 form of the
			// passphrase appended.
			saltVal			+= ManagedCryptoAPI.Base64Encode(passphrase);
			
			//	(2) Get the first round of the SHA1 digest, based hashval and password as the message from stage (1):
			byte[] stage1	= ManagedCryptoAPI.SHA1HMAC(saltVal, passphrase);
			
			//	(3) Using this first hash as the message back into the algorithm, too;
			//		it is a perfect avalanche (adding complexity), and we do it twice:
			
			byte[] stage2	= ManagedCryptoAPI.SHA1HMAC(ManagedCryptoAPI.HashToHexString(stage1), passphrase);
			
			//	(4) Now that we have the stronger hash value (stage2),
			//		extract the data that we need and make the salt array:
			
			Key = new byte[KEYSIZE]; //256 / 8 bits
			// Array.Copy throws if stage2 has fewer than 20 bytes or stage1 has fewer than 12; the
			// throw reaches the caller's catch.
			Array.Copy(stage2, 0, Key, 0, 20);	//20 bytes
			Array.Copy(stage1, 0, Key, 20, 12);	//12 bytes
			
			//	(5) Use the salt value for our IV right here:
			IV = new byte[BLOCKSIZE]; //16 bytes
			// The IV is stage1[0..15], so Key[20..31] and IV[0..11] hold the same bytes, both
			// taken from stage1[0..11].
			Array.Copy(stage1, 0, IV, 0, BLOCKSIZE);
		}
		
		//------------------------------------------------------------------------------------
		
		public bool DecryptFile(string srcName, string dstName, string password)
		{
			bool bRetVal = true;
			
			try
			{
				//	(1) Derive the key:
				DeriveKey(password);
				
				//	(2) Set up decrypting properties:
				RijndaelManaged RMCrypto= new RijndaelManaged();
				// These four settings are repeated in every method, and decryption only succeeds
				// when they match the ones used to encrypt.
				RMCrypto.KeySize	= 256;
				RMCrypto.BlockSize	= 128;
				RMCrypto.Padding	= PaddingMode.PKCS7;
				RMCrypto.Key		= Key;
				RMCrypto.IV			= IV;
				
				//	(3) Make the streams:
				FileStream rFile			= File.Open(srcName, FileMode.Open, FileAccess.Read);
				FileStream wFile			= File.Open(dstName, FileMode.Create, FileAccess.Write);
				// Despite its name, this variable holds the decryptor.
				ICryptoTransform encryptor	= RMCrypto.CreateDecryptor();
				CryptoStream cryptStream	= new CryptoStream(wFile, encryptor, CryptoStreamMode.Write);
				
				//	(4) Read and write:
				using(BinaryReader binReader = new BinaryReader(rFile))
				{
					// The whole source file is read in a single call and handed to the
					// CryptoStream in a single write.
					byte[] fileBytes = binReader.ReadBytes((int) rFile.Length);
					// With a decryptor, the padding is only checked once FlushFinalBlock runs. A
					// wrong password usually throws there and ends in the catch below.
					cryptStream.Write(fileBytes, 0, (int) rFile.Length);
				}
				
				//	(5) Close up
				cryptStream.FlushFinalBlock();
				cryptStream.Close();
				rFile.Close();
				wFile.Close();
			}
			catch(Exception eDecryptFile)
			{
				// Any failure, such as a missing source file or bad padding, returns false. By
				// then dstName may already have been created or truncated by FileMode.Create.
				bRetVal = false;
			}
			
			//	Done
			return bRetVal;
		}
		
		//------------------------------------------------------------------------------------
		
		public static MemoryStream DecryptFileToMemoryStream(string srcPath, string password)
		{
			// Static method: it reads the file into memory and decrypts it through a fresh
			// instance's Decrypt, so Key and IV are never kept.
			MemoryStream memory = new MemoryStream();
			
			FileStream fin = null;
			try
			{
				fin = new FileStream(srcPath, FileMode.Open, FileAccess.Read);
				byte[] fileBytes	= new byte[fin.Length];
				fin.Read(fileBytes, 0, fileBytes.Length);

				RijndaelCrypto rijCrypto	= new RijndaelCrypto();
				// Decrypt returns null rather than throwing on failure. In that case
				// fileBytes.Length on the next line throws, and the method returns null.
				fileBytes					= rijCrypto.Decrypt(fileBytes, ManagedCryptoAPI.StringToByte(password));
				
				memory.Write(fileBytes, 0, fileBytes.Length);
			}
			catch(Exception)
			{
				memory = null;
			}
			
			// The input stream is closed on both the success and the failure path.
			if(fin != null) { fin.Close(); }
			
			return memory;
		}
		
		//------------------------------------------------------------------------------------
		
		public bool EncryptMemoryStreamToFile(MemoryStream memory, string dstName, string password)
		{
			bool bRetVal = true;
			
			try
			{
				//	(1) Derive the key:
				DeriveKey(password);
				
				//	(2) Set up encrypting properties:
				RijndaelManaged RMCrypto= new RijndaelManaged();
				RMCrypto.KeySize	= 256;
				RMCrypto.BlockSize	= 128;
				RMCrypto.Padding	= PaddingMode.PKCS7;
				RMCrypto.Key		= Key;
				RMCrypto.IV			= IV;
		
				//	(2)	Make the streams:
				FileStream wFile			= File.Open(dstName, FileMode.Create, FileAccess.Write);
				// The ciphertext layout matches EncryptFile and Encrypt, so the result can be read
				// back with DecryptFile or DecryptFileToMemoryStream.
				ICryptoTransform encryptor	= RMCrypto.CreateEncryptor();
				CryptoStream cryptStream	= new CryptoStream(wFile, encryptor, CryptoStreamMode.Write);
				
				//	(3) Write memory stream to file:
				byte[] fileBytes = memory.ToArray();
				cryptStream.Write(fileBytes, 0, fileBytes.Length);
				
				//	(4) Close up
				cryptStream.FlushFinalBlock();
				cryptStream.Close();
				wFile.Close();
			}
			catch(Exception eEncrypt)
			{
				// Returns false on any failure, in the same way as EncryptFile.
				bRetVal = false;
			}
			
			//	Done.
			return bRetVal;
		}
		
		//------------------------------------------------------------------------------------
		
		public bool EncryptFile(string srcName, string dstName, string password)
		{
			bool bRetVal = true;
			
			try
			{
				//	(1) Derive the key:
				DeriveKey(password);
				
				//	(2) Set up encrypting properties:
				RijndaelManaged RMCrypto= new RijndaelManaged();
				RMCrypto.KeySize	= 256;
				RMCrypto.BlockSize	= 128;
				RMCrypto.Padding	= PaddingMode.PKCS7;
				RMCrypto.Key		= Key;
				RMCrypto.IV			= IV;
				
				//	(3) Make the streams:
				FileStream rFile			= File.Open(srcName, FileMode.Open, FileAccess.Read);
				FileStream wFile			= File.Open(dstName, FileMode.Create, FileAccess.Write);
				ICryptoTransform encryptor	= RMCrypto.CreateEncryptor();
				CryptoStream cryptStream	= new CryptoStream(wFile, encryptor, CryptoStreamMode.Write);
				
				//	(4) Read and write:
				using(BinaryReader binReader = new BinaryReader(rFile))
				{
					byte[] fileBytes = binReader.ReadBytes((int) rFile.Length);
					cryptStream.Write(fileBytes, 0, (int) rFile.Length);
				}
				
				//	(5) Close up
				cryptStream.FlushFinalBlock();
				cryptStream.Close();
				rFile.Close();
				wFile.Close();
			}
			catch(Exception eEncrypt)
			{
				bRetVal = false;
			}
			
			//	Done
			return bRetVal;
		}
		
		//------------------------------------------------------------------------------------
		
		public byte[] Encrypt(byte[] data, byte[] password)
		{
			byte[] retVal = null;
			
			try
			{
				// Null input is thrown into the method's own catch, so the caller receives null.
				if(data == null || password == null) { throw new Exception(); }
				
				//	(1) Derive the encryption key
				string passwd = ManagedCryptoAPI.ByteToString(password);
				DeriveKey(passwd);
				
				//	(2) Set up encrypting properties:
				RijndaelManaged RMCrypto= new RijndaelManaged();
				RMCrypto.KeySize	= 256;
				RMCrypto.BlockSize	= 128;
				RMCrypto.Padding	= PaddingMode.PKCS7;
				RMCrypto.Key		= Key;
				RMCrypto.IV			= IV;
				
				//	(3)	Make the streams:
				MemoryStream wout				= new MemoryStream();
				ICryptoTransform encryptor		= RMCrypto.CreateEncryptor();
				CryptoStream cryptoStream		= new CryptoStream(wout, encryptor, CryptoStreamMode.Write);
				
				//	Write stuff to crypto memory stream
				cryptoStream.Write(data, 0, data.Length);

				//	(4) Close the crypto stream and return the result
				cryptoStream.FlushFinalBlock();
				cryptoStream.Close();
				// MemoryStream.ToArray still works after the CryptoStream has closed wout. PKCS7
				// always adds 1 to 16 bytes, so 20 input bytes give 32 and 32 input bytes give 48.
				retVal = wout.ToArray();
			}
			catch(Exception eEncrypt)	{ }
			
			// Null means the input was missing or a step threw.
			return retVal;
		}
		
		//------------------------------------------------------------------------------------
		
		public byte[] Decrypt(byte[] data, byte[] password)
		{
			byte[] retVal = null;
			
			try
			{
				if(data == null || password == null) { throw new Exception(); }
				
				//	(1) Key -
				string passwd = ManagedCryptoAPI.ByteToString(password);
				DeriveKey(passwd);
				
				//	(2) Set up decrypting properties:
				RijndaelManaged RMCrypto= new RijndaelManaged();
				RMCrypto.KeySize	= 256;
				RMCrypto.BlockSize	= 128;
				RMCrypto.Padding	= PaddingMode.PKCS7;
				RMCrypto.Key		= Key;
				RMCrypto.IV			= IV;
				
				//	(3)	Make the streams:
				MemoryStream wout				= new MemoryStream();
				ICryptoTransform decryptor		= RMCrypto.CreateDecryptor();
				CryptoStream cryptoStream		= new CryptoStream(wout, decryptor, CryptoStreamMode.Write);
				
				//	Write the passed-in byte array and return the result
				cryptoStream.Write(data, 0, data.Length);
				// With a mismatched password or truncated data, the padding check here throws and
				// is caught, which leaves retVal null.
				cryptoStream.FlushFinalBlock();
				cryptoStream.Close();
				retVal = wout.ToArray();
			}
			catch(Exception) { }
			
			return retVal;	//	Failed, or otherwise null
		}
		
		//------------------------------------------------------------------------------------
		
		#endregion
	}
}
