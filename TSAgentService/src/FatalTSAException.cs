using System;

namespace TSAgentService
{
    /// <summary>
    /// The driver could not be reached or updated; the service cannot go on without it.
    /// </summary>
    public class FatalTSAException : Exception
    {
        public FatalTSAException(string message) : base(message)
        {
        }
    }
}
