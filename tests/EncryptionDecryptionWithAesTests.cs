/*
 * Round-trips text through EncryptString and DecryptString with a fixed key, and shows that
 * DecryptString returns text starting with idguid: unchanged.
 */
using Pegasus.Client.Core.Domain.DataShuffle;
using Xunit;

namespace Pegasus.Client.Core.Domain.Tests
{
    public class EncryptionDecryptionWithAesTests
    {
        private const string Key = "0123456789abcdef0123456789abcdef";

        [Fact]
        public void EncryptedTextDecryptsToTheOriginalAndPlainIdguidTextPassesThrough()
        {
            var cipher = EncryptionDecryptionWithAes.EncryptString(Key, "experiment:{Name:Run 1}");

            Assert.NotEqual("experiment:{Name:Run 1}", cipher);
            Assert.Equal("experiment:{Name:Run 1}", EncryptionDecryptionWithAes.DecryptString(Key, cipher));
            Assert.Equal("idguid:1\r\nx", EncryptionDecryptionWithAes.DecryptString(Key, "idguid:1\r\nx"));
        }
    }
}
