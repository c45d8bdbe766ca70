using System;
using System.ComponentModel.Design;

namespace ZALRELIN.Device
{
    public static class IServiceContainerHelper
    {
        /// <summary>
        /// Registers a service of type T that is created by the factory the first time it is
        /// asked for, and then kept by the container.
        /// </summary>
        public static void AddService<T>(this IServiceContainer container, Func<T> factory)
        {
            container.AddService(typeof(T), (c, serviceType) => factory());
        }
    }
}
