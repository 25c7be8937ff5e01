// Placeholder: MultiPageLoader has its own issue.
using System.Collections.Generic;
using System.Drawing;
using Barcodes;

namespace Drawing.Shapes
{
	internal class MultiPageLoader
	{
		internal List<Bitmap> mList;

		internal static MultiPageLoader Load(string fileName, int format) { return null; }

		internal int GetFrameCount(PageSink info) { return 0; }
	}
}
