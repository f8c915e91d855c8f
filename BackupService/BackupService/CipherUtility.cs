using System;
using System.Security.Cryptography;
using System.Text;

namespace PriroRo.Organizer.Server.BackupService
{
    /// <summary>
    /// Encrypts a text with a key and initialisation vector derived from a password and a salt
    /// (the computer id), so the same password and salt decrypt it again.
    /// </summary>
    public static class CipherUtility
    {
        public static string Encrypt<T>(string value, string password, string salt) where T : SymmetricAlgorithm, new()
        {
            using (var algorithm = Create<T>(password, salt))
            using (var encryptor = algorithm.CreateEncryptor())
            {
                var plain = Encoding.Unicode.GetBytes(value);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public static string Decrypt<T>(string value, string password, string salt) where T : SymmetricAlgorithm, new()
        {
            using (var algorithm = Create<T>(password, salt))
            using (var decryptor = algorithm.CreateDecryptor())
            {
                var cipher = Convert.FromBase64String(value);
                return Encoding.Unicode.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static T Create<T>(string password, string salt) where T : SymmetricAlgorithm, new()
        {
            using (var derived = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt)))
            {
                var algorithm = new T();
                algorithm.Key = derived.GetBytes(algorithm.KeySize / 8);
                algorithm.IV = derived.GetBytes(algorithm.BlockSize / 8);
                return algorithm;
            }
        }
    }
}
