/*
 * Checks the input validater's rules for emails, passwords, confirmation passwords and device
 * names. Also checks how BluetoothIdentifier parses, prints and compares colon-separated hex.
 */
using System;
using ClientApplication.Controller.Input;
using ClientApplication.Controller.Persistence.Storage;
using ClientApplication.Model.Common;
using ClientApplication.Model.Devcice;
using Xunit;

namespace Tests.ClientApplication
{
    public class InputAndIdentifierTests
    {
        [Fact]
        public void ValidaterAcceptsEmailsAndPasswordsOfEightCharacters()
        {
            var validater = new InputValidater(new DeviceRepository(new LocalStorageManager(), new FakeProxies()));

            // An address needs a part after the @, and an empty string fails too.
            Assert.True(validater.IsValidEmail("anna.meier@example.org"));
            Assert.False(validater.IsValidEmail("anna.meier@"));
            Assert.False(validater.IsValidEmail(""));
            // Eight characters pass and seven fail, so eight is the shortest accepted password.
            Assert.True(validater.IsValidPassword("12345678"));
            Assert.False(validater.IsValidPassword("1234567"));
            Assert.True(validater.IsValidConfirmationPassword("12345678", "12345678"));
            Assert.False(validater.IsValidConfirmationPassword("12345678", "12345679"));
            // Matching isn't enough: two equal entries that are only seven characters long still
            // fail.
            Assert.False(validater.IsValidConfirmationPassword("1234567", "1234567"));
        }

        [Fact]
        public async System.Threading.Tasks.Task ValidaterFindsNamesOfHeldDevices()
        {
            var repository = new DeviceRepository(new LocalStorageManager(), new FakeProxies());
            var validater = new InputValidater(repository);
            await repository.AddModel(new Device { Name = "Keys", BluetoothIdentifier = BluetoothIdentifier.CreateFromHexString("01:02:03:04:05:06") });

            // Names are checked against the devices held in the repository, case-sensitively:
            // "keys" doesn't match "Keys".
            Assert.True(validater.IsUsedName("Keys"));
            Assert.False(validater.IsUsedName("keys"));
        }

        [Fact]
        public void IdentifierParsesSixHexBytesAndComparesByValue()
        {
            var id = BluetoothIdentifier.CreateFromHexString("0a:1B:2c:3d:4e:5f");

            // Hex digits parse in either case, and ToString writes them lowercase and
            // colon-separated.
            Assert.Equal(new byte[] { 0x0a, 0x1b, 0x2c, 0x3d, 0x4e, 0x5f }, id.Identifier);
            Assert.Equal("0a:1b:2c:3d:4e:5f", id.ToString());
            Assert.Equal(id, BluetoothIdentifier.CreateFromHexString("0a:1b:2c:3d:4e:5f"));
            Assert.NotEqual(id, BluetoothIdentifier.CreateFromHexString("0a:1b:2c:3d:4e:50"));
            // A non-hex pair throws FormatException, while five pairs instead of six throw
            // InvalidOperationException.
            Assert.Throws<FormatException>(() => BluetoothIdentifier.CreateFromHexString("0a:1b:2c:3d:4e:zz"));
            Assert.Throws<InvalidOperationException>(() => BluetoothIdentifier.CreateFromHexString("0a:1b:2c:3d:4e"));
        }
    }
}
