using System;
using System.Collections.Generic;
using TSAgentModel.util;

namespace TSAgentService.util
{
    /// <summary>
    /// Hands out the service's shared objects: the ones added by the service (TSAgentData,
    /// TSAgentLogger) and one instance of each concrete handler, made on first request.
    /// </summary>
    class TSAgentServiceLocator : ITSAgentServiceLocator
    {
        private Dictionary<Type, object> Services = new Dictionary<Type, object>();

        public void AddService<T>(T Service)
        {
            Services[typeof(T)] = Service;
        }

        public T GetService<T>()
        {
            lock (Services)
            {
                object Service;
                if (!Services.TryGetValue(typeof(T), out Service))
                {
                    Service = Activator.CreateInstance(typeof(T));
                    Services[typeof(T)] = Service;
                }
                return (T)Service;
            }
        }
    }
}
