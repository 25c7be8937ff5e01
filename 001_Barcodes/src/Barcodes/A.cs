namespace Barcodes
{
	/// <summary>
	/// The line a LineCandidate is linked to; it gives the candidate its extent.
	/// </summary>
	internal class A
	{
		private ScanLine line;

		public A(ScanLine line)
		{
			this.line = line;
		}

		/// <summary>
		/// Two links agree when their lines run the same way.
		/// </summary>
		internal bool method_0(A other)
		{
			double dx = line.method_13() - line.method_8(), dy = line.method_15() - line.method_10();
			double ox = other.line.method_13() - other.line.method_8(), oy = other.line.method_15() - other.line.method_10();
			return dx * ox + dy * oy > 0d;
		}

		/// <summary>
		/// Gives the line the linked extent, shifted by (dx, dy).
		/// </summary>
		internal void method_3(ScanLine target, int dx, int dy)
		{
			target.method_9(line.method_8() + dx);
			target.method_11(line.method_10() + dy);
			target.method_14(line.method_13() + dx);
			target.method_16(line.method_15() + dy);
		}
	}
}
