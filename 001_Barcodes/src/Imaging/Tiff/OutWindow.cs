/*
 * Holds a 4096-byte buffer with position and window counters, plus a static helper that appends
 * bytes to a chain of SharedBuffer chunks.
 */
using System;

namespace Imaging.Tiff
{
    internal class OutWindow
    {
        internal byte[] Buffer;

        internal int Position;

        internal int WindowSize;

        internal int Head;

        internal int Tail;

        internal long TotalBytes;

        internal long BytesWritten;

        internal SharedBuffer CurrentChunk;

        internal OutWindow()
        {
            Buffer = new byte[4096];
            Position = 0;
        }

        /// <summary>
        /// Writes into stream.Self while its position is below 3999; otherwise links a new chunk as
        /// Previous, writes there and makes it Self.
        /// </summary>
        internal static void WriteByte(int value, SharedBuffer stream)
        {
            SharedBuffer chunk = stream.Self;
            if (chunk.Position < 3999)
            {
                chunk.Buffer[chunk.Position++] = (byte)value;
                return;
            }
            chunk.Previous = new SharedBuffer();
            chunk.Previous.Next = chunk;
            SharedBuffer added = chunk.Previous;
            added.Buffer[added.Position++] = (byte)value;
            stream.Self = added;
        }
    }
}
