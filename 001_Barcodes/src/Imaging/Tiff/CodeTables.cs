
namespace Imaging.Tiff
{
	internal class CodeTables
	{
		/// <summary>
		/// Jagged tables with no logic of their own. They are filled elsewhere.
		/// </summary>
		internal short[][] PrefixTable;
		internal short[][] SuffixTable;
		internal CodeTables()
		{
		}
	}
}
