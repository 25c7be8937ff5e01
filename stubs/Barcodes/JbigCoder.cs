// Stand-in for the JBIG coder (shaped like a JBIG-KIT port) that TiffReader and PlaneEncoder
// call, outside code no served package provides: every call reports the format unsupported
// through the library's CodecErrors.
using Barcodes;
using Coding;

namespace Imaging
{
	internal class JbigCoder
	{
		internal static void InitDecoder(DecoderState state) => CodecErrors.ThrowError(CodecErrors.FeatureUnsupported);

		internal static void SetMaxSize(DecoderState state, int maxWidth, int maxHeight) => CodecErrors.ThrowError(CodecErrors.FeatureUnsupported);

		/// <summary>
		/// Feeds length bytes of data; used[0] gets the bytes taken. Returns 0 when the image is
		/// complete, 2 when more data is wanted, anything else on an error.
		/// </summary>
		internal static int DecodeChunk(DecoderState state, byte[] data, int length, int[] used)
		{
			CodecErrors.ThrowError(CodecErrors.FeatureUnsupported);
			return -1;
		}

		internal static byte[] GetImage(DecoderState state, int plane)
		{
			CodecErrors.ThrowError(CodecErrors.FeatureUnsupported);
			return null;
		}

		internal static void FreeDecoder(DecoderState state) => CodecErrors.ThrowError(CodecErrors.FeatureUnsupported);

		internal static void InitEncoder(JbigEncoderState state, int width, int height, int planes, byte[] data, ByteStream output) => CodecErrors.ThrowError(CodecErrors.FeatureUnsupported);

		internal static void Encode(JbigEncoderState state) => CodecErrors.ThrowError(CodecErrors.FeatureUnsupported);

		internal static void FreeEncoder(JbigEncoderState state) => CodecErrors.ThrowError(CodecErrors.FeatureUnsupported);
	}

	internal class JbigEncoderState
	{
	}
}
