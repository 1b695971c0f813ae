using System;
using System.Security.Cryptography;
using System.Text;

namespace Assets.GameEngine.Security
{
    /// <summary>
    /// AES with a key derived from the password through a salted, iterated hash. The salt and the
    /// random IV travel in front of the encrypted bytes, all in Base64. Decrypting with another
    /// password throws.
    /// </summary>
    internal static class EncDec
    {
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int Iterations = 10000;

        public static string Encrypt(string text, string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            using (Aes aes = CreateAes(password, salt))
            {
                byte[] encrypted = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
                return Convert.ToBase64String([.. salt, .. aes.IV, .. encrypted]);
            }
        }

        public static string Decrypt(string text, string password)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = CreateAes(password, data[..SaltSize]))
            {
                byte[] decrypted = aes.DecryptCbc(data[(SaltSize + IvSize)..], data[SaltSize..(SaltSize + IvSize)]);
                return Encoding.UTF8.GetString(decrypted);
            }
        }

        private static Aes CreateAes(string password, byte[] salt)
        {
            Aes aes = Aes.Create();
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
            return aes;
        }
    }
}
