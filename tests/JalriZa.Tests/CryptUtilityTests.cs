using System;
using System.Security.Cryptography;
using JalriZa;
using Xunit;

namespace JalriZa.Tests
{
    public class CryptUtilityTests
    {
        [Fact]
        public void TripleDesRoundTripsAndNeedsTheSameKey()
        {
            string encoded = CryptUtility.TDESEncode("àèìòù 123", "chiave");

            Assert.NotEqual("àèìòù 123", encoded);
            Assert.Equal("àèìòù 123", CryptUtility.TDESDecode(encoded, "chiave"));
            Assert.Throws<CryptographicException>(() => CryptUtility.TDESDecode(encoded, "altra chiave"));
        }

        [Fact]
        public void HashIsStableAndTellsPasswordsApart()
        {
            Assert.Equal(CryptUtility.ComputeHash("Password1"), CryptUtility.ComputeHash("Password1"));
            Assert.NotEqual(CryptUtility.ComputeHash("Password1"), CryptUtility.ComputeHash("password1"));
            Assert.DoesNotContain("Password1", CryptUtility.ComputeHash("Password1"));
        }
    }
}
