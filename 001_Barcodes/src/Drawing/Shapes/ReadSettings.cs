using System.Collections.Generic;

namespace Drawing.Shapes
{
	/// <summary>
	/// Search parameters for MultiTypeBarcodeReader: the areas to search (in percent of the image), at most
	/// one barcode per page, fine scan and the incremental Code 39 pattern search.
	/// </summary>
	internal class ReadSettings
	{
		private List<BoundingBox> areas = new List<BoundingBox>();

		internal bool MaxOneBarcodePerPage;

		internal bool IsFineScan;

		internal bool Code39IncFindPtp;

		/// <summary>
		/// The list itself, so areas are added to it.
		/// </summary>
		internal List<BoundingBox> getAreas()
		{
			return this.areas;
		}

		internal bool isEmptyAreaList()
		{
			return this.areas.Count == 0;
		}

		internal bool IsMaxOneBarcodePerPage()
		{
			return this.MaxOneBarcodePerPage;
		}
	}
}
