/*
 * Writes through RegistryKey.SetValue on a key the caller opened. Reads go through
 * Registry.GetValue, which needs a path starting with a root name and returns null when the key
 * itself is missing.
 */
using Microsoft.Win32;

namespace TSAgentModel.handler.impl
{
    public class RegistryRequestHandler : IRegistryRequestHandler
    {
        public void SetRegistry(RegistryKey RegistryKey, string KeyName, object ValueName)
        {
            RegistryKey.SetValue(KeyName, ValueName);
        }

        public object GetRegistry(string KeyName, string ValueName, object DefaultValue)
        {
            return Registry.GetValue(KeyName, ValueName, DefaultValue);
        }
    }
}
