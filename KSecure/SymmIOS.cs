using System;
using System.Security.Cryptography;
using System.Text;

namespace KSecure
{
    /// <summary>
    /// Symmetric decryption of the replies exchanged with the server: Base64 text of AES-256 in
    /// CBC mode with PKCS7 padding, the key being the UTF-8 bytes of a text key zero-padded or cut
    /// to 32 bytes and the IV 16 zero bytes.
    /// </summary>
    public class SymmIOS
    {
        /// <summary>
        /// Decrypts strEncrypted with strKey into UTF-8 text. On any failure strDecrypted is ""
        /// and false is returned.
        /// </summary>
        public static bool Decrypt(string strEncrypted, string strKey, out string strDecrypted)
        {
            strDecrypted = "";
            try
            {
                byte[] arrKey = new byte[32];
                byte[] arrKeyText = Encoding.UTF8.GetBytes(strKey);
                Array.Copy(arrKeyText, arrKey, Math.Min(arrKeyText.Length, arrKey.Length));
                byte[] arrEncrypted = Convert.FromBase64String(strEncrypted);

                using (Aes objAes = Aes.Create())
                {
                    objAes.Mode = CipherMode.CBC;
                    objAes.Padding = PaddingMode.PKCS7;
                    using (ICryptoTransform objDecryptor = objAes.CreateDecryptor(arrKey, new byte[16]))
                    {
                        byte[] arrPlain = objDecryptor.TransformFinalBlock(arrEncrypted, 0, arrEncrypted.Length);
                        strDecrypted = Encoding.UTF8.GetString(arrPlain);
                    }
                }
                return true;
            }
            catch
            {
                strDecrypted = "";
                return false;
            }
        }
    }
}
