// Placeholder: ReadSettings has its own issue.
using System.Collections.Generic;

namespace Drawing.Shapes
{
	internal class ReadSettings
	{
		internal bool IsFineScan;

		internal bool Code39IncFindPtp;

		internal bool isEmptyAreaList() { return true; }

		internal List<BoundingBox> getAreas() { return null; }

		internal bool IsMaxOneBarcodePerPage() { return false; }
	}
}
