/*
 * Converts byte counts to 1024-based kilobytes and megabytes; the integer results round down.
 */
namespace NorsaVio.Helpers
{
    public static class ConvertBytes
    {
        public static ulong BytesToKbytes(ulong value) => value >> 10;
        public static float BytesToFloatKbytes(ulong value) => (float) value / 1024;
        public static ulong BytesToMbytes(ulong value) => value >> 20;
        /// <summary>
        /// Whole kilobytes are taken first: 1536500 bytes gives 1500 / 1024 ≈ 1.465.
        /// </summary>
        public static float BytesToFloatMbytes(ulong value) => (float)BytesToKbytes(value) / 1024f;
    }
}
