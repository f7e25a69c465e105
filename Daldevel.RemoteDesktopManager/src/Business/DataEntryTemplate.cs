namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A data entry type offered for a new entry, with the name the entry starts with.
    /// </summary>
    public class DataEntryTemplate
    {
        public DataEntryTemplate(DataEntryConnectionType connectionType, string connectionSubType, string name)
        {
            ConnectionType = connectionType;
            ConnectionSubType = connectionSubType;
            Name = name;
        }

        public DataEntryConnectionType ConnectionType { get; }

        public string ConnectionSubType { get; }

        public string Name { get; }
    }
}
