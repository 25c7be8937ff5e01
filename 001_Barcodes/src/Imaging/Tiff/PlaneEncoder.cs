using System;

using Gif;
using A;

namespace Imaging.Tiff
{
    internal class PlaneEncoder
    {
        internal PlaneEncoder()
        {
        }

        internal static int EncodePlane(ByteStream output, GifImage image, GifFrame frame)
        {
            WorkState state;
            int rowStride, rowBytes, result;
            byte[] planeBuffer, rowBuffer, bytes;
            int row;

            state = new WorkState();

            rowStride = RowMath.GetStride((int)image.Header.Width, 1);

            rowBytes = (int)(image.Header.Width + 7) / 8;

            planeBuffer = new byte[rowBytes * image.Header.Height];

            rowBuffer = new byte[rowStride];

            for (row = 0; row < image.Header.Height; row++)
            {
                result = frame.ReadRow(rowBuffer, row, rowStride);

                Array.Copy(rowBuffer, 0, planeBuffer, row * rowBytes, rowBytes);

                if (result < 0)
                {
                    return result;
                }
            }

            global::LzwDecoder.smethod_13(state, (int)image.Header.Width, (int)image.Header.Height, 1, planeBuffer, output);

            global::LzwDecoder.smethod_21(state);

            global::LzwDecoder.smethod_22(state);

            return 0;
        }

        internal static void WriteBytes(byte[] data, int count, ByteStream output)
        {
            output.method_21(data, 0, count);
        }
    }
}
