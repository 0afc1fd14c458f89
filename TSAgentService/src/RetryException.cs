using System;

namespace TSAgentService
{
    /// <summary>
    /// A server could not be reached; the request is worth sending again once it is back.
    /// </summary>
    public class RetryException : Exception
    {
        public RetryException(string message) : base(message)
        {
        }
    }
}
