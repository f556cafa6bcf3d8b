// Stand-in for Unity.Collections.Allocator: the kind of memory a native buffer is taken from. Buffers here are
// managed arrays, so the value is only carried.
namespace Unity.Collections
{
    public enum Allocator
    {
        Temp = 2,
    }
}
