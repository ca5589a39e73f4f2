/*
 * Writes primitive values one after another into a growing buffer, in exactly the layout that
 * ByteArrayReader reads back: each Append matches the Get method of the same type, and each Write
 * matches the Read method of the same name. Multi-byte numbers go through BitConverter and so use
 * the machine's byte order. The buffer is a MemoryStream, which callers may also take to write on
 * with a BinaryWriter.
 */
using System;
using System.IO;
using System.Text;

namespace VoxelTerrainCore.Utils {
    public class ByteArrayWriter {
        private readonly MemoryStream store = new MemoryStream();

        private const byte streamTrue = 0x01;
        private const byte streamFalse = 0x00;

        public int Length {
            get { return (int)store.Length; }
        }

        /// <summary>
        /// Every write goes to the end of the buffer, wherever a caller left its position.
        /// </summary>
        private void AddBytes(byte[] data, int count) {
            store.Seek(0, SeekOrigin.End);
            store.Write(data, 0, count);
        }

        private void AddBytes(byte[] data) {
            AddBytes(data, data.Length);
        }

        private void AddByte(byte value) {
            store.Seek(0, SeekOrigin.End);
            store.WriteByte(value);
        }

        public void Append(bool value) {
            AddByte(value ? streamTrue : streamFalse);
        }

        public void Append(byte value) {
            AddByte(value);
        }

        /// <summary>
        /// With addLength, an Int32 count goes first, as GetByteArray expects.
        /// </summary>
        public void Append(byte[] data, bool addLength = true) {
            if (addLength)
                Append(data.Length);
            AddBytes(data);
        }

        /// <summary>
        /// The first count bytes of data, with no length prefix.
        /// </summary>
        public void Append(byte[] data, int count) {
            AddBytes(data, count);
        }

        /// <summary>
        /// One byte, as GetChar reads it, so only characters below 256 survive.
        /// </summary>
        public void Append(char value) {
            AddByte((byte)value);
        }

        /// <summary>
        /// UTF-16; with addLength, the Int32 prefix counts bytes, not characters.
        /// </summary>
        public void Append(char[] value, bool addLength = true) {
            byte[] data = Encoding.Unicode.GetBytes(value);
            if (addLength)
                Append(data.Length);
            AddBytes(data);
        }

        public void Append(DateTime value) {
            Append(value.Ticks);
        }

        /// <summary>
        /// Four Int32 values: low, mid, high, then flags.
        /// </summary>
        public void Append(decimal value) {
            foreach (int part in decimal.GetBits(value))
                Append(part);
        }

        public void Append(double value) {
            AddBytes(BitConverter.GetBytes(value));
        }

        public void Append(float value) {
            AddBytes(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// The 16 bytes with their own Int32 length prefix, as GetGuid reads them.
        /// </summary>
        public void Append(Guid value) {
            Append(value.ToByteArray(), true);
        }

        public void Append(int value) {
            AddBytes(BitConverter.GetBytes(value));
        }

        public void Append(long value) {
            AddBytes(BitConverter.GetBytes(value));
        }

        public void Append(short value) {
            AddBytes(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// UTF-16; with addLength, an Int32 byte count goes first, as GetString expects.
        /// </summary>
        public void Append(string value, bool addLength = true) {
            byte[] data = Encoding.Unicode.GetBytes(value);
            if (addLength)
                Append(data.Length);
            AddBytes(data);
        }

        public void Append(uint value) {
            AddBytes(BitConverter.GetBytes(value));
        }

        public void Append(ulong value) {
            AddBytes(BitConverter.GetBytes(value));
        }

        public void Append(ushort value) {
            AddBytes(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// The BinaryWriter string layout that ReadString reads: a 7-bit varint byte count, then
        /// UTF-8 bytes.
        /// </summary>
        public void Write(string value) {
            byte[] data = Encoding.UTF8.GetBytes(value);
            Write7BitEncodedInt(data.Length);
            AddBytes(data);
        }

        private void Write7BitEncodedInt(int value) {
            uint v = (uint)value;
            while (v >= 0x80) {
                AddByte((byte)(v | 0x80));
                v >>= 7;
            }
            AddByte((byte)v);
        }

        public void Write(bool value) {
            Append(value);
        }

        public void Write(byte value) {
            Append(value);
        }

        public void Write(int value) {
            Append(value);
        }

        public void Write(uint value) {
            Append(value);
        }

        public void Write(float value) {
            Append(value);
        }

        /// <summary>
        /// The buffer itself, rewound to its start, ready to be read or copied out.
        /// </summary>
        public MemoryStream GetMemoryStream() {
            store.Position = 0;
            return store;
        }

        /// <summary>
        /// The buffer itself, left positioned at its end, so that a BinaryWriter on it appends
        /// after what was written so far.
        /// </summary>
        public MemoryStream GetMemoryStreamWithoutReset() {
            store.Seek(0, SeekOrigin.End);
            return store;
        }

        public byte[] ToArray() {
            return store.ToArray();
        }

        public override string ToString() {
            return System.Convert.ToBase64String(store.ToArray());
        }
    }
}
