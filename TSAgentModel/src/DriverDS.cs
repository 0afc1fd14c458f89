/*
 * Value-type mirrors of raw table entries. Port is built from BINDING_TABLE and ExplicitPort from
 * UINT16_TABLE, while SESSION_TABLE and PROCESS_TABLE are plain records here.
 */
using System;

namespace TSAgentModel
{
    public struct BINDING_TABLE
    {
        /// <summary>
        /// Flags are bytes, not bools; Port treats any nonzero value as true.
        /// </summary>
        public byte inUse { get; set; }
        public byte isReserved { get; set; }
        public byte isReservedTested { get; set; }
        public byte isIPv6 { get; set; }
        public int ephemeralPort { get; set; }
        public int mappedPort { get; set; }
        /// <summary>
        /// The Port constructor copies neither weight, transportEndpointHandle nor ipAddress; the
        /// address is added afterwards through addIPv4 or addIPv6.
        /// </summary>
        public int weight { get; set; }
        public ulong transportEndpointHandle { get; set; }
        public ulong processId { get; set; }
        public IntPtr ipAddress { get; set; }
    }

    public struct SESSION_TABLE
    {
        public int sessionId { get; set; }
        public Boolean isSessionActivated { get; set; }
        public int portRangeStart { get; set; }
        public int portRangeEnd { get; set; }
        public int openTcpPortCount { get; set; }
        public int openUdpPortCount { get; set; }
        public ulong tcpReservationToken { get; set; }
        public ulong udpReservationToken { get; set; }
        public int tcpLastPortUsed { get; set; }
        public int udpLastPortUsed { get; set; }
        /// <summary>
        /// Pointer-sized IntPtr fields are kept as raw addresses; nothing in these types
        /// dereferences them.
        /// </summary>
        public IntPtr tcpBindingTableArray { get; set; }
        public IntPtr udpBindingTableArray { get; set; }
    }

    public struct PROCESS_TABLE
    {
        public ulong processId { get; set; }
        public int sessionId { get; set; }
        public Boolean isActive { get; set; }
        public int openTcpPortCount { get; set; }
        public int openUdpPortCount { get; set; }
        public Boolean inUse { get; set; }
        public IntPtr list_entry { get; set; }
        public ulong buffer { get; set; }
    }

    public struct UINT16_TABLE
    {
        /// <summary>
        /// ExplicitPort copies portNumber, transportEndpointHandle and processId; ipAddress,
        /// list_entry and buffer are not carried over.
        /// </summary>
        public ushort portNumber { get; set; }
        public ulong transportEndpointHandle { get; set; }
        public ulong processId { get; set; }
        public IntPtr ipAddress { get; set; }
        public IntPtr list_entry { get; set; }
        public UInt16 buffer { get; set; }
    }
}
