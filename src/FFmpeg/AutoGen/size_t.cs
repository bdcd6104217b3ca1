/*
 * Wraps a single unsigned 32-bit value in a struct named size_t.
 */
using System.Diagnostics.CodeAnalysis;

namespace FFmpeg.AutoGen {
    public struct size_t
    {
        public uint value;

    }

}
