using System;
using System.Collections.Generic;

namespace IceFX
{
    /// <summary>
    /// Holds one service for each type, registered by the host at start.
    /// </summary>
    public static class ServiceProvider
    {
        private static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public static void AddService<T>(T service)
        {
            lock (_services)
            {
                _services[typeof(T)] = service;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when no service of that type was added.
        /// </summary>
        public static T GetService<T>()
        {
            lock (_services)
            {
                return (T)_services[typeof(T)];
            }
        }
    }
}
