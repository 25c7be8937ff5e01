/*
 * Defines the numeric error codes for reading and writing image files, with one message per code
 * in the same order. ThrowError wraps a code in an ImageFormatException, and GetErrorMessage turns
 * a code back into text.
 */
using System;

namespace Barcodes
{
	internal class CodecErrors
	{
		internal const int NoError = 0;

		internal const int IllegalFileExtension = 1;

		internal const int UndefinedInputExtension = 2;

		internal const int FailToOpenFile = 3;

		internal const int FailToLoadFile = 4;

		internal const int UndefinedOutputExtension = 5;

		internal const int NullObjectError = 6;

		internal const int UnexpectedFileHeader = 7;

		internal const int InvalidFileStructure = 8;

		internal const int InvalidArgument = 9;

		internal const int PointerOutOfRange = 10;

		internal const int FeatureUnsupported = 11;

		internal const int UnknownError = 12;

		/// <summary>
		/// Indexed by the codes above, so entry n is the message for code n. A new code needs its
		/// message added at the matching position.
		/// </summary>
		private static string[] messages = new string[]
		{
			"No Error!",
			"Illegal file extension! or unsupport file type!",
			"Undefined input file extension!",
			"Fail to open file!",
			"Fail to load file!",
			"Undefined output file extension!",
			"Null Object Error!",
			"Unexpected file header!",
			"Invalid file structure!",
			"Invalid argument!",
			"File pointer out of range!",
			"Feature is not supported yet!",
			"Unknown error!"
		};

		public CodecErrors()
		{
		}

		internal static void ThrowError(int code)
		{
			throw new ImageFormatException(code);
		}

		internal static string GetErrorMessage(int code)
		{
			// Codes below 0 or past the last message return a fixed out-of-range text instead of
			// throwing.
			if (code >= 0 && code < CodecErrors.messages.Length)
			{
				return CodecErrors.messages[code];
			}
			return "Error code out of range!";
		}
	}
}
