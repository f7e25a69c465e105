using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A descriptor of one family's type. The ID is the family's prefix, the type's name and the
    /// sub-type, so equal names in two families give two IDs.
    /// </summary>
    public abstract class ConnectionTypeDescriptorBase<TType> : IConnectionTypeDescriptor where TType : struct, Enum
    {
        protected ConnectionTypeDescriptorBase(TType connectionType, string subType = null)
        {
            ConnectionType = connectionType;
            SubType = subType;
        }

        public TType ConnectionType { get; }

        public string SubType { get; }

        public object TypeValue => ConnectionType;

        public virtual string Name => ConnectionType.ToString();

        public bool IsExcludedFromFree { get; set; }

        public abstract string TypeID { get; }

        protected static string BuildTypeID(string prefix, TType connectionType, string subType)
        {
            return prefix + connectionType + (subType ?? string.Empty);
        }

        /// <summary>
        /// The descriptor of the type with the sub-type, else the type's first one.
        /// </summary>
        public static T Find<T>(T[] descriptors, TType connectionType, string subType) where T : ConnectionTypeDescriptorBase<TType>
        {
            return descriptors.FirstOrDefault(d => d.ConnectionType.Equals(connectionType) && (string.IsNullOrEmpty(subType) || d.SubType == subType))
                ?? descriptors.FirstOrDefault(d => d.ConnectionType.Equals(connectionType));
        }
    }
}
