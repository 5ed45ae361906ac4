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
            Assert.ThrowsAny<Exception>(() => Crypt32.Decrypt(lProtected, "other entropy"));
        }
    }
}
