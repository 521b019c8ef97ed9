/*
 * Wraps one unsigned 32-bit integer in a struct named size_t.
 */
namespace BellaVan.FFmpeg.AutoGen
{
    public struct size_t
    {
        public uint value;
    }
}
