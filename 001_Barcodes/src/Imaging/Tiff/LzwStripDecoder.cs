/*
 * Decodes one LZW-compressed TIFF strip into rows of a GifFrame, handing each full row to
 * TiffReader.PostProcessRow. Decode reads most-significant-bit-first codes through ReadCode and
 * grows the dictionary in TiffPageState.LzwTable, which InitTable allocates. Decoding stops at the
 * end code, at rowCount rows, or on bad input. When input runs out or the output buffer would
 * overflow, FillRemainingRows still passes the remaining rows to PostProcessRow before returning
 * -3.
 */
using System;
using Gif;
using GifEncoding;

namespace Imaging.Tiff
{
    internal class LzwStripDecoder
    {
        private static int maxCodeBits = 12;

        private static int endCode = 257;

        private static int clearCode = 256;

        internal LzwStripDecoder()
        {
        }

        internal static int Decode(ByteStream input, byte[] readBuffer, int row, int rowLength,
            byte[] output, int rowCount, GifFrame frame, TiffPageState state)
        {
            byte lastByte = 0;
            BitReader reader = new BitReader();
            // firstRow stays fixed, so row - firstRow counts the rows produced in this call.
            int firstRow = row;
            int limit = 0;
            int next = 0;
            int length = 0;
            reader.BitPosition = 0;
            int previous = 0;
            reader.CodeSize = 9;
            reader.BitsAvailable = 0;
            reader.CodeMask = (1 << reader.CodeSize) - 1;
            reader.ByteIndex = 0;

            int code = ReadCode(input, readBuffer, reader);
            // A strip must begin with clear code 256; otherwise -3 is returned and no row is
            // touched.
            if (code != 256)
            {
                return -3;
            }

            bool firstBlock = true;
            while (true)
            {
                DictEntry[] table = state.LzwTable;
                // Clear code: the first 256 entries are reset, codes return to 9 bits, new entries
                // start at 258, and the next code is emitted as a literal.
                if (code == 256)
                {
                    for (next = 0; next < 256; next++)
                    {
                        table[next].Suffix = (byte)next;
                        table[next].Length = 1;
                        table[next].Prefix = -1;
                    }
                    reader.CodeSize = 9;
                    reader.CodeMask = (1 << reader.CodeSize) - 1;
                    next = 258;
                    limit = 1 << reader.CodeSize;
                    code = ReadCode(input, readBuffer, reader);
                    // A negative code from ReadCode, or a full output buffer, passes the remaining
                    // rows on and returns -3.
                    if (code < 0 || length >= output.Length)
                    {
                        return FillRemainingRows(output, row, firstRow, rowCount, frame, state);
                    }
                    output[length++] = (byte)code;
                    previous = code;
                }
                else if (next < 4096 || code < 0)
                {
                    if (code < 0)
                    {
                        return FillRemainingRows(output, row, firstRow, rowCount, frame, state);
                    }
                    // The new entry's length is the previous length plus one. It is set before
                    // branching because both the known-code and next-code cases read it.
                    table[next].Length = table[previous].Length + 1;
                    // Known code: its string is written backwards via Prefix links, so lastByte
                    // ends as its first byte, which becomes the new entry's suffix.
                    if (code < next)
                    {
                        int entry = code;
                        if (length + table[code].Length > output.Length)
                        {
                            return FillRemainingRows(output, row, firstRow, rowCount, frame, state);
                        }
                        length += table[code].Length;
                        int position = length - 1;
                        while (entry >= 0)
                        {
                            output[position] = table[entry].Suffix;
                            lastByte = output[position];
                            position--;
                            entry = table[entry].Prefix;
                        }
                        table[next].Suffix = lastByte;
                        table[next].Prefix = previous;
                    }
                    else if (code == next)
                    {
                        // The code equals the entry being defined, so the output is the previous
                        // string followed by its first byte; a previous string 'ab' gives 'aba'.
                        int entry = previous;
                        if (length + table[next].Length > output.Length)
                        {
                            return FillRemainingRows(output, row, firstRow, rowCount, frame, state);
                        }
                        length += table[next].Length;
                        int position = length - 2;
                        while (entry >= 0)
                        {
                            output[position] = table[entry].Suffix;
                            lastByte = output[position];
                            position--;
                            entry = table[entry].Prefix;
                        }
                        table[next].Suffix = lastByte;
                        table[next].Prefix = previous;
                        output[length - 1] = lastByte;
                    }
                    else
                    {
                        // A code above next is invalid: the remaining rows are passed on and -3 is
                        // returned.
                        while (row - firstRow < rowCount)
                        {
                            TiffReader.PostProcessRow(output, row++, 0, frame, state);
                        }
                        return -3;
                    }
                    previous = code;
                    // Codes widen when next reaches limit - 1, one step before the table is full.
                    // With 9-bit codes, 10-bit reads begin right after entry 510 is assigned.
                    if (++next == limit - 1)
                    {
                        if (reader.CodeSize != 12)
                        {
                            reader.CodeSize++;
                        }
                        reader.CodeMask = (1 << reader.CodeSize) - 1;
                        limit <<= 1;
                    }
                }

                // No row is flushed on the first pass of the loop. From then on, each time at
                // least rowLength bytes are buffered, one row is handed on and the rest shifted
                // forward.
                if (!firstBlock)
                {
                    while (length >= rowLength)
                    {
                        int result = TiffReader.PostProcessRow(output, row, 0, frame, state);
                        if (result < 0)
                        {
                            return result;
                        }
                        if (length >= rowLength)
                        {
                            Array.Copy(output, rowLength, output, 0, length - rowLength);
                        }
                        length -= rowLength;
                        // Returns 1 once rowCount rows have been handed on in this call, even if
                        // codes remain.
                        if (++row - firstRow == rowCount)
                        {
                            return 1;
                        }
                    }
                }
                firstBlock = false;

                code = ReadCode(input, readBuffer, reader);
                // End code 257 passes any rows not yet reached to PostProcessRow and returns 1.
                if (code == 257)
                {
                    while (row - firstRow < rowCount)
                    {
                        TiffReader.PostProcessRow(output, row++, 0, frame, state);
                    }
                    return 1;
                }
            }
        }

