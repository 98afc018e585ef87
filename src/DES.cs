/*
 * Turns a string into a single Base64 line of DES ciphertext and back. The first eight characters
 * of the key string serve as both the key and the IV, with the provider's default mode and
 * padding. Decrypting with the same key returns the original text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BSControl
{
    /// <summary>
    /// 설정 파일의 접속 아이디와 비번을 DES로 암호화/복호화한다. 결과는 Base64 한 줄이다.
    /// </summary>
    public class DES
    {
        public enum DesType
        {
            Encrypt = 0,
            Decrypt = 1
        }

        private readonly byte[] key;

        public DES(string key)
        {
            // A key shorter than eight characters makes Substring throw
            // ArgumentOutOfRangeException; characters after the eighth are ignored.
            this.key = Encoding.ASCII.GetBytes(key.Substring(0, 8));
        }

        public string result(DesType type, string input)
        {
            using (var des = new DESCryptoServiceProvider())
            using (var ms = new MemoryStream())
            {
                des.Key = key;
                des.IV = key;
                var transform = type == DesType.Encrypt ? des.CreateEncryptor() : des.CreateDecryptor();
                byte[] data = type == DesType.Encrypt ? Encoding.UTF8.GetBytes(input) : Convert.FromBase64String(input);
                using (var cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    // The final padded block is written only when the CryptoStream is disposed, so
                    // ms is read after this block. A 5-byte input gives 8 bytes, which is 12
                    // Base64 characters.
                    cs.Write(data, 0, data.Length);
                }
                return type == DesType.Encrypt ? Convert.ToBase64String(ms.ToArray()) : Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
