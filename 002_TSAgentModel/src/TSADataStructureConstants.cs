namespace TSAgentModel
{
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
        FMC_STATUS_INVALID_TOKEN    = 0x0000000B
    }

    public enum TSAgentActionEnum
    {
        refresh,
        export,
        restream,
        none
    }
}
