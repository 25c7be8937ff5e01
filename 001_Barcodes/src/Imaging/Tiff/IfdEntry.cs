/*
 * Holds the numeric codes used to read a TIFF image file directory entry, plus a plain record for
 * one entry. The short constants from 254 to 532 are tag numbers that are matched against Tag. A
 * second group holds field type codes for FieldType. It is followed by compression and photometric
 * codes, which appear as the values of the Compression and PhotometricInterpretation tags rather
 * than as tags. An entry has no logic of its own: a caller creates it empty and then sets Tag,
 * FieldType, Count and ValueOffset.
 */
namespace Imaging.Tiff
{
    class IfdEntry
    {
      /// <summary>
      /// Declared as int, while TypeDouble below holds the same value as a short, so each
      /// comparison can use the width of the value it is checked against.
      /// </summary>
      internal const int Code12 = 12;
      /// <summary>
      /// Tag numbers begin here; each is at most 532, well inside the short range, so they compare
      /// directly with the short Tag field.
      /// </summary>
      internal const short NewSubfileType = 254;
      internal const short SubfileType = 255;
      internal const short ImageWidth = 256;
      internal const short ImageLength = 257;
      internal const short BitsPerSample = 258;
      internal const short Compression = 259;
      internal const short PhotometricInterpretation = 262;
      internal const short Threshholding = 263;
      internal const short CellWidth = 264;
      internal const short CellLength = 265;
      internal const short FillOrder = 266;
      internal const short DocumentName = 269;
      internal const short ImageDescription = 270;
      internal const short Make = 271;
      internal const short Model = 272;
      internal const short StripOffsets = 273;
      internal const short Orientation = 274;
      internal const short SamplesPerPixel = 277;
      internal const short RowsPerStrip = 278;
      internal const short StripByteCounts = 279;
      internal const short MinSampleValue = 280;
      internal const short MaxSampleValue = 281;
      internal const short XResolution = 282;
      internal const short YResolution = 283;
      internal const short PlanarConfiguration = 284;
      internal const short PageName = 285;
      internal const short XPosition = 286;
      internal const short YPosition = 287;
      internal const short FreeOffsets = 288;
      internal const short FreeByteCounts = 289;
      internal const short GrayResponseUnit = 290;
      internal const short GrayResponseCurve = 291;
      internal const short T4Options = 292;
      internal const short T6Options = 293;
      internal const short ResolutionUnit = 296;
      internal const short PageNumber = 297;
      internal const short TransferFunction = 301;
      internal const short Software = 305;
      internal const short DateTime = 306;
      internal const short Artist = 315;
      internal const short HostComputer = 316;
      internal const short Predictor = 317;
      internal const short WhitePoint = 318;
      internal const short PrimaryChromaticities = 319;
      internal const short ColorMap = 320;
      internal const short HalftoneHints = 321;
      internal const short TileWidth = 322;
      internal const short TileLength = 323;
      internal const short TileOffsets = 324;
      internal const short TileByteCounts = 325;
      internal const short InkSet = 332;
      internal const short JpegProc = 512;
      internal const short JpegInterchangeFormat = 513;
      internal const short JpegInterchangeFormatLength = 514;
      internal const short JpegRestartInterval = 515;
      internal const short JpegLosslessPredictors = 517;
      internal const short JpegPointTransforms = 518;
      internal const short JpegQTables = 519;
      internal const short JpegDCTables = 520;
      internal const short JpegACTables = 521;
      internal const short YCbCrCoefficients = 529;
      internal const short YCbCrSubSampling = 530;
      internal const short YCbCrPositioning = 531;
      internal const short ReferenceBlackWhite = 532;
      /// <summary>
      /// The codes from here down restart at small numbers: field types, compression schemes and
      /// photometric interpretations reuse the same values, so pick by group name and not by value.
      /// </summary>
      internal const short TypeByte = 1;
      internal const short TypeAscii = 2;
      internal const short TypeShort = 3;
      internal const short TypeLong = 4;
      internal const short TypeRational = 5;
      internal const short TypeSByte = 6;
      internal const short TypeUndefined = 7;
      internal const short TypeSShort = 8;
      internal const short TypeSLong = 9;
      internal const short TypeSRational = 10;
      internal const short TypeFloat = 11;
      internal const short TypeDouble = 12;
      /// <summary>
      /// Compression codes share values with the type codes above, so CompressionLzw and
      /// TypeRational are both 5; passing one where the other is expected compiles without error
      /// because both are short.
      /// </summary>
      internal const short CompressionNone = 1;
      internal const short CompressionCcittRle = 2;
      internal const short CompressionCcittFax3 = 3;
      internal const short CompressionCcittFax4 = 4;
      internal const short CompressionLzw = 5;
      internal const short CompressionOJpeg = 6;
      internal const short CompressionCcittFax3TwoDimensional = 45;
      /// <summary>
      /// Declared int because 32773 exceeds short.MaxValue of 32767 and would not compile as a
      /// short constant.
      /// </summary>
      internal const int CompressionPackBits = 32773;
      /// <summary>
      /// Photometric codes are int and start at 0; a short value read from an entry widens to int
      /// implicitly when compared with them.
      /// </summary>
      internal const int PhotometricWhiteIsZero = 0;
      internal const int PhotometricBlackIsZero = 1;
      internal const int PhotometricRgb = 2;
      internal const int PhotometricPalette = 3;
      internal const int PhotometricMask = 4;
      internal const int PhotometricSeparated = 5;
      internal const int PhotometricYCbCr = 6;
      internal const int PhotometricCieLab = 8;
      /// <summary>
      /// These three pairs each hold 1 and 2, so Code1Third, Code1Fourth and Code1Fifth are equal
      /// and cannot be told apart by value.
      /// </summary>
      internal const short Code1Third = 1;
      internal const short Code2Third = 2;
      internal const short Code1Fourth = 1;
      internal const short Code2Fourth = 2;
      internal const short Code1Fifth = 1;
      internal const short Code2Fifth = 2;
      /// <summary>
      /// These instance fields are not set by the constructor, so they start at zero. ValueOffset
      /// and Count stay 0 until a caller assigns them.
      /// </summary>
      internal short Tag;
      /// <summary>
      /// Compared against the Type constants; the type decides how many bytes each of the Count
      /// values occupies.
      /// </summary>
      internal short FieldType;
      /// <summary>
      /// Number of values of FieldType, not a byte count, so for TypeAscii it counts characters
      /// including the terminating NUL.
      /// </summary>
      internal int Count;
      /// <summary>
      /// Holds the value itself when Count values of FieldType fit in four bytes, otherwise the
      /// file offset where they start; for example, three TypeShort values take 6 bytes and so need
      /// an offset.
      /// </summary>
      internal int ValueOffset;

      internal IfdEntry()
      {
      }
    }        
}
