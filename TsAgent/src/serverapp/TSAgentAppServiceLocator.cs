/*
 * Builds one instance of each handler when constructed and hands out that same instance on every
 * GetService call. The RegistryRequestHandler instance is also passed to
 * AssemblyInfoRequestHandler, so both share it.
 */
using System;
using System.Collections.Generic;
using serverapp.Handler.impl;
using TSAgentModel.handler.impl;
using TSAgentModel.util;

namespace serverapp
{
    /// <summary>
    /// Hands the configuration program's managers their handlers, by concrete type.
    /// </summary>
    public class TSAgentAppServiceLocator : ITSAgentServiceLocator
    {
        private Dictionary<Type, object> Services = new Dictionary<Type, object>();

        public TSAgentAppServiceLocator()
        {
            var objRegistryRequestHandler = new RegistryRequestHandler();
            Services.Add(typeof(RegistryRequestHandler), objRegistryRequestHandler);
            Services.Add(typeof(TSAgentModel.handler.impl.WinNICInfoRequestHandler), new TSAgentModel.handler.impl.WinNICInfoRequestHandler());
            Services.Add(typeof(FMCRequestHandler), new FMCRequestHandler());
            Services.Add(typeof(MonitorRequestHandler), new MonitorRequestHandler());
            Services.Add(typeof(AssemblyInfoRequestHandler), new AssemblyInfoRequestHandler(objRegistryRequestHandler));
        }

        public T GetService<T>()
        {
            // Lookup uses the exact concrete type as the key. Asking for an interface or any
            // unregistered type throws KeyNotFoundException.
            return (T) Services[typeof(T)];
        }
    }
}
