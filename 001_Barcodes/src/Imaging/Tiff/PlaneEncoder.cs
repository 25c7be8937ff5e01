/*
 * Packs each row of a GIF frame into a one-bit plane buffer, then runs JbigCoder over that plane
 * in the order init, encode, free, writing to the output stream.
 */
using System;

using Gif;

namespace Imaging.Tiff
{
    internal class PlaneEncoder
    {
        internal PlaneEncoder()
        {
        }

        internal static int EncodePlane(ByteStream output, GifImage image, GifFrame frame)
        {
            JbigEncoderState state;
            int rowStride, rowBytes, result;
            byte[] planeBuffer, rowBuffer, bytes;
            int row;

            state = new JbigEncoderState();

            rowStride = RowMath.GetStride((int)image.Header.Width, 1);

            // Whole bytes per packed row, rounded up: width 10 gives (10+7)/8 = 2. Only these
            // bytes of each strided row are copied into the plane.
            rowBytes = (int)(image.Header.Width + 7) / 8;

            planeBuffer = new byte[rowBytes * image.Header.Height];

            rowBuffer = new byte[rowStride];

            for (row = 0; row < image.Header.Height; row++)
            {
                result = frame.ReadRow(rowBuffer, row, rowStride);

                // The row is copied before its result is checked. A negative result is returned at
                // once, and the encoder never runs.
                Array.Copy(rowBuffer, 0, planeBuffer, row * rowBytes, rowBytes);

                if (result < 0)
                {
                    return result;
                }
            }

            JbigCoder.InitEncoder(state, (int)image.Header.Width, (int)image.Header.Height, 1, planeBuffer, output);

            JbigCoder.Encode(state);

            JbigCoder.FreeEncoder(state);

            return 0;
        }

        internal static void WriteBytes(byte[] data, int count, ByteStream output)
        {
            output.Write(data, 0, count);
        }
    }
}
