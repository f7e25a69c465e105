using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One searchable field: its kind, the name shown for it and how its value is read from an
    /// entry.
    /// </summary>
    public class SearchDescriptor
    {
        private readonly Func<Connection, string> getValue;

        public SearchDescriptor(SearchItemType itemType, string name, Func<Connection, string> getValue)
        {
            ItemType = itemType;
            Name = name;
            this.getValue = getValue;
        }

        public SearchItemType ItemType { get; }

        public string Name { get; }

        public string GetValue(Connection connection)
        {
            return getValue(connection);
        }
    }
}
