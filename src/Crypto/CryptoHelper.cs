using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SyreRo.Crypto
{
    /// <summary>
    /// AES-256 (CBC, PKCS7) encryption of short texts to Base64, with a key derived from the
    /// add-in's passphrase by PBKDF2. Two forms exist: with a fixed salt and IV, so equal texts
    /// give equal cipher texts (the favourites stored in the user settings, compared for changes);
    /// and with a random salt and IV stored in front of the cipher text (licence keys).
    /// </summary>
    public static class CryptoHelper
    {
        private const string Passphrase = "SyreRo MDM Add-in for Excel";
        private const int Iterations = 10000;
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int KeySize = 32;

        private static readonly byte[] FixedSalt = Encoding.UTF8.GetBytes("SyreRo.Crypto.Fx");

        /// <summary>
        /// Encrypts with the fixed salt and IV; Decrypt(text, isRandomKeyUsed: false) reverses it.
        /// </summary>
        public static string Encrypt(string data)
        {
            using (var aes = CreateAes(FixedSalt, null))
            using (var encryptor = aes.CreateEncryptor())
            {
                return Convert.ToBase64String(Transform(encryptor, Encoding.UTF8.GetBytes(data)));
            }
        }

        /// <summary>
        /// Decrypts a Base64 cipher text. With isRandomKeyUsed the text starts with its own salt and
        /// IV; otherwise the fixed ones are used. Throws when the text is not such a cipher text.
        /// </summary>
        public static string Decrypt(string data, bool isRandomKeyUsed)
        {
            var cipher = Convert.FromBase64String(data);
            var offset = 0;
            var salt = FixedSalt;
            byte[] iv = null;

            if (isRandomKeyUsed)
            {
                if (cipher.Length < SaltSize + IvSize)
                    throw new CryptographicException("The cipher text is too short.");

                salt = new byte[SaltSize];
                iv = new byte[IvSize];
                Buffer.BlockCopy(cipher, 0, salt, 0, SaltSize);
                Buffer.BlockCopy(cipher, SaltSize, iv, 0, IvSize);
                offset = SaltSize + IvSize;
            }

            using (var aes = CreateAes(salt, iv))
            using (var decryptor = aes.CreateDecryptor())
            {
                var plain = Transform(decryptor, cipher, offset);
                return Encoding.UTF8.GetString(plain);
            }
        }

        /// <summary>
        /// Key (and, without a given IV, also the IV) derived from the passphrase and salt.
        /// </summary>
        private static Aes CreateAes(byte[] salt, byte[] iv)
        {
            using (var deriveBytes = new Rfc2898DeriveBytes(Passphrase, salt, Iterations, HashAlgorithmName.SHA256))
            {
                var aes = Aes.Create();
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = deriveBytes.GetBytes(KeySize);
                aes.IV = iv ?? deriveBytes.GetBytes(IvSize);
                return aes;
            }
        }

        private static byte[] Transform(ICryptoTransform transform, byte[] input, int offset = 0)
        {
            using (var stream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(input, offset, input.Length - offset);
                }
                return stream.ToArray();
            }
        }
    }
}
