using System;
using System.Collections.Generic;
using System.Linq;

namespace SollaZa.Registration
{
    /// <summary>
    /// ProductKey is sort of like a UUID, but not strictly.
    /// The UUID is just a pair of (32-bit words), where the second word 
    /// is the FNV hash of the first word and a de-coded app UUID.
    /// This is specifically so that it can be encoded easily in text without invalid chars.
    /// </summary>
    public class ProductKey
    {
        /// <summary>
        /// x is the seed and y is its hash. A key is valid when y equals HashFunction(appGuid, x).
        /// </summary>
        private UInt32 x, y;

        public UInt32 X { get { return x; } }
        public UInt32 Y { get { return y; } }

        public ProductKey(UInt32 x, UInt32 y)
        {
            this.x = x;
            this.y = y;
        }

        public override bool Equals(object obj)
        {
            ProductKey other = obj as ProductKey;
            if (other == null)
            {
                return false;
            }

            return x == other.x && y == other.y;
        }

        /// <summary>
        /// Consistent with Equals: equal x and y always give the same hash code.
        /// </summary>
        public override int GetHashCode()
        {
 	        return x.GetHashCode() ^ y.GetHashCode();
        }

        public ProductKey(byte[] bytes)
        {
            if (bytes.Length != 8)
            {
                throw new ArgumentException("Byte array must have exactly 8 elements");
            }

            // x is read little-endian from bytes 0-3 and y big-endian from bytes 4-7. ToByteArray
            // writes the mirror image, so the two round-trip exactly.
            x = (UInt32)(bytes[0] | bytes[1] << 8 | bytes[2] << 16 | bytes[3] << 24);
            y = (UInt32)(bytes[7] | bytes[6] << 8 | bytes[5] << 16 | bytes[4] << 24);
        }

        public byte[] ToByteArray()
        {
            List<byte> list = new List<byte>();
            list.Add((byte)(x));
            list.Add((byte)(x >> 8));
            list.Add((byte)(x >> 16));
            list.Add((byte)(x >> 24));

            list.Add((byte)(y >> 24));
            list.Add((byte)(y >> 16));
            list.Add((byte)(y >> 8));
            list.Add((byte)(y));

            return list.ToArray();
        }

        /// <summary>
        /// A null key is simply invalid rather than an error.
        /// </summary>
        public static bool IsValid(ProductKey key, Guid guid)
        {
            if (key == null)
            {
                return false;
            }

            UInt32 hash = HashFunction(guid, key.x);
            return key.y == hash;
        }

        public static ProductKey FromGuidAndSeed(Guid guid, UInt32 x)
        {
            UInt32 hash = HashFunction(guid, x);
            return new ProductKey(x, hash);
        }

        /// <summary>
        /// Hashes 20 bytes: the seed little-endian, followed by the 16 reordered GUID bytes.
        /// </summary>
        private static UInt32 HashFunction(Guid guid, UInt32 x)
        {
            List<byte> list = new List<byte>();
            list.Add((byte)(x));
            list.Add((byte)(x >> 8));
            list.Add((byte)(x >> 16));
            list.Add((byte)(x >> 24));

            list.AddRange(GetGuidBytes(guid));

            UInt32 hash = FNVHash.FNV_1_32bit(list.ToArray());

            return hash;
        }

        // Windows GUIDs are sort of silly... this is how to get them in correct byte ordering
        private static byte[] GetGuidBytes(Guid guid)
        {
            // Guid.ToByteArray stores the first three groups little-endian. The swaps reverse
            // those groups so the bytes follow the GUID's textual order. Changing this alters
            // every hash.
            byte[] bytes = guid.ToByteArray();
            
            ByteArraySwap(bytes, 0, 3);
            ByteArraySwap(bytes, 1, 2);
            ByteArraySwap(bytes, 4, 5);
            ByteArraySwap(bytes, 6, 7);

            return bytes;
        }

        private static void ByteArraySwap(byte[] array, int index1, int index2)
        {
            byte temp = array[index1];
            array[index1] = array[index2];
            array[index2] = temp;
        }
    }
}
