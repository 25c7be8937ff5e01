using System.Collections.Generic;

namespace BarcodeLib.BarcodeReader
{
	/// <summary>
	/// A OptimizeSetting object can be used to specify search parameters.
	/// </summary>
	public class OptimizeSetting
	{
		private List<ScanArea> areas;
		private bool maxOneBarcodePerPage;

		/// <summary>
		/// The constructor to create a OptimizeSetting object.
		/// </summary>
		public OptimizeSetting()
		{
			// Defaults: an empty area list and no one-barcode-per-page limit.
			this.areas = new List<ScanArea>();
			this.maxOneBarcodePerPage = false;
		}

		/// <summary>
		/// Gets the ScanAreas.
		/// </summary>
		public List<ScanArea> getAreas()
		{
			return this.areas;
		}

		/// <summary>
		/// Sets the ScanAreas.
		/// </summary>
		/// <param name="areas"></param>
		public void setAreas(List<ScanArea> areas)
		{
			this.areas = areas;
		}

		/// <summary>
		/// Checkes the areaList for any content.
		/// </summary>
		/// <returns>Returns true if no content otherwise it returns false.</returns>
		public bool isEmptyAreaList()
		{
			// A null list counts as empty, the same as one with no items.
			if (this.areas == null || this.areas.Count == 0)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Gets the max one barcode per page setting.
		/// </summary>
		/// <returns>Return true if setted false if not.</returns>
		public bool isMaxOneBarcodePerPage()
		{
			return this.maxOneBarcodePerPage;
		}

		/// <summary>
		/// Set the max one barcode parameter.
		/// </summary>
		/// <param name="isMaxOneBarcodePerPage">true if a page will has max. one barcode, otherwise false</param>
		public void setMaxOneBarcodePerPage(bool isMaxOneBarcodePerPage)
		{
			this.maxOneBarcodePerPage = isMaxOneBarcodePerPage;
		}
	}
}
