namespace Imaging.Tiff
{
	/// <summary>
	/// What TiffReader keeps from one image directory, named by tag in the comments.
	/// </summary>
	internal class TiffPageState
	{
		internal int[] StripOffsets; // read on first use
		internal int BaseOffset; // offset of the TIFF data in the stream
		internal int Height; // ImageLength (257)
		internal int Width; // ImageWidth (256)
		internal int RowsPerStrip; // 278
		internal int StripOffsetsValue; // StripOffsets value (273)
		internal int StripByteCounts; // 279
		internal int StripByteCountsType; // its field type
		internal int SamplesPerPixel; // 277
		internal int BitsPerSample; // 258
		internal int Compression; // 259
		internal short ByteOrder;
		internal int Photometric; // 262
		internal int ColorMapOffset; // ColorMap (320)
		internal int XResolution; // 282
		internal int YResolution; // 283
		internal int FillOrder; // 266
		internal int PlanarConfiguration; // 284
		internal int Predictor; // 317
		internal int GrayResponseCurveOffset; // GrayResponseCurve (291)
		internal int GrayResponseUnit; // 290
		internal int JpegInterchangeFormat; // JPEGInterchangeFormat (513)
		internal int JpegQTables; // JPEGQTables (519)
		internal int JpegDCTables; // JPEGDCTables (520)
		internal int JpegACTables; // JPEGACTables (521)
		internal int YCbCrSubSampling; // 530
		internal int RowStride;
		internal int PageStrip; // page index when strips are pages
		internal int Rotation; // rotation from Orientation (274)
		internal int JpegTables; // JPEGTables (347)
		internal IfdEntry StripOffsetsEntry;
		internal byte[] NibbleInversion; // 4-bit inversion table
		internal DictEntry[] LzwTable;
		internal byte[] Planes; // PlanarConfiguration 2: each plane's rows, plane after plane
		internal int PlaneRows; // rows kept in Planes so far
	}
}
