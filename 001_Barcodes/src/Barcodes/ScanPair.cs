// Placeholder: ScanPair has its own issue.
using System.Collections;

namespace Barcodes
{
	internal class ScanPair
	{
		public ScanPair(LineCandidate row, LineCandidate column)
		{
		}

		internal bool method_0() { return false; }

		internal void b() { }

		internal bool method_5(ScanPair other, ArrayList all) { return false; }

		internal int method_4(ScanPair second, ScanPair third) { return 0; }
	}
}
