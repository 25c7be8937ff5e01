/*
 * Holds a single static integer table, ShiftTable, with 113 entries and no other logic.
 */
namespace Imaging.Tiff
{
	internal class CodeTable
	{
		internal CodeTable()
		{
		}

		internal static int[] ShiftTable = new int[]
		{
			129, 14, 16, 18, 20, 23, 25, 28, 30, 33,
			35, 9, 10, 12, 143, 36, 38, 39, 40, 42,
			43, 45, 46, 48, 49, 51, 52, 54, 56, 57,
			59, 60, 62, 63, 32, 33, 165, 64, 65, 67,
			68, 69, 70, 72, 73, 74, 75, 77, 78, 79,
			48, 50, 50, 51, 52, 53, 54, 55, 56, 57,
			58, 59, 61, 61, 193, 80, 81, 82, 83, 84,
			86, 87, 87, 72, 72, 74, 74, 75, 77, 77,
			208, 88, 89, 90, 91, 92, 93, 86, 216, 95,
			96, 97, 99, 99, 93, 223, 101, 102, 103, 104,
			99, 105, 106, 107, 103, 233, 108, 109, 110, 111,
			238, 112, 240
		};
	}
}
