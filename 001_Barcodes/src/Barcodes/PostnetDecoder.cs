namespace Barcodes
{
	/// <summary>
	/// Decodes POSTNET: the PLANET decoder with tall and short bars swapped, so each digit is read
	/// from its two tall bars. 5, 9 or 11 digits and the check digit give 32, 52 or 62 bars.
	/// </summary>
	internal class PostnetDecoder : PlanetDecoder
	{
		internal PostnetDecoder(Tracer tracer) : base(tracer)
		{
			this.tallBars = true;
			this.Symbology = 13;
		}

		internal override int ComputeIndex(int count)
		{
			if (count == 63 || count == 103 || count == 123)
			{
				return (count - 3) / 10;
			}
			return -1;
		}
	}
}
