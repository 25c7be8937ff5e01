// Placeholder: TripleSolver has its own issue.
namespace Barcodes
{
	internal class TripleSolver
	{
		public TripleSolver(Tracer tracer, int threshold, ScanPair first, ScanPair second, ScanPair third)
		{
		}

		internal Candidate method_0() { throw new System.NotImplementedException(); }
	}
}
