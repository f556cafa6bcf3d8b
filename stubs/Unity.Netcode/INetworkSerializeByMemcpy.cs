// Stand-in for Unity.Netcode.INetworkSerializeByMemcpy: marks an unmanaged struct that FastBufferWriter and
// FastBufferReader copy byte for byte.
namespace Unity.Netcode
{
    public interface INetworkSerializeByMemcpy
    {
    }
}
