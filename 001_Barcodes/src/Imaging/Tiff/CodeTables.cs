namespace Imaging.Tiff
{
	internal class CodeTables
	{
		/// <summary>
		/// Fax run-length codes by run length, each a code and its bit length. Jagged tables with
		/// no logic of their own. They are filled elsewhere.
		/// </summary>
		internal short[][] BlackCodes;
		internal short[][] WhiteCodes;
		internal CodeTables()
		{
		}
	}
}
