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
		internal static string GetFormatName(int format)
		{
			switch (format)
			{
			case -1:
				return "Invalid";
			case 1:
				return "BMP";
			case 2:
				return "GIF";
			case 3:
				return "JPEG";
			case 4:
				return "PNG";
			case 5:
				return "TIFF";
			case 6:
				return "JP2";
			case 7:
				return "DICOM";
			case 8:
				return "PDF";
			default:
				return "Undefined";
			}
		}
		internal static int DetectFormat(string fileName)
		{
			fileName = fileName.ToLowerInvariant();
			int result;
			if (fileName.EndsWith(".bmp"))
			{
				result = 1;
			}
			else
			{
				if (fileName.EndsWith(".gif"))
				{
					result = 2;
				}
				else
				{
					if (fileName.EndsWith(".jpg") || fileName.EndsWith(".jpeg"))
					{
						result = 3;
					}
					else
					{
						if (fileName.EndsWith(".png"))
						{
							result = 4;
						}
						else
						{
							if (fileName.EndsWith(".tif") || fileName.EndsWith(".tiff"))
							{
								result = 5;
							}
							else
							{
								if (fileName.EndsWith(".dcm"))
								{
									result = 7;
								}
								else
								{
									if (fileName.EndsWith(".jp2"))
									{
										result = 6;
									}
									else
									{
										if (fileName.EndsWith(".pdf"))
										{
											result = 8;
										}
										else
										{
											result = -1;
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
		internal ImageFormatException()
		{
			this.errorCode = 12;
		}
		internal ImageFormatException(int errorCode)
		{
			this.errorCode = errorCode;
		}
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
