/*
 * Turns the settings JSON into Base64 text and back using AES in CBC mode with PKCS7 padding.
 * EncryptConfig draws a new IV on each call and writes it in front of the ciphertext.
 * DecryptConfig splits the first 16 bytes back off as that IV. Both get their key from CreateAes,
 * which hashes a fixed string, so any copy of this code can read the text the other writes.
 * IsEncryptedConfig lets a reader tell this text from plain JSON before it decrypts.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace 下载器
{
    /// <summary>
    /// 配置加密：AES 加密 JSON，随机 IV 放在密文前，整体以 Base64 文本保存。
    /// </summary>
    public static class ConfigEncryptionHelper
    {
        // 密钥由此常量经 SHA256 派生
        private const string KeySeed = "下载器配置加密密钥";

        public static string EncryptConfig(string json)
        {
            using (Aes aes = CreateAes())
            {
                // A new IV on each call means encrypting the same JSON twice gives different text.
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(json);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    // The layout is IV, then ciphertext. A 16-byte IV plus a 5-byte JSON padded to
                    // one 16-byte block gives 32 bytes, which is 44 Base64 characters.
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        public static string DecryptConfig(string encrypted)
        {
            byte[] data = Convert.FromBase64String(encrypted.Trim());
            using (Aes aes = CreateAes())
            {
                // The IV length is fixed at 16, the AES block size. Decoded input shorter than 16
                // bytes makes BlockCopy throw.
                byte[] iv = new byte[16];
                Buffer.BlockCopy(data, 0, iv, 0, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        /// <summary>
        /// 明文 JSON 以 { 开头；加密配置是 Base64，解码后至少含 IV 和一个密文块。
        /// </summary>
        public static bool IsEncryptedConfig(string filePath)
        {
            string text = File.ReadAllText(filePath).Trim();
            if (text.Length == 0 || text.StartsWith("{"))
            {
                return false;
            }
            try
            {
                byte[] data = Convert.FromBase64String(text);
                // The data must hold at least the IV plus one block, and only whole blocks: 32 or
                // 48 bytes pass, 40 does not.
                return data.Length >= 32 && data.Length % 16 == 0;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                // SHA256 yields 32 bytes, so this is an AES-256 key, and it is the same on every
                // call.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(KeySeed));
            }
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }
    }
}
