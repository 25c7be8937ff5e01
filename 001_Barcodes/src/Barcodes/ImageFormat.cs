/*
 * Maps image formats between integer codes, display names and file extensions, and defines an
 * exception that carries a codec error code, plus a buffer subclass with a fixed 65536 capacity.
 * DetectFormat looks only at the lowercased extension and never reads file content. Its result can
 * be passed to GetFormatName to get a label.
 */
namespace Barcodes
{
	internal class ImageFormat
	{
		internal const int Invalid = -1;
		internal const int Undefined = 0;
		internal const int Bmp = 1;
		internal const int Gif = 2;
		internal const int Jpeg = 3;
		internal const int Png = 4;
		internal const int Tiff = 5;
		internal const int Jp2 = 6;
		internal const int Dicom = 7;
		internal const int Pdf = 8;
		internal const int Reserved = 9;
		/// <summary>
		/// Undefined (0), Reserved (9) and any unlisted value all fall to the default and return
		/// "Undefined"; Invalid (-1) keeps its own name.
		/// </summary>
		internal static string GetFormatName(int format)
		{
			switch (format)
			{
			case Invalid:
				return "Invalid";
			case Bmp:
				return "BMP";
			case Gif:
				return "GIF";
			case Jpeg:
				return "JPEG";
			case Png:
				return "PNG";
			case Tiff:
				return "TIFF";
			case Jp2:
				return "JP2";
			case Dicom:
				return "DICOM";
			case Pdf:
				return "PDF";
			default:
				return "Undefined";
			}
		}
		/// <summary>
		/// Lowercasing first makes the match case-insensitive, so "SCAN.JPEG" gives Jpeg (3). An
		/// unknown or missing extension yields Invalid, never Undefined. A null name throws at the
		/// ToLowerInvariant call.
		/// </summary>
		internal static int DetectFormat(string fileName)
		{
			fileName = fileName.ToLowerInvariant();
			int result;
			if (fileName.EndsWith(".bmp"))
			{
				result = Bmp;
			}
			else
			{
				if (fileName.EndsWith(".gif"))
				{
					result = Gif;
				}
				else
				{
					if (fileName.EndsWith(".jpg") || fileName.EndsWith(".jpeg"))
					{
						result = Jpeg;
					}
					else
					{
						if (fileName.EndsWith(".png"))
						{
							result = Png;
						}
						else
						{
							if (fileName.EndsWith(".tif") || fileName.EndsWith(".tiff"))
							{
								result = Tiff;
							}
							else
							{
								if (fileName.EndsWith(".dcm"))
								{
									result = Dicom;
								}
								else
								{
									if (fileName.EndsWith(".jp2"))
									{
										result = Jp2;
									}
									else
									{
										if (fileName.EndsWith(".pdf"))
										{
											result = Pdf;
										}
										else
										{
											result = Invalid;
										}
									}
								}
							}
						}
					}
				}
			}
			return result;
		}
	}
}
namespace Barcodes
{
	internal class ImageFormatException : System.Exception
	{
		private int errorCode;
		/// <summary>
		/// Without an explicit code, the exception reports CodecErrors.UnknownError.
		/// </summary>
		internal ImageFormatException()
		{
			this.errorCode = CodecErrors.UnknownError;
		}
		internal ImageFormatException(int errorCode)
		{
			this.errorCode = errorCode;
		}
		/// <summary>
		/// The text is looked up in CodecErrors by the stored code; it is separate from
		/// Exception.Message.
		/// </summary>
		internal string GetMessage()
		{
			return CodecErrors.GetErrorMessage(this.errorCode);
		}
		internal int ErrCode
		{
			get
			{
				return this.errorCode;
			}
		}
	}
}
namespace Compression.Deflate
{
	internal class LargeBuffer : BufferBase
	{
		internal LargeBuffer() : base(65536)
		{
		}
	}
}
