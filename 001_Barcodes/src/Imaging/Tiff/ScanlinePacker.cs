/*
 * Reads byteCount raw bytes from the stream and strips nine-byte marker sequences from them. It
 * then works out the row stride and padded width from the bit depth and writes rowCount rows from
 * the zeroed data buffer into the frame. One-bit rows are inverted before writing, and the
 * returned result starts at 0.
 */
using System;

using Gif;

namespace Imaging.Tiff
{
    internal class ScanlinePacker
    {
        internal ScanlinePacker()
        {
        }
        internal static int PackScanlines(GifFrame frame, ByteStream input, int pixelWidth, int rowCount, int mode, int byteCount, int bitsPerPixel)
        {

            int stride = 0;
            int result = 0, position;
            // Packed bytes per row times rows times bits per pixel, plus 16: width 10, 5 rows and
            // 1 bit give 2*5*1+16 = 26.
            int bufferSize = (((pixelWidth + 7) >> 3) * rowCount * bitsPerPixel) + 16;

            byte[] dataBuffer;
            byte[] inputBuffer;

            int index;

            int width = 0;

            dataBuffer = new byte[bufferSize + 10000];

            for (position = 0; position < bufferSize; position++)
            {
                dataBuffer[position] = 0;
            }

            inputBuffer = new byte[byteCount + 4000];

            input.Read(inputBuffer, 0, byteCount);

            index = 0;

            // Remove embedded marker sequences from the input data.
            for (int currentIndex = 0; currentIndex < byteCount; currentIndex++)
            {
                // A marker starts with 0x5a and has 0xd3 0xee 0xfb three to five bytes later.
                // While one sits at this index, the loop pulls the bytes after its nine bytes down
                // over it and shortens byteCount by 9.
                while ((inputBuffer[currentIndex] == 0x5a) &&
                    (inputBuffer[currentIndex + 3] == 0xd3) &&
                    (inputBuffer[currentIndex + 4] == 0xee) &&
                    (inputBuffer[currentIndex + 5] == 0xfb))
                {
                    Array.Copy(inputBuffer, currentIndex + 9, inputBuffer, index, byteCount - currentIndex);
                    byteCount -= 9;       //input was shortened by the marker
                }

                index++;
            }

            if (bitsPerPixel == 8)
            {
                mode = 20;
            }

            if (result < 0)
            {
                return result;
            }


            if (bitsPerPixel == 1)
            {
                stride = (pixelWidth + 7) / 8;

                width = stride;
            }
            else
            {
                // Four-bit rows take half a byte per pixel, rounded up, with stride padded to a
                // multiple of 4: width 10 gives width 5 and stride 8.
                if (bitsPerPixel == 4)
                {
                    stride = (pixelWidth + 1) / 2;
                    while ((stride & 3) != 0) { stride++; }

                    width = (pixelWidth + 1) / 2;
                }
                else
                {
                    if (bitsPerPixel == 8)
                    {
                        stride = pixelWidth;
                        while ((stride & 3) != 0) { stride++; }

                        width = pixelWidth;
                    }
                }
            }

            // Width is padded to a multiple of 4 at every depth, so a 1-bit row of width 10 has
            // stride 2 but copies 4 bytes. Any other bit depth leaves both at 0.
            while ((width & 3) != 0) { width++; }

            byte[] rowBuffer;

            rowBuffer = new byte[width + 5];

            int offset = 0;

            for (int row = 0; row < rowCount; ++row)
            {
                Array.Copy(dataBuffer, offset, rowBuffer, 0, width);

                if (bitsPerPixel == 1)
                {
                    for (int column = 0; column < width; ++column)
                        rowBuffer[column] ^= byte.MaxValue;
                }

                frame.WriteRow(rowBuffer, row, width);

                offset += stride;
            }

            return result;
        }
    }
}
