namespace Daldevel.RemoteDesktopManager.Business
{
    public class SyncTypeDescriptor : ConnectionTypeDescriptorBase<SyncConnectionType>
    {
        public SyncTypeDescriptor(SyncConnectionType connectionType, string subType = null)
            : base(connectionType, subType)
        {
        }

        /// <summary>
        /// The family name here is "Sync", and it is part of the built ID.
        /// </summary>
        public override string TypeID => BuildTypeID("Sync", ConnectionType, SubType);
    }
}
