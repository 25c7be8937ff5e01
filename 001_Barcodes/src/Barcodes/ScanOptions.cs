namespace Barcodes
{
	/// <summary>
	/// What Tracer.Trace looks for. The readers set the flags by their short names, the tracer
	/// reads them by the long ones; each pair is one field.
	/// </summary>
	internal class ScanOptions
	{
		internal bool EnableOutliner, EnableCode39, EnableCode39Extended, EnableSmoother, EnableDiffuser;
		internal bool EnableEan13, EnableDataBar, EnableLinearCode, EnableCodabar, EnableStitcher;
		internal bool EnableCode93, EnableCloser, EnableRowTrace, EnableInterleaved2of5, EnableCodabar2;
		internal bool EnablePatternDecoder, EnableFiller, EnablePatternDetector, EnableGridDecoder;
		internal bool EnableSupplement2, EnableSupplement5, VerifyChecksum, UseGradientFill;
		internal int Orientation = 90;
		internal int Threshold = 128;
		internal int ScanStep = 5;
		internal int MinResults = 1;
		internal int MaxResults = int.MaxValue;

		internal bool bool_0 { get => EnableOutliner; set => EnableOutliner = value; }
		internal bool bool_1 { get => EnableCode39; set => EnableCode39 = value; }
		internal bool bool_2 { get => EnableCode39Extended; set => EnableCode39Extended = value; }
		internal bool bool_3 { get => EnableSmoother; set => EnableSmoother = value; }
		internal bool bool_4 { get => EnableDiffuser; set => EnableDiffuser = value; }
		internal bool bool_5 { get => EnableEan13; set => EnableEan13 = value; }
		internal bool bool_6 { get => EnableDataBar; set => EnableDataBar = value; }
		internal bool bool_7 { get => EnableLinearCode; set => EnableLinearCode = value; }
		internal bool bool_8 { get => EnableCodabar; set => EnableCodabar = value; }
		internal bool bool_9 { get => EnableStitcher; set => EnableStitcher = value; }
		internal bool a { get => EnableCode93; set => EnableCode93 = value; }
		internal bool A { get => EnableCloser; set => EnableCloser = value; }
		internal bool b { get => EnableRowTrace; set => EnableRowTrace = value; }
		internal bool B { get => EnableInterleaved2of5; set => EnableInterleaved2of5 = value; }
		internal bool c { get => EnableCodabar2; set => EnableCodabar2 = value; }
		internal bool C { get => EnablePatternDecoder; set => EnablePatternDecoder = value; }
		internal bool d { get => EnableFiller; set => EnableFiller = value; }
		internal bool D { get => EnablePatternDetector; set => EnablePatternDetector = value; }
		internal bool e { get => EnableGridDecoder; set => EnableGridDecoder = value; }
		internal bool E { get => EnableSupplement2; set => EnableSupplement2 = value; }
		internal bool f { get => EnableSupplement5; set => EnableSupplement5 = value; }
		internal bool F { get => VerifyChecksum; set => VerifyChecksum = value; }
		internal bool g { get => UseGradientFill; set => UseGradientFill = value; }
		internal int int_0 { get => Orientation; set => Orientation = value; }
		internal int int_3 { get => MaxResults; set => MaxResults = value; }
	}
}
