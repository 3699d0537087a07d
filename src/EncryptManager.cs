/*
 * Encrypts and decrypts strings with AES in CBC mode and PKCS7 padding, and passes text in and out
 * as Base64. The key and IV come from the device's Udid, so text can only be read back with the
 * same Udid. Both public methods build a new AesManaged through GetAesManaged on each call. A
 * failed decrypt also clears the stored user data.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace MinnanoMeishi
{
    public class EncryptManager
    {
        /// <summary>
        /// Substring(1, 16) needs an Udid of at least 17 characters. Otherwise this static
        /// initialiser throws the first time the class is used.
        /// </summary>
        readonly static string AesIV = DeviceInfoManager.Instance.Udid.Substring(1, 16); // 16桁
        /// <summary>
        /// The whole Udid, as UTF-8 bytes, is the key, so its byte length must be one AES accepts
        /// (16, 24 or 32).
        /// </summary>
        readonly static string AesKey = DeviceInfoManager.Instance.Udid;
        readonly static int KeySize = 256;
        readonly static int BlockSize = 128;

        /// <summary>
        /// データの暗号化
        /// </summary>
        public static string Encrypt(string value)
        {
            // Null or empty input is returned unchanged, not encrypted.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            using AesManaged aes = GetAesManaged();

            var bytesData = Encoding.UTF8.GetBytes(value);
            var length = bytesData.Length;

            using var encryptor = aes.CreateEncryptor();
            // The key and IV are fixed, so equal plaintexts always give equal Base64 output.
            var encryptedData = encryptor.TransformFinalBlock(bytesData, 0, length);
            return Convert.ToBase64String(encryptedData);
        }

        public static string Decrypt(string encryptValue)
        {
            if (string.IsNullOrEmpty(encryptValue))
            {
                return encryptValue;
            }

            try
            {
                using AesManaged aes = GetAesManaged();

                var encryptedBytes = Convert.FromBase64String(encryptValue);
                var length = encryptedBytes.Length;

                using var decryptor = aes.CreateDecryptor();
                var bytesData = decryptor.TransformFinalBlock(encryptedBytes, 0, length);
                return Encoding.UTF8.GetString(bytesData);
            }
            catch (Exception)
            {
                DeviceInfoManager.Instance.UserDataJson = "";
                return "";
            }
        }

        private static AesManaged GetAesManaged()
        {
            AesManaged aes = new AesManaged();
            aes.KeySize = KeySize;
            aes.BlockSize = BlockSize;
            aes.Mode = CipherMode.CBC;
            aes.IV = Encoding.UTF8.GetBytes(AesIV);
            aes.Key = Encoding.UTF8.GetBytes(AesKey);
            aes.Padding = PaddingMode.PKCS7;

            return aes;
        }
    }
}
