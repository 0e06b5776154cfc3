/*
 * Checks Form1's string cipher: text encrypted with a key decrypts back only with that same key,
 * and a stored value of fewer than sixteen characters decrypts to an empty string.
 */
using Xunit;

namespace DiscoMAR.Tests
{
    public class CipherTests
    {
        [Fact]
        public void EncryptThenDecryptGivesTheTextBackOnlyWithTheSameKey()
        {
            string odd = Form1.EncryptString("Unit B morning pass", "KEY");
            Assert.Equal("Unit B morning pass", Form1.DecryptString(odd, "KEY"));
            Assert.NotEqual("Unit B morning pass", Form1.DecryptString(odd, "OTHERKEY"));
        }

        [Fact]
        public void ValueShorterThanSixteenCharactersDecryptsToEmpty()
        {
            Assert.Equal("", Form1.DecryptString("     5:9DFB7830", "DEFAULTKEY"));
        }
    }
}
