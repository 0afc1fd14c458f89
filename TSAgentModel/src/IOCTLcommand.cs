/*
 * Names the IOCTL command codes. They are numbered from zero in declaration order, as the trailing
 * hex comments show, so addSession is 0 and handleIPChange is 0xC.
 */
namespace TSAgentModel
{
    public enum IOCTLcommand
    {
        addSession,                 //    0
        removeSession,              //    1
        portStatistics,             //    2
        callback,                   //    3
        enableMapping,              //    4
        disableMapping,             //    5
        portReservationToken,       //    6
        removeUserSessions,         //    7
        removeSystemSession,        //    8
        removeAllSessions,          //    9
        querySessions,              //    A
        queryDriverDump,            //    B
        handleIPChange,             //    C
        /// <summary>
        /// The upper-case names are aliases that reuse existing values, so ADDRANGE equals
        /// addSession (0) and SYNCIP equals handleIPChange (12).
        /// </summary>
        ADDRANGE = addSession,
        REMOVERANGE = removeSession,
        CLEANALL = removeAllSessions,
        QUERYSESSIONS = querySessions,
        EXPORT = queryDriverDump,
        SYNCIP = handleIPChange
    };
}
