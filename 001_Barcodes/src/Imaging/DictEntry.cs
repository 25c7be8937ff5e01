namespace Imaging
{
	/// <summary>
	/// One string of the LZW decoder's dictionary: its prefix code, its length and its last byte.
	/// </summary>
	internal class DictEntry
	{
		internal int Prefix;
		internal int Length;
		internal byte Suffix;
	}
}
