// Stand-in for PCLCrypto (not served here): hands on to System.Security.Cryptography.
// DeriveBytes is PBKDF2 (Rfc2898DeriveBytes, HMAC-SHA1); the symmetric engine is AES-CBC with
// PKCS7 padding, and a missing IV means an all-zero 16-byte IV.
using System;
using Aes = System.Security.Cryptography.Aes;
using CipherMode = System.Security.Cryptography.CipherMode;
using PaddingMode = System.Security.Cryptography.PaddingMode;
using Rfc2898DeriveBytes = System.Security.Cryptography.Rfc2898DeriveBytes;

namespace PCLCrypto
{
    /// <summary>
    /// Maps PCLCrypto's names onto .NET's Aes and Rfc2898DeriveBytes. OpenAlgorithm hands back the
    /// factory itself as the provider, CreateSymmetricKey copies the key bytes into an AesKey, and
    /// the engine accepts only such keys, building a new Aes for each call. PCLCrypto's
    /// SymmetricAlgorithm lists many algorithms, but this enum names only AesCbcPkcs7, so any other
    /// value reaches OpenAlgorithm only by a cast and is rejected there.
    /// </summary>
    public enum SymmetricAlgorithm
    {
        AesCbcPkcs7
    }

    public interface IDeriveBytes
    {
        byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes);
    }

    public interface ICryptographicKey
    {
    }

    public interface ISymmetricKeyAlgorithmProvider
    {
        ICryptographicKey CreateSymmetricKey(byte[] keyMaterial);
    }

    public interface ISymmetricKeyAlgorithmProviderFactory
    {
        ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm);
    }

    public interface ICryptographicEngine
    {
        byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null);
        byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null);
    }

    public static class NetFxCrypto
    {
        public static IDeriveBytes DeriveBytes { get; } = new Pbkdf2DeriveBytes();

        private class Pbkdf2DeriveBytes : IDeriveBytes
        {
            public byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes)
            {
                using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations))
                {
                    return pbkdf2.GetBytes(countBytes);
                }
            }
        }
    }

    public static class WinRTCrypto
    {
        public static ISymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } = new AesProviderFactory();

        public static ICryptographicEngine CryptographicEngine { get; } = new AesEngine();

        private class AesKey : ICryptographicKey
        {
            public AesKey(byte[] keyMaterial)
            {
                Material = (byte[])keyMaterial.Clone();
            }

            public byte[] Material { get; }
        }

        private class AesProviderFactory : ISymmetricKeyAlgorithmProviderFactory, ISymmetricKeyAlgorithmProvider
        {
            public ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm)
            {
                if (algorithm != SymmetricAlgorithm.AesCbcPkcs7)
                {
                    throw new NotSupportedException(algorithm.ToString());
                }
                return this;
            }

            public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial)
            {
                if (keyMaterial == null)
                {
                    throw new ArgumentNullException(nameof(keyMaterial));
                }
                return new AesKey(keyMaterial);
            }
        }

        private class AesEngine : ICryptographicEngine
        {
            public byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null) => Transform(key, data, iv, true);

            public byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null) => Transform(key, data, iv, false);

            private static byte[] Transform(ICryptographicKey key, byte[] data, byte[] iv, bool encrypt)
            {
                var aesKey = key as AesKey ?? throw new ArgumentException("Key was not made by CreateSymmetricKey.", nameof(key));
                using (var aes = Aes.Create())
                {
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.Key = aesKey.Material;
                    aes.IV = iv ?? new byte[16];
                    using (var transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                    {
                        return transform.TransformFinalBlock(data, 0, data.Length);
                    }
                }
            }
        }
    }
}
