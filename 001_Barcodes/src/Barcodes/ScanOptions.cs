namespace Barcodes
{
	/// <summary>
	/// What Tracer.Trace looks for: one flag per symbology the readers ask for, and the scan
	/// settings.
	/// </summary>
	internal class ScanOptions
	{
		internal bool EnableCode128, EnableCode39, EnableCode39Extended, EnableUpcA, EnableUpcE;
		internal bool EnableEan13, EnableEan8, EnableInterleaved25, EnableCodabar, EnablePdf417;
		internal bool EnableCode93, EnablePatch, EnablePostnet, EnablePlanet, EnableRm4scc;
		internal bool EnableAusPost, EnableOneCode, EnableDataMatrix, EnableQrCode;
		internal bool EnableSupplement2, EnableSupplement5, VerifyChecksum, UseCode39IncrementalSearch;
		internal int Orientation = 90;
		internal int Threshold = 128;
		internal int ScanStep = 5;
		internal int MinResults = 1;
		internal int MaxResults = int.MaxValue;
	}
}
