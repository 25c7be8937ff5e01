namespace GifEncoding
{
	/// <summary>
	/// Five short fields with no behaviour; all start at zero.
	/// </summary>
	internal class BlockHeader
	{
		internal short alpha;

		internal short beta;

		internal short gamma;

		internal short delta;

		internal short epsilon;

		internal BlockHeader()
		{
		}
	}
}
