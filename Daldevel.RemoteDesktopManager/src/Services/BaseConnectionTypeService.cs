/*
 * Abstract base for entry-type services, typed by each service's own type enumeration and
 * descriptor class, with every member left to the derived service.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// What every entry-type service answers: its descriptors, a descriptor by type, and the host
    /// and credentials an entry of that family gives.
    /// </summary>
    public abstract class BaseConnectionTypeService<TType, TDescriptor> : IBaseConnectionTypeService
    {
        public abstract IConnectionTypeDescriptor[] Descriptors { get; }

        public abstract string ServiceName { get; }

        /// <summary>
        /// Typed to TDescriptor, unlike Descriptors, which hands out the common
        /// IConnectionTypeDescriptor.
        /// </summary>
        public abstract TDescriptor Find(ConnectionEngine engine, TType connectionType, string connectionSubType);

        /// <summary>
        /// The default argument values here and below are fixed by the static type at the call
        /// site, so a call made through IBaseConnectionTypeService takes that interface's defaults
        /// instead.
        /// </summary>
        public abstract string GetHost(ConnectionEngine engine, Connection connection, bool resolve = false);

        public abstract string GetHostDomain(ConnectionEngine engine, Connection connection, bool resolving = true);

        public abstract string GetHostPassword(ConnectionEngine engine, Connection connection, CredentialResolveMode resolveMode = CredentialResolveMode.WithControlOption);

        public abstract int GetHostPort(ConnectionEngine engine, Connection connection);

        public abstract string GetHostUserName(ConnectionEngine engine, Connection connection, bool resolving = true);

        public abstract string GetHostWithPort(ConnectionEngine engine, Connection connection);
    }
}
