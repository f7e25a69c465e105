/*
 * Checks SupportManager against descriptors from four type managers. It tests whether a type may
 * be added, only edited, or neither, and how add-on GUIDs and sub-type names are matched. It also
 * checks that values sharing a name in two type families stay apart.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Xunit;

namespace Daldevel.RemoteDesktopManager.Tests
{
    public class SupportManagerTests
    {
        [Fact]
        public void TypesAreAddedEditedOrRefusedAsTheTablesSay()
        {
            // One descriptor per case: add and edit, edit only, neither, and a type that is in no
            // table.
            var addEdit = DataEntryConnectionTypeManager.GetDescriptor(DataEntryConnectionType.Credential);
            var editOnly = ConnectionTypeManager.GetDescriptor(ConnectionType.EmbeddedTools);
            var none = CredentialTypeManager.GetDescriptor(CredentialResolverConnectionType.OnePasswordSDK);
            var unlisted = ConnectionTypeManager.GetDescriptor(ConnectionType.RDPConfigured);

            Assert.True(SupportManager.IsAddSupport(addEdit));
            Assert.True(SupportManager.IsSupported(addEdit));
            Assert.False(SupportManager.IsAddSupport(editOnly));
            Assert.True(SupportManager.IsSupported(editOnly));
            Assert.False(SupportManager.IsAddSupport(none));
            Assert.False(SupportManager.IsSupported(none));
            Assert.False(SupportManager.IsAddSupport(unlisted));
            Assert.False(SupportManager.IsSupported(unlisted));
            // A null descriptor counts as unsupported instead of throwing.
            Assert.False(SupportManager.IsSupported(null));

            // An add-on is allowed by its GUID in the add-on table.
            Assert.True(SupportManager.IsAddSupport(new ConnectionTypeDescriptor(ConnectionType.AddOn, "B87D1714-486A-43B5-BB5A-D5A432E5DEB5")));
            // A freshly generated GUID is in no table, so the add-on is refused.
            Assert.False(SupportManager.IsSupported(new ConnectionTypeDescriptor(ConnectionType.AddOn, Guid.NewGuid().ToString())));
        }

        [Fact]
        public void SubTypesAreMatchedByExactName()
        {
            Assert.True(SupportManager.IsSubTypeSupported("NativeSSH"));
            // Matching is case-sensitive, so the same name in lower case is refused.
            Assert.False(SupportManager.IsSubTypeSupported("nativessh"));
        }

        [Fact]
        public void FamiliesWithTheSameValueNameAreKeptApart()
        {
            Assert.True(SupportManager.IsSupported(SessionToolTypeManager.GetDescriptor(SessionToolConnectionType.CyberArk)));
            Assert.True(SupportManager.IsSupported(CredentialTypeManager.GetDescriptor(CredentialResolverConnectionType.CyberArk)));
            // Both families have a value with the same name, yet their descriptors carry different
            // TypeIDs, so each is judged on its own.
            Assert.NotEqual(SessionToolTypeManager.GetDescriptor(SessionToolConnectionType.CyberArk).TypeID, CredentialTypeManager.GetDescriptor(CredentialResolverConnectionType.CyberArk).TypeID);
        }
    }
}
