/*
 * Holds a copy of a driver process table entry in settable properties, built from the native entry
 * or left empty and filled in afterwards.
 */
using System;

namespace TSAgentModel
{
    /// <summary>
    /// Managed copy of a driver process table entry, without the list link and buffer fields.
    /// </summary>
    public class ProcessInfo
    {
        public UInt64 processId { get; set; }
        public int sessionId { get; set; }
        public Boolean isActive { get; set; }
        public int openTcpPortCount { get; set; }
        public int openUdpPortCount { get; set; }
        public Boolean inUse { get; set; }

        /// <summary>
        /// Leaves every property at its default: ids and counts 0, flags false.
        /// </summary>
        public ProcessInfo()
        {
           
        }

        public ProcessInfo(PROCESS_TABLE processInfoNode)
        {
            this.processId = processInfoNode.processId;
            this.sessionId = processInfoNode.sessionId;
            // isActive and inUse are assigned as they stand, unlike Port, which compares its byte
            // flags with zero.
            this.isActive = processInfoNode.isActive;
            this.openTcpPortCount = processInfoNode.openTcpPortCount;
            this.openUdpPortCount = processInfoNode.openUdpPortCount;
            this.inUse = processInfoNode.inUse;
        }
    }
}
