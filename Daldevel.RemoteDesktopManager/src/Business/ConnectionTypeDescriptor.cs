using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class ConnectionTypeDescriptor : ConnectionTypeDescriptorBase<ConnectionType>
    {
        public ConnectionTypeDescriptor(ConnectionType connectionType, string subType = null)
            : base(connectionType, subType)
        {
        }

        public override string TypeID => BuildTypeID("", ConnectionType, SubType);

        /// <summary>
        /// The type's preset variants; a default type template of one is kept under the type's ID
        /// followed by the sub-template's ID.
        /// </summary>
        public List<SubTemplateDescriptor> SubTemplateDescriptors { get; } = new List<SubTemplateDescriptor>();

        /// <summary>
        /// Puts the settings of the named sub-template on the entry. No ID, or an ID the type does
        /// not have, leaves the entry as it is.
        /// </summary>
        public void ApplySubTemplate(Connection connection, string subTemplateId)
        {
            if (connection == null || string.IsNullOrEmpty(subTemplateId))
            {
                return;
            }

            SubTemplateDescriptors.FirstOrDefault(s => s.SubTemplateID == subTemplateId)?.Apply(connection);
        }
    }
}
