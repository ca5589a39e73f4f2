/*
 * Reads primitive values one after another out of a byte array, and gives scene components a
 * singleton that creates itself on first use. ByteArrayReader keeps one cursor that every Get and
 * Read method advances, so values must be read in the order they were written. Multi-byte numbers
 * go through BitConverter and so use the machine's byte order. SingletonUtil first looks for an
 * existing component of the type in the scene, and only if none is found creates a GameObject to
 * hold a new one.
 */
using UnityEngine;
using System.Text;
using System;
using System.IO;

namespace VoxelTerrainCore.Utils {
    public class ByteArrayReader {
        /// <summary>
        /// Held by reference, not copied, so changes the caller makes to the array show up in later
        /// reads.
        /// </summary>
        private byte[] store;

        public int Length {
            get { return store.Length; }
        }

        /// <summary>
        /// Index of the next unread byte. Reading past the end throws from the array indexer or
        /// from BitConverter.
        /// </summary>
        private int position;

        /// <summary>
        /// GetBool compares only against streamTrue, so any byte other than 0x01 reads as false.
        /// </summary>
        private const byte streamTrue = 0x01;
        private const byte streamFalse = 0x00;

        public ByteArrayReader(byte[] data) {
            store = data;
            position = 0;
        }

        public bool GetBool() {
            return store[position++] == streamTrue;
        }

        public byte GetByte() {
            return store[position++];
        }

        public byte[] GetByteArray() {
            // Layout is a 4-byte Int32 count followed by that many raw bytes. A count of zero
            // gives an empty array and consumes only the prefix.
            int len = GetInt();
            byte[] temp = new byte[len];
            if (len > 0) {
                Array.Copy(store, position, temp, 0, len);
                position += len;
            }
            return temp;
        }

        public MemoryStream GetMemoryStream() {
            // Wraps the unread remainder without copying it; reading the stream does not move this
            // reader's cursor.
            return new MemoryStream(store, position, store.Length - position);
        }

        public char GetChar() {
            return (char)store[position++];
        }

        public char[] GetCharArray() {
            // The Int32 prefix counts bytes, not characters: 6 bytes of UTF-16 decode to 3 chars.
            int length = GetInt();
            char[] temp = System.Text.Encoding.Unicode.GetChars(store, position, length);
            position += length;
            return temp;
        }

        public DateTime GetDateTime() {
            return new DateTime(GetLong());
        }

        public decimal GetDecimal() {
            // Consumes 16 bytes as four Int32 values, in the order the decimal(int[]) constructor
            // expects: low, mid, high, then flags.
            return new decimal(new[] { GetInt(), GetInt(), GetInt(), GetInt() });
        }

        public double GetDouble() {
            double value = BitConverter.ToDouble(store, position);
            position += 8;
            return value;
        }

        public float GetFloat() {
            float value = BitConverter.ToSingle(store, position);
            position += 4;
            return value;
        }

        public Guid GetGuid() {
            // Goes through GetByteArray, so the Guid carries its own Int32 length prefix, and that
            // prefix must be 16 for the Guid constructor to accept the bytes.
            return new Guid(GetByteArray());
        }

        public int GetInt() {
            int value = BitConverter.ToInt32(store, position);
            position += 4;
            return value;
        }

        public long GetLong() {
            long value = BitConverter.ToInt64(store, position);
            position += 8;
            return value;
        }

        public short GetShort() {
            short value = BitConverter.ToInt16(store, position);
            position += 2;
            return value;
        }

        public string GetString() {
            int len = GetInt();
            string value = System.Text.Encoding.Unicode.GetString(store, position, len);
            position += len;
            return value;
        }

        public uint GetUint() {
            uint value = BitConverter.ToUInt32(store, position);
            position += 4;
            return value;
        }

        public ulong GetUlong() {
            ulong value = BitConverter.ToUInt64(store, position);
            position += 8;
            return value;
        }

        public ushort GetUshort() {
            ushort value = BitConverter.ToUInt16(store, position);
            position += 2;
            return value;
        }

        public string ReadString() {
            // Uses the BinaryWriter string layout, a 7-bit varint byte count followed by UTF-8
            // bytes, unlike GetString's Int32 prefix with UTF-16.
            int length = Read7BitEncodedInt();
            string str = Encoding.UTF8.GetString(store, position, length);
            position = position + length;
            return str;
        }

        private int Read7BitEncodedInt() {
            int count = 0;
            byte b;
            int shift = 0;
            // Each byte adds its low 7 bits, least significant group first, and a set high bit
            // means another byte follows. For example, the bytes 0x96 0x01 give 0x16 | (1 << 7) =
            // 150.
            do {
                b = store[position++];
                count |= (b & 0x7F) << (7 * shift++);
            } while ((b & 0x80) != 0);
            return count;
        }

        public bool ReadBoolean() {
            return GetBool();
        }

        public byte ReadByte() {
            return GetByte();
        }

        public int ReadInt32() {
            return GetInt();
        }

        public uint ReadUInt32() {
            return GetUint();
        }

        public float ReadSingle() {
            return GetFloat();
        }

        public byte[] ToArray() {
            // Copies the whole buffer regardless of the cursor; ToString likewise encodes all of
            // it.
            byte[] tempold = new byte[this.Length];
            Array.Copy(store, tempold, this.Length);
            return tempold;
        }

        public override string ToString() {
            return System.Convert.ToBase64String(store);
        }

        public void Reset() {
            position = 0;
        }

        public bool IsEnd() {
            if (position >= store.Length)
                return true;
            else
                return false;
        }
    }

    public class CoroutineSingleton : SingletonUtil<CoroutineSingleton> {
    }     

    public class SingletonUtil<T> : MonoBehaviour where T : MonoBehaviour {

        /// <summary>
        /// Cached after the first lookup. FindObjectOfType searches the loaded scene before a new
        /// GameObject named after the type is created.
        /// </summary>
        protected static T instance;
        protected static bool instantiated;
        public static T Instance {
            get {
                GameObject created = null;
                if (instance == null) {
                    instance = (T)FindObjectOfType(typeof(T));
                    if (instance == null) {
                        GameObject gameObj = new GameObject();
                        gameObj.name = typeof(T).ToString();
                        created = gameObj;
                        instance = gameObj.AddComponent<T>();
                    }
                }
                // In the editor outside play mode, null is returned, so the next access repeats the
                // lookup. A GameObject created here is destroyed with its component; a found component is kept.
                if (Application.isEditor && Application.isPlaying == false) {
                    if (created != null) {
                        DestroyImmediate(created);
                    }
                    instance = null;
                }
                return instance;
            }
        }
    }
}
