/*
 * Wraps one image made of a header, an optional palette and a pixel buffer whose rows are stored
 * bottom-up. A frame is either built from explicit header values and pixel bytes, or sized from
 * another image through CopyFrom. Rows are then written and read by index with WriteRow and
 * ReadRow. NeedsColorTable inspects the palette to tell a gray palette from any other.
 */
namespace Gif
{
    internal class GifFrame
    {
        private GifImage image;

        internal GifFrame()
        {
            image = new GifImage();
        }

        /// <summary>
        /// Fills a header with size field 40, one plane and zero palette counts. It copies data
        /// into a new array, so later changes to the caller's array do not reach the frame.
        /// </summary>
        internal GifFrame(uint width, uint height, ushort bitCount, uint compression, uint xPelsPerMeter, uint yPelsPerMeter, byte[] data)
        {
            image = new GifImage();
            image.Header = new GifHeader();
            image.Header.Size = 40u;
            image.Header.Width = width;
            image.Header.Height = height;
            image.Header.Planes = 1;
            image.Header.BitsPerPixel = bitCount;
            image.Header.Compression = compression;
            image.Header.ImageSize = (uint)data.Length;
            image.Header.XResolution = xPelsPerMeter;
            image.Header.YResolution = yPelsPerMeter;
            image.Header.ColorsUsed = 0u;
            image.Header.ColorsImportant = 0u;
            image.Data = new byte[data.Length];
            global::System.Array.Copy(data, 0, image.Data, 0, data.Length);
        }

        /// <summary>
        /// Returns 1 at 24 or more bits per pixel, or at 8 bits when entry 0 has blue above 40 or
        /// entry 255 has blue below 128. Otherwise it returns 0 only if every checked entry has
        /// equal red, green and blue.
        /// </summary>
        internal int NeedsColorTable()
        {
            if (image.Header.BitsPerPixel >= 24)
            {
                return 1;
            }
            if (image.Header.BitsPerPixel == 8)
            {
                if (image.ColorTable[0].Blue > 40)
                {
                    return 1;
                }
                if (image.Header.BitsPerPixel != 1 && image.ColorTable[255].Blue < 128)
                {
                    return 1;
                }
            }
            // Walks 2^BitsPerPixel entries, so the palette must hold at least that many.
            for (int i = 0; i != 1 << image.Header.BitsPerPixel; i++)
            {
                if (image.ColorTable[i].Blue != image.ColorTable[i].Green)
                {
                    return 1;
                }
                if (image.ColorTable[i].Blue != image.ColorTable[i].Red)
                {
                    return 1;
                }
                if (image.ColorTable[i].Green != image.ColorTable[i].Red)
                {
                    return 1;
                }
            }
            return 0;
        }

        internal GifHeader GetHeader()
        {
            return image.Header;
        }

        internal byte[] GetData()
        {
            return image.Data;
        }

        /// <summary>
        /// Stores the given array itself, not a copy.
        /// </summary>
        internal void SetData(byte[] data)
        {
            image.Data = data;
        }

        internal int GetColorTableSize()
        {
            if (image.ColorTable == null || image.ColorTable.Length <= 0)
            {
                return 0;
            }
            // Four bytes per palette entry, so 256 entries give 1024.
            return image.ColorTable.Length << 2;
        }

        internal void ClearColorTable()
        {
            image.ColorTable = null;
        }

        internal void SetColorTable(PaletteEntry[] colorTable)
        {
            image.ColorTable = colorTable;
        }

        internal PaletteEntry[] GetColorTable()
        {
            return image.ColorTable;
        }

        /// <summary>
        /// Returns -1 and leaves this frame unchanged when width, height or bits per pixel is zero.
        /// Otherwise copies the header and palette, then allocates a zero-filled pixel buffer; the
        /// source's pixel bytes are not copied.
        /// </summary>
        internal int CopyFrom(GifImage source)
        {
            if (source.Header.Width <= 0u)
            {
                return -1;
            }
            if (source.Header.Height <= 0u)
            {
                return -1;
            }
            if (source.Header.BitsPerPixel <= 0)
            {
                return -1;
            }
            image.Header = source.Header.Clone();
            if (source.ColorTable != null && source.ColorTable.Length > 0)
            {
                image.ColorTable = new PaletteEntry[source.ColorTable.Length];
                global::System.Array.Copy(source.ColorTable, 0, image.ColorTable, 0, image.ColorTable.Length);
            }
            // A zero image size is computed as height times stride and written into the source's
            // header, and that value sizes the new buffer.
            if (source.Header.ImageSize == 0)
            {
                int stride = RowMath.GetStride((int)image.Header.Width, image.Header.BitsPerPixel);
                source.Header.ImageSize = image.Header.Height * (uint)stride;
            }
            image.Data = new byte[source.Header.ImageSize];
            return 0;
        }

        internal int WriteRow(byte[] row, int rowIndex, int length)
        {
            int stride = RowMath.GetStride((int)image.Header.Width, image.Header.BitsPerPixel);
            // Row 0 is the last stride in the buffer. With Height 10, rowIndex 0 starts at 9 *
            // stride and rowIndex 9 starts at 0.
            int offset = (int)(image.Header.Height - rowIndex - 1L) * stride;
            global::System.Array.Copy(row, 0, image.Data, offset, length);
            return 0;
        }

        internal int ReadRow(byte[] row, int rowIndex, int length)
        {
            int stride = RowMath.GetStride((int)image.Header.Width, image.Header.BitsPerPixel);
            int offset = (int)(image.Header.Height - rowIndex - 1L) * stride;
            global::System.Array.Copy(image.Data, offset, row, 0, length);
            return 0;
        }
    }
}
