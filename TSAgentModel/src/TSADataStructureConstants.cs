/*
 * Declares two enums of shared values. TSADataStructureStatus puts statuses, actions and
 * notifications in one contiguous sequence from 0x00 to 0x1A. TSAgentActionEnum lists agent
 * actions.
 */
namespace TSAgentModel
{
    /// <summary>
    /// Every value here is explicit. Appending after STALE_ENTRY continues at 0x1B, but a member
    /// inserted in the middle needs a value of its own to avoid colliding with the next one.
    /// </summary>
    public enum TSADataStructureStatus
    {
        STATUS_NOT_ASSIGNED         = 0x00000000,
        STATUS_ASSIGNED             = 0x00000001,
        STATUS_TSA_ALLOCATED        = 0x00000002,
        STATUS_UPDATED              = 0x00000003, 
        STATUS_NOT_UPDATED          = 0x00000004, 
        STATUS_UPDATE_FAILED        = 0x00000005,
        ACTION_ALLOCATE             = 0x00000006,
        ACTION_RELEASE              = 0x00000007,
        FMC_STATUS_VALID            = 0x00000008,
        FMC_STATUS_NOT_REACHABLE    = 0x00000009,
        FMC_STATUS_TO_BE_CONNECT    = 0x0000000A,
        FMC_STATUS_INVALID_TOKEN    = 0x0000000B,
        CONNECTED                   = 0x0000000C,
        CONNECTION_FAILED           = 0x0000000D,
        DISCONNECTED_AUTH_ERROR     = 0x0000000E,
        EXCEPTION_RECEIVED          = 0x0000000F,
        NOTIFY_START_CREATE         = 0x00000010,
        NOTIFY_START_DELETE         = 0x00000011,
        CREATE_SUCCESS              = 0x00000012,
        NOTIFIED_SUCCESS_CREATE     = 0x00000013,
        CREATE                      = 0x00000014,
        DELETE                      = 0x00000015,
        SYNC_SUCCESS                = 0x00000016,
        SYNC_FAILED                 = 0x00000017,
        SERVICE_READY               = 0x00000018,
        NEW_ENTRY                   = 0x00000019,
        STALE_ENTRY                 = 0x0000001A
    }

    /// <summary>
    /// Values are implicit, so refresh is 0 and none is 3; reordering the members renumbers them.
    /// </summary>
    public enum TSAgentActionEnum
    {
        refresh,
        export,
        restream,
        none
    }
}
