namespace GifEncoding
{
	/// <summary>
	/// The GIF image descriptor: position, size and flags of one image.
	/// </summary>
	internal class GifImageDescriptor
	{
		internal short Left;

		internal short Top;

		internal short Width;

		internal short Height;

		internal short Flags;

		internal GifImageDescriptor()
		{
		}
	}
}
