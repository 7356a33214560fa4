/*
 * Encrypts and decrypts strings and byte arrays with a password, using Rijndael with a key and IV
 * derived by Rfc2898DeriveBytes from the password and the fixed SALT. The string methods UTF-8
 * encode the text, run the byte-level methods, and URL-token encode the result; decryption
 * reverses these steps. The DateTime overloads turn a date into a passphrase, so both sides must
 * use the same date to the second. Failures come back as null bytes or an empty string rather than
 * exceptions.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace Synoro.Security
{
    public class BaseEncryption
    {
        private static readonly byte[] SALT = new byte[] {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public string Encrypt(string plain, string key)
        {
            byte[] res = Encrypt(Encoding.UTF8.GetBytes(plain), key);
            // The byte-level Encrypt returns null on any exception, so callers get "" instead of
            // an error.
            if (res == null)
                return "";
            return System.Web.HttpServerUtility.UrlTokenEncode(res);
        }

        public string Decrypt(string encrypted, string key)
        {
            byte[] res = Decrypt(System.Web.HttpServerUtility.UrlTokenDecode(encrypted), key);
            // A wrong password or corrupt input makes the byte-level Decrypt return null, which is
            // reported here as "".
            if (res == null)
                return "";
            return Encoding.UTF8.GetString(res);
        }

        public byte[] Encrypt(byte[] plain, string password)
        {
            try
            {
                Rijndael rijndael = Rijndael.Create();
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, SALT);
                // Key and IV come from one derivation stream in order: the first 32 bytes are the
                // key and the next 16 the IV. Each method must draw them in this same order to get
                // matching values.
                rijndael.Key = pdb.GetBytes(32);
                rijndael.IV = pdb.GetBytes(16);
                MemoryStream ms = new MemoryStream();

                CryptoStream encStream = new CryptoStream(ms, rijndael.CreateEncryptor(), CryptoStreamMode.Write);
                encStream.Write(plain, 0, plain.Length);
                // Close flushes the final padded block into ms, so ToArray must come after it.
                encStream.Close();
                return ms.ToArray();
            }
            catch
            {
                return null;
            }
        }

        public byte[] Decrypt(byte[] cipher, string password)
        {
            try
            {
                Rijndael rijndael = Rijndael.Create();
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, SALT);
                rijndael.Key = pdb.GetBytes(32);
                rijndael.IV = pdb.GetBytes(16);
                MemoryStream ms = new MemoryStream();
                CryptoStream encStream = new CryptoStream(ms, rijndael.CreateDecryptor(), CryptoStreamMode.Write);
                encStream.Write(cipher, 0, cipher.Length);
                // Close checks and strips the padding, which is where a wrong key usually throws.
                encStream.Close();
                return ms.ToArray();
            }
            catch
            {
                return null;
            }
        }

        public byte[] DecryptWalkaround(byte[] cipher, string password)
        {
            try
            {
                Rijndael rijndael = Rijndael.Create();
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, SALT);
                rijndael.Key = pdb.GetBytes(32);
                rijndael.IV = pdb.GetBytes(16);
                // With Zeros padding the final block is not checked. Its bytes, including any
                // padding written by Encrypt, are returned as decrypted.
                rijndael.Padding = System.Security.Cryptography.PaddingMode.Zeros;
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream encStream = new CryptoStream(ms, rijndael.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        encStream.Write(cipher, 0, cipher.Length);
                    }

                    return ms.ToArray();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GetPassPhrase(DateTime date)
        {
            // Seconds are the finest part kept, so DateTimes that differ only below a second give
            // the same passphrase.
            return date.ToString("dd.MM.yyyy HH:mm:ss");
        }

        public string Decrypt(string input,DateTime dateKey)
        {
            return Decrypt(input, GetPassPhrase(dateKey));
        }
        public string Encrypt(string input, DateTime dateKey)
        {
            return Encrypt(input, GetPassPhrase(dateKey));
        }
    }


}
