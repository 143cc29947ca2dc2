// Stands in for the RNCryptor package: the Cryptor base of src/RNCryptor/Encryptor.cs, the
// Schema versions and the Decryptor, written from the RNCryptor data format:
// version | options | encryption salt (8) | HMAC salt (8) | IV (16) | ciphertext | HMAC (32).
using System;
using System.Security.Cryptography;
using System.Text;

namespace RNCryptor
{
    public enum Schema : byte
    {
        V0 = 0,
        V2 = 2,
        V3 = 3
    }

    public abstract class Cryptor
    {
        protected const int SaltLength = 8;
        protected const int IvLength = 16;
        protected const int HmacLength = 32;
        protected const int HeaderLength = 1 + 1 + SaltLength + SaltLength + IvLength;

        private const int KeyLength = 32;
        private const int Pbkdf2Iterations = 10000;

        // Bit 0 of the options byte: the keys are derived from a password.
        private const byte OptionUsesPassword = 0x01;

        protected enum AesMode
        {
            CTR,
            CBC
        }

        protected class PayloadComponents
        {
            public byte[] schema;
            public byte[] options;
            public byte[] salt;
            public byte[] hmacSalt;
            public byte[] iv;
            public byte[] ciphertext;
            public byte[] hmac;
        }

        protected byte options;
        protected AesMode aesMode;

        protected void configureSettings(Schema schemaVersion)
        {
            options = OptionUsesPassword;
            switch (schemaVersion)
            {
                case Schema.V0:
                    aesMode = AesMode.CTR;
                    break;
                case Schema.V2:
                case Schema.V3:
                    aesMode = AesMode.CBC;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(schemaVersion), schemaVersion, "Unsupported RNCryptor schema");
            }
        }

        /// <summary>
        /// PBKDF2 with HMAC-SHA1, 10000 iterations, a 32-byte key (AES-256 or HMAC-SHA256).
        /// </summary>
        protected byte[] generateKey(byte[] salt, string password)
        {
            byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
            return Rfc2898DeriveBytes.Pbkdf2(passwordBytes, salt, Pbkdf2Iterations, HashAlgorithmName.SHA1, KeyLength);
        }

        /// <summary>
        /// AES in counter mode: the IV is the first counter block, incremented as a little-endian
        /// number (first byte least significant) after each block. Encrypting and decrypting are
        /// the same operation; the output has the input's length.
        /// </summary>
        protected byte[] encryptAesCtrLittleEndianNoPadding(byte[] plaintext, byte[] key, byte[] iv)
        {
            byte[] output = new byte[plaintext.Length];
            byte[] counter = (byte[])iv.Clone();
            byte[] keystream = new byte[IvLength];

            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                for (int offset = 0; offset < plaintext.Length; offset += IvLength)
                {
                    aes.EncryptEcb(counter, keystream, PaddingMode.None);

                    int count = Math.Min(IvLength, plaintext.Length - offset);
                    for (int i = 0; i < count; i++)
                    {
                        output[offset + i] = (byte)(plaintext[offset + i] ^ keystream[i]);
                    }

                    for (int i = 0; i < counter.Length; i++)
                    {
                        counter[i]++;
                        if (counter[i] != 0)
                        {
                            break;
                        }
                    }
                }
            }
            return output;
        }

        protected byte[] decryptAesCbcPkcs7(byte[] ciphertext, byte[] key, byte[] iv)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                return aes.DecryptCbc(ciphertext, iv, PaddingMode.PKCS7);
            }
        }

        /// <summary>
        /// HMAC-SHA256 over the header and the ciphertext, keyed by the password and the HMAC salt.
        /// </summary>
        protected byte[] generateHmac(PayloadComponents components, string password)
        {
            byte[] hmacKey = generateKey(components.hmacSalt, password);
            byte[] header = assembleHeader(components);

            byte[] signed = new byte[header.Length + components.ciphertext.Length];
            Buffer.BlockCopy(header, 0, signed, 0, header.Length);
            Buffer.BlockCopy(components.ciphertext, 0, signed, header.Length, components.ciphertext.Length);

            return HMACSHA256.HashData(hmacKey, signed);
        }

        protected byte[] assembleHeader(PayloadComponents components)
        {
            byte[] header = new byte[HeaderLength];
            header[0] = components.schema[0];
            header[1] = components.options[0];
            Buffer.BlockCopy(components.salt, 0, header, 2, SaltLength);
            Buffer.BlockCopy(components.hmacSalt, 0, header, 2 + SaltLength, SaltLength);
            Buffer.BlockCopy(components.iv, 0, header, 2 + 2 * SaltLength, IvLength);
            return header;
        }
    }

    public class Decryptor : Cryptor
    {
        /// <summary>
        /// Returns the plain bytes, or null when the data is too short, names an unknown schema,
        /// or its HMAC does not match (a wrong password or altered data).
        /// </summary>
        public byte[] Decrypt(byte[] encryptedBytes, string password)
        {
            if (encryptedBytes == null || encryptedBytes.Length < HeaderLength + HmacLength)
            {
                return null;
            }

            Schema schemaVersion = (Schema)encryptedBytes[0];
            if (!Enum.IsDefined(typeof(Schema), schemaVersion))
            {
                return null;
            }
            configureSettings(schemaVersion);

            int ciphertextLength = encryptedBytes.Length - HeaderLength - HmacLength;
            var components = new PayloadComponents();
            components.schema = new byte[] { encryptedBytes[0] };
            components.options = new byte[] { encryptedBytes[1] };
            components.salt = slice(encryptedBytes, 2, SaltLength);
            components.hmacSalt = slice(encryptedBytes, 2 + SaltLength, SaltLength);
            components.iv = slice(encryptedBytes, 2 + 2 * SaltLength, IvLength);
            components.ciphertext = slice(encryptedBytes, HeaderLength, ciphertextLength);
            components.hmac = slice(encryptedBytes, HeaderLength + ciphertextLength, HmacLength);

            byte[] expectedHmac = generateHmac(components, password);
            if (!CryptographicOperations.FixedTimeEquals(expectedHmac, components.hmac))
            {
                return null;
            }

            byte[] key = generateKey(components.salt, password);
            if (aesMode == AesMode.CTR)
            {
                return encryptAesCtrLittleEndianNoPadding(components.ciphertext, key, components.iv);
            }
            return decryptAesCbcPkcs7(components.ciphertext, key, components.iv);
        }

        private static byte[] slice(byte[] source, int offset, int length)
        {
            byte[] part = new byte[length];
            Buffer.BlockCopy(source, offset, part, 0, length);
            return part;
        }
    }
}
