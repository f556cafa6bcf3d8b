// Stand-in for Unity.Netcode.NetworkDelivery: the delivery a message asks for. Every message here goes over
// TCP, so all of them arrive, in order.
namespace Unity.Netcode
{
    public enum NetworkDelivery
    {
        Unreliable,
        ReliableFragmentedSequenced = 4,
    }
}
