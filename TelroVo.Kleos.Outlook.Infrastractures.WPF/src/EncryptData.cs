/*
 * Encrypts and decrypts strings with AES (Rijndael with its default 128-bit block) under a key
 * given at construction. Encryption turns the text into UTF-16 bytes, encrypts them with PKCS7
 * padding under a fresh random IV, and returns Base64 of the IV followed by the ciphertext;
 * decryption reverses each step, taking the IV from the first 16 bytes.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    public class EncryptData : IEncryptData
    {
        /// <summary>
        /// Must be 16, 24 or 32 bytes, or setting aes.Key throws CryptographicException.
        /// </summary>
        private readonly byte[] _key;

        public byte[] Key
        {
            get
            {
                return _key;
            }
        }

        public EncryptData(byte[] key)
        {
            this._key = key;
        }

        /// <summary>
        /// Decript string
        /// </summary>
        public string DecryptStringFromBytes(string encryptedData)
        {
            // Null or empty input throws ArgumentException.
            if (string.IsNullOrEmpty(encryptedData) ||
           !(encryptedData.Length > 0))
            {
                throw new ArgumentException("Data insert for decryption is null.");
            }

            // Input that is not Base64 throws FormatException here.
            var allCypherByte = Convert.FromBase64String(encryptedData);
            using (var aes = new RijndaelManaged())
            {
                // BlockSize is 128 bits by default, so the IV is 16 bytes; input shorter than that
                // makes Array.Copy throw.
                var ivLenght = aes.BlockSize / 8;

                var iv = new byte[ivLenght];
                Array.Copy(allCypherByte, 0, iv, 0, ivLenght);
                aes.IV = iv;
                aes.Key = this.Key;
                aes.Padding = PaddingMode.PKCS7;
                using (var decryptor = aes.CreateDecryptor())
                {
                    // Decrypts everything after the IV; the padding check usually rejects a wrong
                    // key or altered data with CryptographicException.
                    var allPlainByte = decryptor.TransformFinalBlock(allCypherByte, ivLenght, allCypherByte.Length - ivLenght);
                    return Encoding.Unicode.GetString(allPlainByte);
                }

            }
        }

        /// <summary>
        /// Encrypt string
        /// </summary>
        public string EncryptStringToBytes(string data)
        {
            if (string.IsNullOrEmpty(data) ||
            !(data.Length > 0))
            {
                throw new ArgumentException("Data insert for encryption is null.");
            }

            using (var aes = new RijndaelManaged())
            {
                aes.Key = this.Key;
                // A new random IV per call means the same text encrypts differently each time.
                aes.GenerateIV();
                aes.Padding = PaddingMode.PKCS7;
                using (var encryptor = aes.CreateEncryptor())
                {
                    var allPlainByte = Encoding.Unicode.GetBytes(data);
                    var allCypherByte = encryptor.TransformFinalBlock(allPlainByte, 0, allPlainByte.Length);
                    // Example: "hi" is 4 UTF-16 bytes, padded to one 16-byte block, so 16 IV bytes
                    // plus 16 cipher bytes give 32 bytes, or 44 Base64 characters.
                    return Convert.ToBase64String(aes.IV.Concat(allCypherByte).ToArray());
                }
            }
        }

    }
}
