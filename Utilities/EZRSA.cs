using System;
using System.Numerics;
using System.Security.Cryptography;

namespace EZCrypto
{
    /// <summary>
    /// Raw RSA public-key operation: the block raised to the public exponent, with its PKCS#1
    /// padding removed.
    /// </summary>
    public class EZRSA
    {
        private BigInteger Modulus;
        private BigInteger Exponent;
        private int ModulusLength;

        public void FromXmlString(string xml)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(xml);
            RSAParameters key = rsa.ExportParameters(false);
            ModulusLength = key.Modulus.Length;
            Modulus = FromBigEndian(key.Modulus);
            Exponent = FromBigEndian(key.Exponent);
        }

        /// <summary>
        /// Returns the message inside a block of type 1 or 2 (00 type padding 00 message), or
        /// null when the result is not such a block.
        /// </summary>
        public byte[] DoPublic(byte[] data)
        {
            byte[] result = BigInteger.ModPow(FromBigEndian(data), Exponent, Modulus).ToByteArray();
            byte[] block = new byte[ModulusLength];
            for (int i = 0; i < result.Length && i < block.Length; i++)
            {
                block[block.Length - 1 - i] = result[i];
            }

            if (block[0] != 0 || (block[1] != 1 && block[1] != 2))
            {
                return null;
            }

            int separator = Array.IndexOf(block, (byte)0, 2);
            if (separator < 0)
            {
                return null;
            }

            byte[] message = new byte[block.Length - separator - 1];
            Array.Copy(block, separator + 1, message, 0, message.Length);
            return message;
        }

        private static BigInteger FromBigEndian(byte[] bytes)
        {
            byte[] littleEndian = new byte[bytes.Length + 1];
            for (int i = 0; i < bytes.Length; i++)
            {
                littleEndian[i] = bytes[bytes.Length - 1 - i];
            }
            return new BigInteger(littleEndian);
        }
    }
}
