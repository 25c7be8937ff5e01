/*
 * Groups a GIF header, a palette array and a byte array as settable properties; the constructor
 * sets all three to null, so readers must check them before use.
 */
namespace Gif
{
	internal class GifImage
	{
		internal GifImage()
		{
			this.header = null;
			this.colorTable = null;
			this.data = null;
		}

		internal GifHeader Header
		{
			get
			{
				return this.header;
			}
			set
			{
				this.header = value;
			}
		}

		internal PaletteEntry[] ColorTable
		{
			get
			{
				return this.colorTable;
			}
			set
			{
				this.colorTable = value;
			}
		}

		internal byte[] Data
		{
			get
			{
				return this.data;
			}
			set
			{
				this.data = value;
			}
		}

		private GifHeader header;

		private PaletteEntry[] colorTable;

		private byte[] data;
	}
}