        /// <summary>
        /// Calls PostProcessRow with the current output buffer for every row from row up to
        /// firstRow + rowCount, then reports -3.
        /// </summary>
        private static int FillRemainingRows(byte[] output, int row, int firstRow, int rowCount, GifFrame frame, TiffPageState state)
        {
            while (row - firstRow < rowCount)
            {
                TiffReader.PostProcessRow(output, row++, 0, frame, state);
            }
            return -3;
        }

        /// <summary>
        /// Reads the next code MSB first from a 300000-byte buffer; the reader counts the bits left, and
        /// refills keep the last one or two unread bytes at the front.
        /// </summary>
        private static int ReadCode(ByteStream input, byte[] buffer, BitReader reader)
        {
            if (reader.BitsAvailable < (reader.CodeSize & 65535))
            {
                // With no bits left, the buffer is loaded from index 0 and BitsAvailable is set to
                // 300000 * 8 = 2400000.
                if (reader.BitsAvailable == 0)
                {
                    int read = input.Read(buffer, 0, 300000);
                    if (read == 0)
                    {
                        // -12 marks exhausted input; Decode treats any negative code as the end
                        // and flushes the remaining rows.
                        return -12;
                    }
                    reader.BitsAvailable = 2400000;
                    reader.BitPosition = 0;
                    reader.ByteIndex = 0;
                }
                else if (reader.BitsAvailable > 8)
                {
                    // More than 8 bits left means the pending bits span the last two bytes, so
                    // both are carried to the front; the read adds 299998 * 8 = 2399984 bits.
                    buffer[0] = buffer[299998];
                    buffer[1] = buffer[299999];
                    int read = input.Read(buffer, 2, 299998);
                    if (read == 0)
                    {
                        return -12;
                    }
                    reader.BitsAvailable += 2399984;
                    reader.ByteIndex = 0;
                }
                else
                {
                    // With 8 or fewer bits left, only the last byte is carried, and 299999 * 8 =
                    // 2399992 bits are added.
                    buffer[0] = buffer[299999];
                    int read = input.Read(buffer, 1, 299999);
                    if (read == 0)
                    {
                        return -12;
                    }
                    reader.BitsAvailable += 2399992;
                    reader.ByteIndex = 0;
                }
            }

            // Four bytes are joined big-endian, and the code is taken from the top after skipping
            // BitPosition bits; a 9-bit code at bit 3 shifts right by 32 - 9 - 3 = 20.
            int bits = buffer[reader.ByteIndex] & 255;
            bits <<= 8;
            bits |= buffer[reader.ByteIndex + 1] & 255;
            bits <<= 8;
            bits |= buffer[reader.ByteIndex + 2] & 255;
            bits <<= 8;
            bits |= buffer[reader.ByteIndex + 3] & 255;
            int shift = 32 - reader.CodeSize - reader.BitPosition;
            int code = (bits >> shift) & reader.CodeMask;
            // ByteIndex advances past every whole byte consumed, leaving BitPosition below 8; a
            // 9-bit code read from offset 7 moves two bytes on, to offset 0.
            reader.BitPosition = (short)(reader.BitPosition + (reader.CodeSize - 8));
            reader.ByteIndex++;
            while (reader.BitPosition > 7)
            {
                reader.BitPosition -= 8;
                reader.ByteIndex++;
            }
            reader.BitsAvailable -= reader.CodeSize;
            return code;
        }

        /// <summary>
        /// Must run before Decode, which reads state.LzwTable. Creates 4097 entries, indexes 0 to
        /// 4096, and always returns 0.
        /// </summary>
        internal static int InitTable(TiffPageState state)
        {
            state.LzwTable = new DictEntry[4097];
            for (int i = 0; i < 4097; i++)
            {
                state.LzwTable[i] = new DictEntry();
            }
            return 0;
        }
    }
}
