/*
 * Abstracts writing a value under an open registry key and reading one by full path with a
 * default.
 */
using Microsoft.Win32;

namespace TSAgentModel.handler
{
    public interface IRegistryRequestHandler
    {
        void SetRegistry(RegistryKey RegistryKey, string KeyName, object ValueName);
        object GetRegistry(string KeyName, string ValueName, object DefaultValue);
    }
}
