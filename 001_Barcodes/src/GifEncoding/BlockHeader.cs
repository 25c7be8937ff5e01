namespace GifEncoding
{
	/// <summary>
	/// Five short fields with no behaviour; all start at zero.
	/// </summary>
	internal class GifImageDescriptor
	{
		internal short alpha;

		internal short beta;

		internal short gamma;

		internal short delta;

		internal short epsilon;

		internal short Left { get => alpha; set => alpha = value; }
		internal short Top { get => beta; set => beta = value; }
		internal short Width { get => gamma; set => gamma = value; }
		internal short Height { get => delta; set => delta = value; }
		internal short Flags { get => epsilon; set => epsilon = value; }
		internal short short_0 { get => alpha; set => alpha = value; }
		internal short short_1 { get => beta; set => beta = value; }
		internal short short_2 { get => gamma; set => gamma = value; }
		internal short short_3 { get => delta; set => delta = value; }
		internal short short_4 { get => epsilon; set => epsilon = value; }

		internal GifImageDescriptor()
		{
		}
	}
}
