// Placeholder: RowTraceDecoder has its own issue.
namespace Barcodes
{
	internal class RowTraceDecoder : BarcodeDecoder
	{
		public RowTraceDecoder(Tracer tracer)
		{
		}

		internal override bool CanAdvance() { return false; }

		internal override int ScanRow(int x, int y, int runCount, int[] runs, int angle, int group) { return 32767; }

		internal override void DecodeRow(int runCount, int[] runs, LineCandidate first, LineCandidate second) { }

		internal override string Transform(string text) { return null; }

		internal override int ComputeIndex(int runCount) { return -1; }

		internal override double GetPrimaryScore() { return 0d; }

		internal override double GetSecondaryScore() { return 0d; }
	}
}
