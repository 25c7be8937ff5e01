namespace Barcodes
{
	/// <summary>
	/// The line a LineCandidate is linked to; it gives the candidate its extent.
	/// </summary>
	internal class NeighbourLine
	{
		private ScanLine line;

		public NeighbourLine(ScanLine line)
		{
			this.line = line;
		}

		/// <summary>
		/// Two links agree when their lines run the same way.
		/// </summary>
		internal bool RunsSameWay(NeighbourLine other)
		{
			double dx = line.GetEndX() - line.GetStartX(), dy = line.GetEndY() - line.GetStartY();
			double ox = other.line.GetEndX() - other.line.GetStartX(), oy = other.line.GetEndY() - other.line.GetStartY();
			return dx * ox + dy * oy > 0d;
		}

		/// <summary>
		/// Gives the line the linked extent, shifted by (dx, dy).
		/// </summary>
		internal void ApplyExtent(ScanLine target, int dx, int dy)
		{
			target.SetStartX(line.GetStartX() + dx);
			target.SetStartY(line.GetStartY() + dy);
			target.SetEndX(line.GetEndX() + dx);
			target.SetEndY(line.GetEndY() + dy);
		}
	}
}
