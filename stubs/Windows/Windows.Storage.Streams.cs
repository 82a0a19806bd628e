// Stand-in for WinRT's Windows.Storage.Streams (IBuffer, DataReader, DataWriter) and the
// System.Runtime.InteropServices.WindowsRuntime buffer extensions. There is deliberately no class named
// Buffer here (it would make System.Buffer ambiguous for callers that import both namespaces).
using System;
using System.Collections.Generic;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    /// <summary>A buffer over a copy of some bytes.</summary>
    internal sealed class ByteBuffer : IBuffer
    {
        public ByteBuffer(byte[] data)
        {
            Data = (byte[])data.Clone();
        }

        public byte[] Data { get; }
        public uint Length => (uint)Data.Length;

        public static byte[] BytesOf(IBuffer buffer)
        {
            return buffer == null ? null : (byte[])((ByteBuffer)buffer).Data.Clone();
        }
    }

    public sealed class DataReader
    {
        private readonly byte[] _data;
        private int _position;

        private DataReader(byte[] data)
        {
            _data = data;
        }

        public static DataReader FromBuffer(IBuffer buffer)
        {
            return new DataReader(ByteBuffer.BytesOf(buffer));
        }

        public void ReadBytes(byte[] value)
        {
            Array.Copy(_data, _position, value, 0, value.Length);
            _position += value.Length;
        }
    }

    public sealed class DataWriter
    {
        private readonly List<byte> _data = new List<byte>();

        public void WriteBytes(byte[] value)
        {
            _data.AddRange(value);
        }

        public IBuffer DetachBuffer()
        {
            var buffer = new ByteBuffer(_data.ToArray());
            _data.Clear();
            return buffer;
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        /// <summary>
        /// This copies the array, unlike the real AsBuffer, which wraps it so that later writes to
        /// the array show in the buffer.
        /// </summary>
        public static global::Windows.Storage.Streams.IBuffer AsBuffer(this byte[] source)
        {
            return new global::Windows.Storage.Streams.ByteBuffer(source);
        }

        /// <summary>
        /// A null buffer gives null here, where the real ToArray throws ArgumentNullException.
        /// </summary>
        public static byte[] ToArray(this global::Windows.Storage.Streams.IBuffer source)
        {
            return global::Windows.Storage.Streams.ByteBuffer.BytesOf(source);
        }
    }
}
