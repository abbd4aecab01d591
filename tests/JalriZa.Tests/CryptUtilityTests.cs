/*
 * Checks that ComputeHash gives the same output for the same input, changes when only the case
 * differs and does not contain the plain password.
 */
using JalriZa;
using Xunit;

namespace JalriZa.Tests
{
    public class CryptUtilityTests
    {
        [Fact]
        public void HashIsStableAndTellsPasswordsApart()
        {
            Assert.Equal(CryptUtility.ComputeHash("Password1"), CryptUtility.ComputeHash("Password1"));
            Assert.NotEqual(CryptUtility.ComputeHash("Password1"), CryptUtility.ComputeHash("password1"));
            Assert.DoesNotContain("Password1", CryptUtility.ComputeHash("Password1"));
        }
    }
}
