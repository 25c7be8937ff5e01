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
		internal int int_0 { get => Prefix; set => Prefix = value; }
		internal int int_1 { get => Length; set => Length = value; }
		internal byte byte_0 { get => Suffix; set => Suffix = value; }
	}
}
