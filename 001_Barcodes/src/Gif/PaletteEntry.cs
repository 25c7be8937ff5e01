/*
 * One colour-table entry of red, green, blue and reserved bytes; Clone copies all four into a new
 * entry.
 */
namespace Gif
{
	internal class PaletteEntry
	{
		internal byte Reserved;

		internal byte Red;

		internal byte Green;

		internal byte Blue;

		internal PaletteEntry()
		{
		}

		internal PaletteEntry Clone()
		{
			return new PaletteEntry
			{
				Reserved = this.Reserved,
				Red = this.Red,
				Green = this.Green,
				Blue = this.Blue
			};
		}
	}
}
