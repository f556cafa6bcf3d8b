// Stand-in for Unity.Services.Relay: RelayService, its errors, and AllocationUtils. The relay server can't be
// had, so an allocation is a free loopback port that the host listens on, and its join code is a file in the
// temporary folder holding that port and the host's process id, so a process on this machine joins by code.
// The code goes when its host stops or its process is gone, and an unknown code fails as Relay does, with a
// RelayServiceException.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Unity.Networking.Transport.Relay;
using Unity.Services.Relay.Models;

namespace Unity.Services.Relay
{
    public interface IRelayService
    {
        Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null);
        Task<string> GetJoinCodeAsync(Guid allocationId);
        Task<JoinAllocation> JoinAllocationAsync(string joinCode);
    }

    public enum RelayExceptionReason
    {
        AllocationNotFound,
        JoinCodeNotFound,
    }

    public class RelayServiceException : Exception
    {
        public RelayServiceException(RelayExceptionReason reason, string message) : base(message)
        {
            Reason = reason;
        }

        public RelayExceptionReason Reason { get; }
    }

    public static class RelayService
    {
        public static IRelayService Instance { get; } = new LoopbackRelay();

        private sealed class LoopbackRelay : IRelayService
        {
            private const string CodeChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            private const int CodeLength = 6;
            private readonly Dictionary<Guid, Allocation> allocations = new Dictionary<Guid, Allocation>();

            public Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null)
            {
                // The system picks a port that is free now; the host binds it when it starts.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                ushort port = (ushort)((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                var allocation = new Allocation(Guid.NewGuid(), port);
                allocations[allocation.AllocationId] = allocation;
                return Task.FromResult(allocation);
            }

            public Task<string> GetJoinCodeAsync(Guid allocationId)
            {
                if (!allocations.TryGetValue(allocationId, out Allocation allocation))
                    return Task.FromException<string>(new RelayServiceException(RelayExceptionReason.AllocationNotFound, "allocation not found"));
                string code;
                do
                {
                    var chars = new char[CodeLength];
                    for (int i = 0; i < chars.Length; i++) chars[i] = CodeChars[Random.Shared.Next(CodeChars.Length)];
                    code = new string(chars);
                }
                while (File.Exists(CodeFile(code)));
                allocation.CodeFile = CodeFile(code);
                File.WriteAllText(allocation.CodeFile, allocation.Port + " " + Environment.ProcessId);
                // A process that ends without stopping its host takes its code with it all the same.
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => Release(allocation);
                return Task.FromResult(code);
            }

            public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
            {
                string code = (joinCode ?? "").ToUpperInvariant();
                string path = CodeFile(code);
                string[] entry = code.Length > 0 && IsAlphanumeric(code) && File.Exists(path)
                    ? File.ReadAllText(path).Split(' ') : null;
                if (entry == null || !HostAlive(int.Parse(entry[1])))
                    return Task.FromException<JoinAllocation>(new RelayServiceException(RelayExceptionReason.JoinCodeNotFound, "join code not found"));
                return Task.FromResult(new JoinAllocation(ushort.Parse(entry[0])));
            }

            private static bool IsAlphanumeric(string code)
            {
                foreach (char c in code)
                    if (!(c >= 'A' && c <= 'Z') && !(c >= '0' && c <= '9')) return false;
                return true;
            }

            private static bool HostAlive(int processId)
            {
                try
                {
                    using (Process process = Process.GetProcessById(processId)) return !process.HasExited;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }

            private static string CodeFile(string code) => Path.Combine(Path.GetTempPath(), "relay-joincode-" + code);
        }

        /// <summary>Frees an allocation: its join code is known no more.</summary>
        internal static void Release(Allocation allocation)
        {
            if (allocation.CodeFile != null) File.Delete(allocation.CodeFile);
            allocation.CodeFile = null;
        }
    }

    public static class AllocationUtils
    {
        /// <summary>The allocation's relay endpoint for the transport; every connection type is TCP on loopback here.</summary>
        public static RelayServerData ToRelayServerData(Allocation allocation, string connectionType) =>
            new RelayServerData("127.0.0.1", allocation.Port, () => RelayService.Release(allocation));

        public static RelayServerData ToRelayServerData(JoinAllocation allocation, string connectionType) =>
            new RelayServerData("127.0.0.1", allocation.Port, null);
    }
}
