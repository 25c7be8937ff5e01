namespace Imaging.Tiff
{
	/// <summary>
	/// What TiffReader keeps from one image directory, named by tag in the comments.
	/// </summary>
	internal class TiffPageState
	{
		internal int[] int_0;     // strip offsets, read on first use
		internal int int_1;       // offset of the TIFF data in the stream
		internal int int_2;       // ImageLength (257)
		internal int int_3;       // ImageWidth (256)
		internal int int_4;       // RowsPerStrip (278)
		internal int int_5;       // StripOffsets value (273)
		internal int int_6;       // StripByteCounts (279)
		internal int int_7;       // its field type
		internal int int_8;       // SamplesPerPixel (277)
		internal int int_9;       // BitsPerSample (258)
		internal int int_10;      // Compression (259)
		internal short short_0;   // byte order
		internal int a;           // Photometric (262)
		internal int A;           // ColorMap (320)
		internal int b;           // XResolution (282)
		internal int B;           // YResolution (283)
		internal int c;           // FillOrder (266)
		internal int C;           // PlanarConfiguration (284)
		internal int d;           // Predictor (317)
		internal int D;           // GrayResponseCurve (291)
		internal int e;           // GrayResponseUnit (290)
		internal int E;           // JPEGInterchangeFormat (513)
		internal int f;           // JPEGQTables (519)
		internal int F;           // JPEGDCTables (520)
		internal int g;           // JPEGACTables (521)
		internal int G;           // YCbCrSubSampling (530)
		internal int h;           // row stride
		internal int H;           // page index when strips are pages
		internal int i;           // rotation from Orientation (274)
		internal int I;
		internal int j;
		internal int K;           // JPEGTables (347)
		internal NativeCodes b_0; // StripOffsets entry
		internal byte[] byte_0;   // 4-bit inversion table
		internal DictEntry[] class17_0;
		internal byte[] Planes;   // PlanarConfiguration 2: each plane's rows, plane after plane
		internal int PlaneRows;   // rows kept in Planes so far
	}
}
