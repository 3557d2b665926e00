using System;
using System.Text;
using PCLCrypto;

namespace BrareRix.Helper
{
    /// <summary>
    /// Encryption. Uses PCLCrypto to create encrypted values.
    /// </summary>
    public static class Encryption
    {
        /// <summary>
        /// Key used for encryption
        /// </summary>
        static string SECRET_KEY = AppConfiguration.Instance.Secret;
        /// <summary>
        /// Static fields initialise in textual order, so SECRET_KEY must stay declared above these
        /// two fields that read it. The salt is the UTF-8 bytes of that same secret.
        /// </summary>
        static int LENGTH_IN_BYTES = Encoding.UTF8.GetByteCount(SECRET_KEY);
        static byte[] saltBytes = Encoding.UTF8.GetBytes(SECRET_KEY);

        /// <summary>
        /// Creates the derived key.
        /// </summary>
        /// <returns>The derived key.</returns>
        /// <param name="password">Password.</param>
        /// <param name="salt">Salt.</param>
        /// <param name="keyLengthInBytes">Length of key in bytes.</param>
        /// <param name="iterations">Iterations.</param>
        public static byte[] CreateDerivedKey(string password, byte[] salt, int keyLengthInBytes = 32, int iterations = 1000)
        {
            // The library takes iterations before key length, the reverse of this method's
            // parameter order.
            return NetFxCrypto.DeriveBytes.GetBytes(password, salt, iterations, keyLengthInBytes);
        }

        /// <summary>
        /// Encrypts the aes.
        /// </summary>
        /// <returns>The aes.</returns>
        /// <param name="data">Data.</param>
        public static string EncryptAes(this string data)
        {
            // Null and empty strings are returned unchanged rather than encrypted.
            if (string.IsNullOrEmpty(data))
            {
                return data;
            }

            // DecryptAes must derive with the same password, salt, length and iteration count, or
            // its key will not match.
            var derivedKey = CreateDerivedKey(SECRET_KEY, saltBytes);
            var provider = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);         
            var key = provider.CreateSymmetricKey(derivedKey);
            var encryptedBytes = WinRTCrypto.CryptographicEngine.Encrypt(key, Encoding.UTF8.GetBytes(data));

            return Convert.ToBase64String(encryptedBytes);

        }

        /// <summary>
        /// Decrypts the aes.
        /// </summary>
        /// <returns>The aes.</returns>
        /// <param name="data">Data.</param>
        public static string DecryptAes(this string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return data;
            }

            // Throws FormatException when the input is not valid Base64.
            byte[] encryptedBytes = Convert.FromBase64String(data);
            var derivedKey = CreateDerivedKey(SECRET_KEY, saltBytes);
            var provider = WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(SymmetricAlgorithm.AesCbcPkcs7);         
            var key = provider.CreateSymmetricKey(derivedKey);
            var decryptedBytes = WinRTCrypto.CryptographicEngine.Decrypt(key, encryptedBytes);

            // UTF-8 mirrors the encoding used in EncryptAes.
            return Encoding.UTF8.GetString(decryptedBytes, 0, decryptedBytes.Length);

        }
     
    }
}
