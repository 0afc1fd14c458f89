/*
 * Holds an IPv4 address as one 32-bit value and an IPv6 address as four.
 */
namespace TSAgentModel
{
    public struct IPV4_PROXY
    {
        public uint address;
    }

    public struct IPV6_PROXY
    {
        public uint addr1, addr2, addr3, addr4;
    }
}
