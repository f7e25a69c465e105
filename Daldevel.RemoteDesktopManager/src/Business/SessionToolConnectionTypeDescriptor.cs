namespace Daldevel.RemoteDesktopManager.Business
{
    public class SessionToolConnectionTypeDescriptor : ConnectionTypeDescriptorBase<SessionToolConnectionType>
    {
        public SessionToolConnectionTypeDescriptor(SessionToolConnectionType connectionType, string subType = null)
            : base(connectionType, subType)
        {
        }

        /// <summary>
        /// The family name "SessionTool" is part of the ID that BuildTypeID builds from type and
        /// subtype.
        /// </summary>
        public override string TypeID => BuildTypeID("SessionTool", ConnectionType, SubType);
    }
}
