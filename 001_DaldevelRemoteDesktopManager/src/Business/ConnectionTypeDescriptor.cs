namespace Daldevel.RemoteDesktopManager.Business
{
    public class ConnectionTypeDescriptor : ConnectionTypeDescriptorBase<ConnectionType>
    {
        public ConnectionTypeDescriptor(ConnectionType connectionType, string subType = null)
            : base(connectionType, subType)
        {
        }

        public override string TypeID => BuildTypeID("", ConnectionType, SubType);
    }
}
