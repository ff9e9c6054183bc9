using System;
using System.Security.Cryptography;

namespace EZCrypto
{
    /// <summary>
    /// Checks PKCS#1 v1.5 SHA-1 signatures under the public key in PublicKeyXML.
    /// </summary>
    public class RSACrypto
    {
        public string PublicKeyXML = "";

        public bool VerifySignature(byte[] data, byte[] signature)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(PublicKeyXML);
            return rsa.VerifyData(data, new SHA1CryptoServiceProvider(), signature);
        }
    }
}
