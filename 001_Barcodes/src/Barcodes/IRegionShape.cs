namespace Barcodes
{
	/// <summary>
	/// Marks a shape that PatternDetector can project: a PointSet outline or a BarElement box.
	/// </summary>
	internal interface IRegionShape
	{
	}
}
