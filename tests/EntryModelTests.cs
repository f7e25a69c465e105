/*
 * Tests the Connection model: an XML round trip through SerializationManager, Copy and ResetID,
 * the password history, and IsTypeMatch. CreateEntry builds one entry with a host and port,
 * credentials, a password history and a child, so that each of these parts is exercised.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Daldevel.RemoteDesktopManager.Tests
{
    public class EntryModelTests
    {
        private static Connection CreateEntry()
        {
            var entry = new Connection { Name = "srv01", ConnectionType = ConnectionType.Credentials, HostFull = "srv01:3390" };
            // Host is changed after HostFull was set with a port. The round-trip assertion expects
            // "srv02:3390", so setting Host keeps the port.
            entry.Host = "srv02";
            entry.Credentials.UserName = "ann";
            entry.Credentials.Password = "secret";
            entry.MetaInformation.PasswordHistory = new[] { new PasswordHistory { Password = "old" } };
            entry.AddChild(new Connection { Name = "child" });
            return entry;
        }

        [Fact]
        public void XmlRoundTripKeepsTheEntryAndItsParts()
        {
            var entry = CreateEntry();

            // The entry is serialized inside an array and read back with the array type.
            var read = (Connection[])SerializationManager.LoadObjectFromString(SerializationManager.SaveObjectToString(new[] { entry }), typeof(Connection[]));

            Assert.Equal(entry.ID, read[0].ID);
            Assert.Equal("srv02:3390", read[0].HostFull);
            Assert.Equal("srv02", read[0].Host);
            Assert.Equal("secret", read[0].Credentials.Password);
            Assert.Equal("old", read[0].MetaInformation.PasswordHistory[0].Password);
            // After loading, the child's ParentID must equal the parent's IDString.
            Assert.Equal(entry.IDString, read[0].Children[0].ParentID);
        }

        [Fact]
        public void CopyKeepsIDsAndResetIDGivesNewOnes()
        {
            var entry = CreateEntry();

            // The copy keeps the ID but gets its own Credentials object.
            var copy = entry.Copy(null);
            Assert.Equal(entry.ID, copy.ID);
            Assert.NotSame(entry.Credentials, copy.Credentials);

            // ResetID gives only the entry a new ID. Child IDs stay the same, but each child's
            // ParentID is pointed at the new IDString.
            Connection.ResetID(copy);
            Assert.NotEqual(entry.ID, copy.ID);
            Assert.Equal(entry.Children[0].ID, copy.Children[0].ID);
            Assert.Equal(copy.IDString, copy.Children[0].ParentID);

            // Clearing the copy's history leaves the original's single item, so the two histories
            // are not shared.
            copy.ClearPasswordHistory();
            Assert.Empty(copy.MetaInformation.PasswordHistory);
            Assert.Single(entry.MetaInformation.PasswordHistory);
        }

        [Fact]
        public void TypeMatchComparesTheFamilyType()
        {
            var entry = CreateEntry();
            var mask = new Connection { ConnectionType = ConnectionType.Credentials };

            Assert.True(entry.IsTypeMatch(mask));
            // Matching also compares the credential type: a mask of type KeePass no longer
            // matches, while a null mask matches any entry.
            mask.Credentials.CredentialType = CredentialResolverConnectionType.KeePass;
            Assert.False(entry.IsTypeMatch(mask));
            Assert.True(entry.IsTypeMatch(null));
        }
    }
}
