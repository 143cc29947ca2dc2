/*
 * Seals a small JSON payload with RNCryptor's Encryptor, then checks that Decryptor returns the
 * same bytes for the same password and null for any other one.
 */
using System.Text;
using Xunit;

namespace ZenneBex.Tests
{
    public class CryptorTests
    {
        [Fact]
        public void EncryptorOutputOpensWithItsPasswordOnly()
        {
            byte[] plain = Encoding.ASCII.GetBytes("{\"token\":\"t1\",\"leagues\":\"1,2\"}");
            byte[] sealedBytes = new RNCryptor.Encryptor().Encrypt(plain, "titok");

            Assert.Equal(plain, new RNCryptor.Decryptor().Decrypt(sealedBytes, "titok"));
            Assert.Null(new RNCryptor.Decryptor().Decrypt(sealedBytes, "rossz"));
        }
    }
}
