using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A preset variant of an entry type: its ID, which default type templates append to the
    /// type's ID, and the settings it puts on a new entry.
    /// </summary>
    public class SubTemplateDescriptor
    {
        private readonly Action<Connection> apply;

        public SubTemplateDescriptor(string subTemplateID, string name, Action<Connection> apply)
        {
            SubTemplateID = subTemplateID;
            Name = name;
            this.apply = apply;
        }

        public string SubTemplateID { get; }

        public string Name { get; }

        public void Apply(Connection connection)
        {
            apply?.Invoke(connection);
        }
    }
}
