/*
 * Checks the version and kiosk-key commands. getVersion must echo Utils.version. A key the backend
 * knows is stored and read back by getKey. An unknown key is refused with the backend's message,
 * and the previous key stays.
 */
using Xunit;
using static Calneria.Local.Tests.ProgramFixture;

namespace Calneria.Local.Tests
{
    [Collection("program")]
    public class SettingsTests
    {
        [Fact]
        public void GetVersionAnswersTheVersion()
        {
            var answer = Send("", "getVersion: 1");
            Assert.True((bool)answer["status"]);
            Assert.Equal(Utils.version, (string)answer["data"]);
        }

        [Fact]
        public void SetKeyKnownToTheBackendIsStoredAndGetKeyReturnsIt()
        {
            var answer = Send("", "setKey: " + KnownKey);
            Assert.True((bool)answer["status"]);
            Assert.Equal(KnownKey, (string)answer["data"]);
            Assert.Equal(KnownKey, (string)Send("", "getKey: 1")["data"]);
        }

        [Fact]
        public void SetKeyUnknownAnswersTheBackendsMessageAndKeepsTheOldKey()
        {
            // Sets the known key first, so the key expected to remain does not depend on test
            // order.
            Send("", "setKey: " + KnownKey);
            var answer = Send("", "setKey: NO-SUCH-KIOSK");
            Assert.False((bool)answer["status"]);
            Assert.Equal("Киоскийн түлхүүр бүртгэлгүй байна.", (string)answer["message"]);
            Assert.Equal(KnownKey, (string)Send("", "getKey: 1")["data"]);
        }
    }
}
