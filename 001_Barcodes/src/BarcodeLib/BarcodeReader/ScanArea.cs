namespace BarcodeLib.BarcodeReader
{
	/// <summary>
	/// An region enum that can be used as a parameter on the OptimizeSetting Constructor.
	/// Region is made up of parts of the scanned image.
	/// </summary>
	public enum ScanAreaPart
	{
		/// <summary>
		/// Each member's value follows its position, so reordering changes the numbers callers pass
		/// or store.
		/// </summary>
		MiddleRow,
		FirstHalfOfMiddleRow,
		SecondHalfOfMiddleRow,
		MiddleColumn,
		FirstHalfOfMiddleColumn,
		SecondHalfOfMiddleColumn,
		TopRow,
		FirstHalfOfTopRow,
		SecondHalfOfTopRow,
		BottomRow,
		FirstHalfOfBottomRow,
		SecondHalfOfBottomRow,
		FirstColumn,
		FirstHalfOfFirstColumn,
		SecondHalfOfFirstColumn,
		LastColumn,
		FirstHalfOfLastColumn,
		SecondHalfOfLastColumn
	}
}
