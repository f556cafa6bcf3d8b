// Stand-in for Unity.Netcode.FastBufferReader: reads a message payload back in the order FastBufferWriter
// wrote it. Copies of a reader share one read position, as Unity's share their native handle.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Unity.Netcode
{
    public struct FastBufferReader : IDisposable
    {
        private sealed class Handle
        {
            public byte[] Buffer;
            public int Position;
            public int End;
        }

        private Handle handle;

        internal FastBufferReader(byte[] buffer, int offset, int length)
        {
            // The reader reads the caller's array in place, while Unity's FastBufferReader
            // constructors copy the bytes into a buffer of their own, taken from the given
            // allocator.
            handle = new Handle { Buffer = buffer, Position = offset, End = offset + length };
        }

        public void Dispose() => handle = null;

        public void ReadValueSafe<T>(out T value, FastBufferWriter.ForPrimitives unused = default)
            where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> => value = ReadMemory<T>();

        public void ReadValueSafe<T>(out T value, FastBufferWriter.ForStructs unused = default)
            where T : unmanaged, INetworkSerializeByMemcpy => value = ReadMemory<T>();

        public void ReadValueSafe(out Vector3 value) => value = ReadMemory<Vector3>();

        public void ReadValueSafe(out Quaternion value) => value = ReadMemory<Quaternion>();

        public void ReadValueSafe(out string s, bool oneByteChars = false)
        {
            uint length = ReadMemory<uint>();
            int size = oneByteChars ? 1 : 2;
            Require((long)length * size);
            char[] chars = new char[length];
            for (int i = 0; i < chars.Length; i++)
            {
                int c = handle.Buffer[handle.Position++];
                if (!oneByteChars) c |= handle.Buffer[handle.Position++] << 8;
                chars[i] = (char)c;
            }
            s = new string(chars);
        }

        private T ReadMemory<T>() where T : unmanaged
        {
            int size = Unsafe.SizeOf<T>();
            Require(size);
            T value = MemoryMarshal.Read<T>(handle.Buffer.AsSpan(handle.Position, size));
            handle.Position += size;
            return value;
        }

        private void Require(long bytes)
        {
            if (handle.Position + bytes > handle.End) throw new OverflowException("Reading past the end of the buffer");
        }
    }
}
