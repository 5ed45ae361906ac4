/*
 * Checks two encryption helpers by round trip: protected or encrypted data comes back only with
 * the same entropy or secret. A different entropy must make decryption throw, and a different
 * secret must make it throw or yield other bytes.
 */
using System;
using Bratatra.Framework.Core.Cryptography;
using Xunit;

namespace Bratatra.Framework.Tests
{
    public class CryptographyTests
    {
        [Fact]
        public void Crypt32ProtectsForTheUserAndTheEntropy()
        {
            byte[] lProtected = Crypt32.Encrypt("the token", "entropy", "description");

            Assert.Equal("the token", Crypt32.Decrypt(lProtected, "entropy"));
            // ThrowsAny accepts any exception type, so the test fixes only that decryption fails
            // with the wrong entropy, not how it fails.
            Assert.ThrowsAny<Exception>(() => Crypt32.Decrypt(lProtected, "other entropy"));
        }

        [Fact]
        public void SymmetricEncryptionGivesTheDataBackOnlyWithTheSameSecret()
        {
            byte[] lData = System.Text.Encoding.UTF8.GetBytes("some data to keep secret");
            byte[] lSalt = { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] lVector = new byte[16];
            byte[] lEncrypted = SymmetricEncryption.Encrypt(lData, new byte[] { 9, 9, 9 }, lSalt, lVector);

            Assert.Equal(lData, SymmetricEncryption.Decrypt(lEncrypted, new byte[] { 9, 9, 9 }, lSalt, lVector));
            // Record turns a CryptographicException into null, so the wrong secret passes whether
            // decryption fails its check or returns other bytes. Both null and other bytes differ
            // from lData.
            Assert.NotEqual(lData, Record(() => SymmetricEncryption.Decrypt(lEncrypted, new byte[] { 8, 8, 8 }, lSalt, lVector)));
        }

        private static byte[] Record(Func<byte[]> pDecrypt)
        {
            try
            {
                return pDecrypt();
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return null;
            }
        }
    }
}
