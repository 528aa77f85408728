using System;

namespace SollaZa.Registration
{
    public static class FNVHash
    {
        /// <summary>
        /// Standard 32-bit FNV offset basis and prime. Changing either would invalidate every key
        /// already issued.
        /// </summary>
        private const UInt32 FNVOffset32 = 0x811C9DC5;
        private const UInt32 FNVPrime32 = 0x01000193;

        public static UInt32 FNV_1_32bit(byte[] bytes)
        {
            UInt32 hash = FNVOffset32;

            foreach (byte b in bytes)
            {
                // Multiply-then-XOR is the FNV-1 order, not FNV-1a. unchecked makes the product
                // wrap modulo 2^32 even in a checked build.
                hash = (unchecked(hash * FNVPrime32));
                hash = hash ^ b;
            }

            return hash;
        }

    }
}
