using System;

namespace TSAgentService
{
    /// <summary>
    /// A request to a device (driver or server) failed; the caller logs it and goes on.
    /// </summary>
    public class DeviceException : Exception
    {
        public DeviceException(string message) : base(message)
        {
        }
    }
}
