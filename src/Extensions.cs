/*
 * Formats bytes as lowercase hex with no separators, so {0xCA, 0xFE} gives cafe.
 */
using System;

namespace NorsaRex.ClientAPI.ProtoMQ
{
    public static class Extensions
    {
        public static string bin2hex(byte[] data)
        {
            return BitConverter.ToString(data).Replace("-", "").ToLowerInvariant();
        }
    }
}
