// Stand-in for Unity.Netcode.FastBufferWriter: a growable byte buffer that values are written into in
// memory order (primitives and INetworkSerializeByMemcpy structs copied byte for byte, strings as a length
// and their characters), as a message payload.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine;

namespace Unity.Netcode
{
    public struct FastBufferWriter : IDisposable
    {
        /// <summary>Picks the overload for primitive values.</summary>
        public struct ForPrimitives { }

        /// <summary>Picks the overload for INetworkSerializeByMemcpy structs.</summary>
        public struct ForStructs { }

        // Shared by every copy of the struct, as Unity's writer shares its native handle.
        private sealed class Handle
        {
            public byte[] Buffer;
            public int Position;
            public int MaxCapacity;
        }

        private Handle handle;

        /// <param name="maxSize">How far the buffer may grow; below size (the default -1) it never grows.</param>
        public FastBufferWriter(int size, Allocator allocator, int maxSize = -1)
        {
            handle = new Handle { Buffer = new byte[size], MaxCapacity = Math.Max(size, maxSize) };
        }

        public void Dispose()
        {
            if (handle != null) handle.Buffer = null;
            handle = null;
        }

        public void WriteValueSafe<T>(in T value, ForPrimitives unused = default)
            where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> => WriteMemory(value);

        public void WriteValueSafe<T>(in T value, ForStructs unused = default)
            where T : unmanaged, INetworkSerializeByMemcpy => WriteMemory(value);

        public void WriteValueSafe(in Vector3 value) => WriteMemory(value);

        public void WriteValueSafe(in Quaternion value) => WriteMemory(value);

        /// <summary>The length as a uint, then each character in two bytes, or in one (its low byte) if oneByteChars.</summary>
        public void WriteValueSafe(string s, bool oneByteChars = false)
        {
            WriteMemory((uint)s.Length);
            int size = oneByteChars ? 1 : 2;
            Reserve(s.Length * size);
            for (int i = 0; i < s.Length; i++)
            {
                handle.Buffer[handle.Position++] = (byte)s[i];
                if (!oneByteChars) handle.Buffer[handle.Position++] = (byte)(s[i] >> 8);
            }
        }

        private void WriteMemory<T>(in T value) where T : unmanaged
        {
            int size = Unsafe.SizeOf<T>();
            Reserve(size);
            MemoryMarshal.Write(handle.Buffer.AsSpan(handle.Position, size), in value);
            handle.Position += size;
        }

        private void Reserve(int bytes)
        {
            int needed = handle.Position + bytes;
            if (needed <= handle.Buffer.Length) return;
            if (needed > handle.MaxCapacity) throw new OverflowException("Writing past the end of the buffer");
            byte[] grown = new byte[Math.Min(Math.Max(handle.Buffer.Length * 2, needed), handle.MaxCapacity)];
            Buffer.BlockCopy(handle.Buffer, 0, grown, 0, handle.Position);
            handle.Buffer = grown;
        }

        /// <summary>The bytes written so far.</summary>
        internal byte[] ToArray()
        {
            byte[] bytes = new byte[handle.Position];
            Buffer.BlockCopy(handle.Buffer, 0, bytes, 0, handle.Position);
            return bytes;
        }
    }
}
