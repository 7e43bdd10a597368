/*
 * Keeps a string only in encrypted form and converts implicitly to and from string. Each
 * conversion from string makes a new random AES key and IV. The struct holds the key together with
 * the ciphertext, which has the IV appended. Converting back splits off the last 16 bytes as the
 * IV and decrypts.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace IxbeLor.Core.Utils
{
    public struct SafeString
    {
        private readonly byte[] _value;
        private readonly byte[] _key;
        
        /// <summary>
        /// Every conversion generates a fresh key, so equal strings give different bytes.
        /// </summary>
        public static implicit operator SafeString(string normalString) => new SafeString(normalString);
        public static implicit operator string(SafeString safeString) => FromAes256(safeString._value, safeString._key);

        private SafeString(string value)
        {
            var aes = Aes.Create();
            aes.GenerateKey();
            _key = aes.Key;
            _value = ToAes256(value, _key);
        }

        static byte[] ToAes256(string src, byte[] key) {
            var aes = Aes.Create();
            aes.GenerateIV();
            aes.Key = key;
            var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            byte[] encrypted;
            using (var ms = new MemoryStream()) {
                using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write)) {
                    using (var sw = new StreamWriter(cs)) {
                        // StreamWriter writes UTF-8, and a null string writes nothing, so null
                        // comes back as an empty string.
                        sw.Write(src);
                    }
                }

                encrypted = ms.ToArray();
            }

            // The 16-byte IV goes after the ciphertext, and FromAes256 relies on that layout.
            return encrypted.Concat(aes.IV).ToArray();
        }

        static string FromAes256(byte[] cipher, byte[] Key) {
            var iv = new byte[16];
            var data = new byte[cipher.Length - 16];
            for (int i = cipher.Length - 16, j = 0; i < cipher.Length; ++i, ++j)
                iv[j] = cipher[i];
            for (int i = 0; i < cipher.Length - 16; ++i)
                data[i] = cipher[i];
            var aes = Aes.Create();
            aes.Key = Key;
            aes.IV = iv;
            string result = "";
            var src = data;
            // Uses the Aes defaults, CBC with PKCS7 padding, matching the encryptor.
            var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
            using (var ms = new MemoryStream(src)) {
                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read)) {
                    using (var sr = new StreamReader(cs)) {
                        result = sr.ReadToEnd();
                    }
                }
            }

            return result;
        }
    }
}
