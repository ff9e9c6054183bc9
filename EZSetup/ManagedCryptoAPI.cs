/*
 * Offers static helpers for random bytes, hardware identifiers read through WMI, Base64, HMACs and
 * plain hashes, hex formatting, UTF-8 conversion and GZip compression between files and memory
 * streams. String inputs go through StringToByte and then to the byte-array overloads, so every
 * string-taking hash or encoder shares the same UTF-8 handling and null behaviour. Most methods
 * catch all exceptions and report failure through the return value instead: null for byte arrays
 * and streams, an empty string for text, and false for the methods that write a file. The class
 * keeps no fields, so its methods may be called in any order.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.IO.Compression;
using System.Management;

namespace EZSetup
{
    public class ManagedCryptoAPI
    {
        public ManagedCryptoAPI()
        {

        }

        /* The buffer will allocated by method. And you can define it's length
         * 
         */
        public static byte[] GenerateCryptoRandomBuffer(int len)
        {
            // A zero or negative length falls back to 32, so the result is never empty; for
            // example len -5 returns a 32-byte buffer.
            if (len <= 0) { len = 32; }

            byte[] bytes = new byte[len];
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            // GetNonZeroBytes fills every position with a value from 1 to 255, so a zero byte
            // never appears in the buffer.
            rng.GetNonZeroBytes(bytes);

            return bytes;
        }

        /// <summary>
        /// Queries WMI for Win32_Processor instances and returns the ProcessorID of the first one
        /// that has it, or an empty string when none does or the query throws.
        /// </summary>
        public static string GetProcessorSerialNumber()
        {
            string serial = "";
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                            "Select * From Win32_processor");

                ManagementObjectCollection info = searcher.Get();
                foreach (ManagementObject cpuInfo in info)
                {
                    // Instances without a ProcessorID are skipped rather than ending the search,
                    // and the break keeps the first value found on machines with several
                    // processors.
                    if (cpuInfo["ProcessorID"] != null)
                    {
                        serial = cpuInfo["ProcessorID"].ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            { }

            return serial;
        }

        /// <summary>
        /// Follows the processor lookup: the first Win32_BaseBoard with a non-null SerialNumber
        /// wins, and any failure yields an empty string.
        /// </summary>
        public static string GetMotherboardSerialNumber()
        {
            string serial = "";
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                            "SELECT Product, SerialNumber FROM Win32_BaseBoard");

                ManagementObjectCollection info = searcher.Get();
                foreach (ManagementObject board in info)
                {
                    if (board["SerialNumber"] != null)
                    {
                        serial = board["SerialNumber"].ToString();
                        break;
                    }
                }
            }
            catch (Exception ex)
            { }

            return serial;
        }
        /// <summary>
        /// Returns null instead of throwing when data is null or not valid Base64, so callers must
        /// check for null.
        /// </summary>
        public static byte[] Base64Decode(string data)
        {
            byte[] bytes = null;

            try
            {
                bytes = Convert.FromBase64String(data);
            }
            catch (Exception ex)
            {
            }

            return bytes;
        }

        /// <summary>
        /// The text is UTF-8 encoded first; a null string makes StringToByte return null, which the
        /// byte overload turns into an empty string.
        /// </summary>
        public static string Base64Encode(string data)
        {
            byte[] bytes = StringToByte(data);
            return Base64Encode(bytes);
        }

        /// <summary>
        /// Standard padded Base64: three bytes give four characters, one byte gives two characters
        /// plus "==". A null array yields an empty string.
        /// </summary>
        public static string Base64Encode(byte[] data)
        {
            string retval = "";

            try
            {
                retval = Convert.ToBase64String(data);
            }
            catch (Exception ex)
            {
            }

            return retval;
        }

        /// <summary>
        /// Both strings are UTF-8 encoded, the key becoming the HMAC key and challange the message;
        /// the result is 16 bytes, or null if either input is null.
        /// </summary>
        public static byte[] MD5HMAC(string challange, string key)
        {
            byte[] hash = null;

            try
            {
                byte[] ascii_key = StringToByte(key);
                byte[] ascii_challange = StringToByte(challange);

                HMACMD5 hmac_md5 = new HMACMD5(ascii_key);
                hash = hmac_md5.ComputeHash(ascii_challange);
            }
            catch (Exception ex)
            {
            }

            return hash;
        }

        /// <summary>
        /// Key and message are UTF-8 encoded: key is the HMAC key and challange the hashed data.
        /// Returns null if either is null.
        /// </summary>
        public static byte[] SHA512HMAC(string challange, string key)
        {
            // The SHA-512 result is 64 bytes.
            byte[] hash = null;

            try
            {
                byte[] ascii_key = StringToByte(key);
                byte[] ascii_challange = StringToByte(challange);

                HMACSHA512 hmac_sha512 = new HMACSHA512(ascii_key);
                hash = hmac_sha512.ComputeHash(ascii_challange);
            }
            catch (Exception ex)
            {
            }

            return hash;
        }

        /// <summary>
        /// Works like SHA512HMAC but returns a 32-byte HMAC-SHA256, or null on null input.
        /// </summary>
        public static byte[] SHA256HMAC(string challange, string key)
        {
            byte[] hash = null;

            try
            {
                byte[] ascii_key = StringToByte(key);
                byte[] ascii_challange = StringToByte(challange);

                HMACSHA256 hmac_sha256 = new HMACSHA256(ascii_key);
                hash = hmac_sha256.ComputeHash(ascii_challange);
            }
            catch (Exception ex)
            {
            }

            return hash;
        }

        /// <summary>
        /// Works like the other HMAC helpers, returning a 20-byte HMAC-SHA1, or null on null input.
        /// </summary>
        public static byte[] SHA1HMAC(string challange, string key)
        {
            byte[] hash = null;

            try
            {
                byte[] ascii_key = StringToByte(key);
                byte[] ascii_challange = StringToByte(challange);

                HMACSHA1 hmac_sha1 = new HMACSHA1(ascii_key);
                hash = hmac_sha1.ComputeHash(ascii_challange);
            }
            catch (Exception ex)
            {
            }

            return hash;
        }


        /// <summary>
        /// UTF-8 encodes the text and defers to the byte overload, so a null string returns null.
        /// </summary>
        public static byte[] SHA512Hash(string data)
        {
            byte[] bytes = StringToByte(data);

            return SHA512Hash(bytes);
        }

        /// <summary>
        /// Returns the 64-byte SHA-512 digest of data, or null when data is null.
        /// </summary>
        public static byte[] SHA512Hash(byte[] data)
        {
            byte[] hash = null;

            try
            {
                HashAlgorithm algr = new SHA512Managed();
                hash = algr.ComputeHash(data);
            }
            catch (Exception ex)
            {
            }

            return hash;
        }

        public static byte[] SHA256Hash(string data)
        {
            byte[] bytes = StringToByte(data);

            return SHA256Hash(bytes);
        }

        /// <summary>
        /// Returns the 32-byte SHA-256 digest, or null when data is null.
        /// </summary>
        public static byte[] SHA256Hash(byte[] data)
        {
            byte[] hash = null;

            try
            {
                HashAlgorithm algr = new SHA256Managed();
                hash = algr.ComputeHash(data);
            }
            catch (Exception ex)
            {
            }

            return hash;
        }

        /// <summary>
        /// Hashes the raw file bytes with SHA-512; a missing or unreadable file returns null.
        /// </summary>
        public static byte[] SHA512FileHash(string filePath)
        {
            byte[] hash = null;

            // Declared outside the try so the stream can be closed after the catch whether or not
            // hashing succeeded.
            StreamReader fs = null;
            try
            {
                fs = new StreamReader(filePath);

                HashAlgorithm algr = new SHA512Managed();
                // Only the reader's BaseStream is used, still at position zero because nothing was
                // read through the reader, so the whole file is hashed as bytes without text
                // decoding.
                hash = algr.ComputeHash(fs.BaseStream);
            }
            catch (Exception ex)
            {
            }

            if (fs != null) fs.Close();

            return hash;
        }

        /// <summary>
        /// Same approach as SHA512FileHash, giving a 32-byte SHA-256 digest or null when the file
        /// cannot be opened or read.
        /// </summary>
        public static byte[] SHA256FileHash(string filePath)
        {
            byte[] hash = null;

            StreamReader fs = null;
            try
            {
                fs = new StreamReader(filePath);

                HashAlgorithm algr = new SHA256Managed();
                hash = algr.ComputeHash(fs.BaseStream);
            }
            catch (Exception ex)
            {
            }

            if (fs != null) fs.Close();

            return hash;
        }

        /// <summary>
        /// Same approach with SHA-1, giving a 20-byte digest or null.
        /// </summary>
        public static byte[] SHA1FileHash(string filePath)
        {
            byte[] hash = null;

            StreamReader fs = null;
            try
            {
                fs = new StreamReader(filePath);

                HashAlgorithm algr = new SHA1Managed();
                hash = algr.ComputeHash(fs.BaseStream);
            }
            catch (Exception ex)
            {
            }

            if (fs != null) fs.Close();

            return hash;
        }

        public static byte[] SHA1Hash(string data)
        {
            byte[] bytes = StringToByte(data);

            return SHA1Hash(bytes);
        }

        /// <summary>
        /// Returns the 20-byte SHA-1 digest, or null when data is null.
        /// </summary>
        public static byte[] SHA1Hash(byte[] data)
        {
            byte[] hash = null;
            try
            {
                HashAlgorithm algr = new SHA1Managed();
                hash = algr.ComputeHash(data);
            }
            catch (Exception ex)
            {
            }

            return hash;
        }

        /// <summary>
        /// File form of MD5Hash: the underlying stream is hashed from its start and closed
        /// afterwards, giving 16 bytes or null.
        /// </summary>
        public static byte[] MD5FileHash(string filePath)
        {
            byte[] hash = null;
            StreamReader fs = null;
            try
            {
                fs = new StreamReader(filePath);
                HashAlgorithm algr = new MD5CryptoServiceProvider();
                hash = algr.ComputeHash(fs.BaseStream);
            }
            catch (Exception ex)
            {
            }

            if (fs != null) fs.Close();

            return hash;
        }

        /// <summary>
        /// Non-ASCII characters are hashed as their multi-byte UTF-8 encodings; null text gives
        /// null.
        /// </summary>
        public static byte[] MD5Hash(string data)
        {
            byte[] bytes = StringToByte(data);
            return MD5Hash(bytes);
        }

        public static byte[] MD5Hash(byte[] data)
        {
            byte[] hash = null;
            try
            {
                HashAlgorithm algr = new MD5CryptoServiceProvider();
                hash = algr.ComputeHash(data);
            }
            catch (Exception ex)
            {
            }

            return hash;
        }

        /// <summary>
        /// Each byte becomes two hex digits, so the output is twice the input length, e.g. 32
        /// characters for a 16-byte MD5 digest; a null hash gives an empty string.
        /// </summary>
        public static string HashToHexString(byte[] hash)
        {
            string retval = "";
            if (hash == null)
            {
                return retval;
            }

            StringBuilder str = new StringBuilder();
            foreach (byte by in hash)
            {
                // "x2" pads with a leading zero, e.g. byte 10 becomes "0a" and 255 becomes "ff",
                // so every byte takes exactly two characters.
                str.Append(by.ToString("x2").ToLower());
            }

            retval = str.ToString();
            return retval;
        }

        /// <summary>
        /// Convert Byte Array to String
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static string ByteToString(byte[] src)
        {
            string retval = "";

            // Null and empty arrays both return an empty string without decoding.
            if (src == null || src.Length == 0)
            {
                return retval;
            }

            try
            {
                // An encoder from the default constructor replaces invalid byte sequences instead
                // of throwing, so malformed input still produces a string.
                System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
                retval = encoder.GetString(src);
            }
            catch (Exception ex)
            {
            }

            return retval;
        }

        /// <summary>
        /// Convert String to Byte Array
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static byte[] StringToByte(string src)
        {
            byte[] retval = null;

            try
            {
                System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
                // GetBytes throws on a null string; the catch turns that into a null result, which
                // the hash and Base64 overloads pass on.
                retval = encoder.GetBytes(src);
            }
            catch (Exception ex)
            {
            }

            return retval;
        }

        /* Decompresses the content in srcmemory stream
         */
        public static MemoryStream GZipDecompressMemoryToMemory(MemoryStream srcmemory)
        {
            MemoryStream memory = new MemoryStream();

            try
            {
                // Rewinds the source so decompression starts at the GZip header even if the caller
                // left the position at the end after writing.
                srcmemory.Seek(0, SeekOrigin.Begin);

                // The GZip stream must be disposed before the result is read. Otherwise the final
                // compressed block is never written.
                // The caller's stream stays open, and the result is read from its start.
                using (GZipStream gz = new GZipStream(srcmemory, CompressionMode.Decompress, true))
                {
                    byte[] buffer = new byte[4096];
                    int rlen;
                    while ((rlen = gz.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        memory.Write(buffer, 0, rlen);
                    }
                }
                // Rewinds the result so the caller reads the decompressed bytes from the start.
                memory.Seek(0, SeekOrigin.Begin);
            }
            catch (Exception ex)
            {
                // On any failure, including input that is not GZip data, the caller gets null
                // rather than a partly filled stream.
                memory = null;
            }

            return memory;
        }

        /*  Decompresses the content in memory stream and write it to specified path 
         * with uncompressed content saved as a file
         */
        public static bool GZipDecompressMemoryToFile(MemoryStream memory, String dstPath)
        {
            bool retval = true;

            try
            {
                // Rewinds so all of the compressed content is decompressed regardless of the
                // stream's current position.
                memory.Seek(0, SeekOrigin.Begin);

                // File.Create overwrites any existing file at dstPath, and the nested using blocks
                // close the GZip stream before the file.
                using (FileStream fs = File.Create(dstPath))
                {
                    // leaveOpen keeps the caller's memory stream usable after decompression.
                    using (GZipStream gz = new GZipStream(memory, CompressionMode.Decompress, true))
                    {
                        byte[] buffer = new byte[4096];
                        int rlen;
                        while ((rlen = gz.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            fs.Write(buffer, 0, rlen);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retval = false;
            }

            return retval;
        }

        /*  Reads the contect in the given file and compress it by GZip stream.
         */
        public static MemoryStream GZipCompressFileToMemory(string srcPath)
        {
            MemoryStream memory = new MemoryStream();

            FileStream fs = null;
            try
            {
                // A missing source file throws here, before any output is produced, so the method
                // returns null.
                fs = new FileStream(srcPath, FileMode.Open, FileAccess.Read);

                // The memory stream stays open when the GZip stream is disposed, so the caller can
                // read the result from its start.
                using (GZipStream gz = new GZipStream(memory, CompressionMode.Compress, true))
                {
                    byte[] buffer = new byte[4096];
                    int rlen;
                    while ((rlen = fs.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        gz.Write(buffer, 0, rlen);
                    }
                }
                // Without this rewind the returned stream would sit after the compressed data and
                // reads would return nothing.
                memory.Seek(0, SeekOrigin.Begin);
            }
            catch (Exception ex)
            {
                memory = null;
            }

            // The source file is closed outside the try so it is released on both the success and
            // failure paths.
            if (fs != null)
            {
                fs.Close();
                fs.Dispose();
            }

            return memory;
        }

        /*  Save the compressed content to a file
         */
        public static bool GZipCompressFile(string srcPath, string dstPath)
        {
            bool retval = true;
            FileStream fsread = null;

            try
            {
                // Opened outside any using block and closed after the catch, so the source is
                // released even when compression fails.
                fsread = new FileStream(srcPath, FileMode.Open, FileAccess.Read);
                using (FileStream fs = File.Create(dstPath))
                {
                    // Without leaveOpen, disposing the GZip stream also closes the destination
                    // file after writing the final compressed data into it.
                    using (GZipStream gz = new GZipStream(fs, CompressionMode.Compress))
                    {
                        byte[] buffer = new byte[4096];
                        int rlen;
                        while ((rlen = fsread.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            gz.Write(buffer, 0, rlen);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                retval = false;
            }

            if (fsread != null)
            {
                fsread.Close();
                fsread.Dispose();
            }

            return retval;
        }

        /* Read the file with path srcPath and save decompressed file with path dstpath
         * For example you can read a file with .zip and save it as your own file type
         * with decompressed content
         */
        public static bool GZipDecompressFile(string srcPath, string dstPath)
        {
            bool retval = true;
            FileStream fsread = null;

            try
            {
                // dstPath is created or overwritten before decompression begins, so a failure can
                // leave it partly written.
                fsread = new FileStream(srcPath, FileMode.Open, FileAccess.Read);
                using (FileStream fs = File.Create(dstPath))
                {
                    // Without leaveOpen, disposing the GZip stream closes fsread as well, so the
                    // later Close and Dispose act on a stream already closed.
                    using (GZipStream gz = new GZipStream(fsread, CompressionMode.Decompress))
                    {
                        byte[] buffer = new byte[4096];
                        int rlen;
                        while ((rlen = gz.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            fs.Write(buffer, 0, rlen);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                retval = false;
            }

            if (fsread != null)
            {
                fsread.Close();
                fsread.Dispose();
            }

            return retval;
        }
    }
}
