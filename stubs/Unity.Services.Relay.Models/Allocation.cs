// Stand-in for Unity.Services.Relay.Models.Allocation and JoinAllocation: a host's relay allocation and a
// joining player's view of it. Here the relay endpoint is a free loopback port.
using System;

namespace Unity.Services.Relay.Models
{
    public class Allocation
    {
        internal Allocation(Guid allocationId, ushort port)
        {
            AllocationId = allocationId;
            Port = port;
        }

        public Guid AllocationId { get; }

        internal ushort Port { get; }

        /// <summary>The file that holds this allocation's join code, once it has one.</summary>
        internal string CodeFile { get; set; }
    }

    public class JoinAllocation
    {
        internal JoinAllocation(ushort port)
        {
            Port = port;
        }

        internal ushort Port { get; }
    }
}
