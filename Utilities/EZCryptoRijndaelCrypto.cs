namespace EZCrypto
{
    /// <summary>
    /// The installer's Rijndael code under the name the library and the setup program use.
    /// </summary>
    public class RijndaelCrypto : EZSetup.RijndaelCrypto
    {
    }
}
