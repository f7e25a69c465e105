using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The services the host registers, found again by their interface.
    /// </summary>
    public static class ServiceContainer
    {
        private static readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

        public static void Register<T>(T service)
        {
            lock (Services)
            {
                Services[typeof(T)] = service;
            }
        }

        /// <summary>
        /// The registered service, or null when none is registered under the interface.
        /// </summary>
        public static T Resolve<T>()
        {
            lock (Services)
            {
                return Services.TryGetValue(typeof(T), out var service) ? (T)service : default(T);
            }
        }
    }
}
