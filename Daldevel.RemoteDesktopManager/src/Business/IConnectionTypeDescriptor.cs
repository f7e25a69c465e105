namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One entry type as the program offers it: its enum value, its sub-type and its ID.
    /// </summary>
    public interface IConnectionTypeDescriptor
    {
        /// <summary>
        /// The boxed enum value of the type.
        /// </summary>
        object TypeValue { get; }

        string SubType { get; }

        string TypeID { get; }

        string Name { get; }

        bool IsExcludedFromFree { get; }
    }
}
