/*
 * Lists IOCTL status codes: SUCCESS is zero, NOT_INITIALIZED is positive, and the error codes have
 * the high bit set, so they are negative as int.
 */
namespace TSAgentModel
{
    public enum IOCTLreturnCode
    {
        SUCCESS                     = 0x0,
        NOT_INITIALIZED             = 0x1,
        /// <summary>
        /// unchecked is required because 0x80000001 exceeds int.MaxValue; the cast reinterprets it
        /// as -2147483647.
        /// </summary>
        INVALID_SECURITY_KEY        = unchecked((int)0x80000001),
        INVALID_DUP_SESSION_ID      = unchecked((int)0x80000002),
        INVALID_SESSION_ID          = unchecked((int)0x80000003),
        INVALID_COMMAND             = unchecked((int)0x80000004),
        COMMAND_NOT_IMPLEMENTED     = unchecked((int)0x80000005),
        ERROR_LUT                   = unchecked((int)0x80000006),
        INVALID_HANDLES             = unchecked((int)0x80000007),
        MAX_SESSIONS_EXCEEDED       = unchecked((int)0x80000008),
        BUFFER_SIZE_TOO_SMALL       = unchecked((int)0x80000009),
        GENERIC_FAILURE             = -1
    };
}
