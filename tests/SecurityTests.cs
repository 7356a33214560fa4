/*
 * Round-trips a string containing a non-ASCII arrow through BaseEncryption keyed by a DateTime,
 * and checks that decrypting with a different key yields an empty string rather than throwing.
 */
using System;
using Synoro.Security;
using Xunit;

namespace Synoro.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void EncryptDecrypt_RoundTripsAndRejectsWrongKey()
        {
            var enc = new BaseEncryption();
            var date = new DateTime(2026, 12, 14, 10, 30, 0);
            string cipher = enc.Encrypt("Tour 1: Depot → Kunde", date);

            Assert.NotEqual("Tour 1: Depot → Kunde", cipher);
            Assert.Equal("Tour 1: Depot → Kunde", enc.Decrypt(cipher, date));
            Assert.Equal("", enc.Decrypt(cipher, "another key"));
        }
    }
}
