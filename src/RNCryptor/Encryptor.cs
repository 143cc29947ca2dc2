/*
 * Encrypts bytes with a password into one buffer laid out as header, ciphertext and HMAC. Encrypt
 * applies the schema's settings through configureSettings, draws fresh random salts and an IV,
 * derives the key with generateKey, encrypts in CTR or CBC mode according to aesMode, then signs
 * the components with generateHmac. The two-argument overload uses schema V2.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RNCryptor
{
    public class Encryptor : Cryptor
    {
        private Schema defaultSchemaVersion = Schema.V2;

        public byte[] Encrypt(byte[] plainBytes, string password)
        {
            return Encrypt(plainBytes, password, defaultSchemaVersion);
        }

        public byte[] Encrypt(byte[] plainBytes, string password, Schema schemaVersion)
        {
            // 1. Make random salt and iv

            configureSettings(schemaVersion);

            var payloadComponents = new PayloadComponents();
            payloadComponents.schema = new byte[] { (byte)schemaVersion };
            // options is read only after configureSettings has run for the chosen schema, as is
            // aesMode below.
            payloadComponents.options = new byte[] { (byte)options };
            // Each call draws new values: an 8-byte key salt, an 8-byte HMAC salt and a 16-byte IV
            // matching the AES block size, so encrypting the same input twice gives different
            // output.
            payloadComponents.salt = generateRandomBytes(8);
            payloadComponents.hmacSalt = generateRandomBytes(8);
            payloadComponents.iv = generateRandomBytes(16);

            // 2. Encrypt

            var key = generateKey(payloadComponents.salt, password);

            // Encryption must finish before the HMAC step, which receives the filled-in components
            // including the ciphertext.
            switch (aesMode)
            {
                case AesMode.CTR:
                    payloadComponents.ciphertext = encryptAesCtrLittleEndianNoPadding(plainBytes, key, payloadComponents.iv);
                    break;
                case AesMode.CBC:
                    payloadComponents.ciphertext = encryptAesCbcPkcs7(plainBytes, key, payloadComponents.iv);
                    break;
            }

            // 3. HMAC Signature

            payloadComponents.hmac = generateHmac(payloadComponents, password);

            // 4. Output = Header | Cipher Text | HMAC

            // Allocate a buffer to copy parts to
            List<byte> result = new List<byte>();

            // Add the header data to result
            result.AddRange(assembleHeader(payloadComponents));

            // Add the message bytes to result
            result.AddRange(payloadComponents.ciphertext);

            // Add the hmac to result
            result.AddRange(payloadComponents.hmac);

            return result.ToArray();
        }

        /// <summary>
        /// PKCS7 always pads up to a whole 16-byte block: 20 plaintext bytes give 32 ciphertext
        /// bytes, and exactly 16 give 32 as well, because a full block of padding is added.
        /// </summary>
        private byte[] encryptAesCbcPkcs7(byte[] plaintext, byte[] key, byte[] iv)
        {
            using Aes cipher = Aes.Create();
            cipher.Mode = CipherMode.CBC;
            cipher.Padding = PaddingMode.PKCS7;

            using ICryptoTransform encryptCBCfromCS = cipher.CreateEncryptor(key, iv);

            using (var memStrmEncIn = new MemoryStream())
            {
                using (var cs = new CryptoStream(memStrmEncIn, encryptCBCfromCS, CryptoStreamMode.Write))
                {
                    cs.Write(plaintext, 0, plaintext.Length);
                }
                // Read only after the CryptoStream is disposed, which writes the final padded
                // block; MemoryStream.ToArray still works on the closed stream.
                return memStrmEncIn.ToArray();
            }
        }

        private byte[] generateRandomBytes(int length)
        {
            var randomBytes = new byte[length];
            // A new generator is created and disposed on each call.
            using var csp = new RNGCryptoServiceProvider();
            csp.GetBytes(randomBytes);

            return randomBytes;
        }
    }
}
